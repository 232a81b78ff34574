// Host stand-in: types of the host application that the add-in uses.
using System;

namespace ABB.Robotics.RobotStudio.Diagnostics
{
    public static class NamespaceMarker { }
    public class ApplicationLogger
    {
    }
}
