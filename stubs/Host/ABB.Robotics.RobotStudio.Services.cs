// Host stand-in: services namespace of the host application (no types are used from it yet).
using System;

namespace ABB.Robotics.RobotStudio.Services
{
    public static class NamespaceMarker { }
}
