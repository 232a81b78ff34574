// Host stand-in: types of the host application that the add-in uses.
using System;

namespace ABB.Robotics
{
    public static class NamespaceMarker { }
}
