// Host stand-in: types of the host application that the add-in uses.
using System;

namespace RobotStudio.API
{
    public static class NamespaceMarker { }
}
