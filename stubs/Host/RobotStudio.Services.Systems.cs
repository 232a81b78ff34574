// Host stand-in: types of the host application that the add-in uses.
using System;

namespace RobotStudio.Services.Systems
{
    public static class NamespaceMarker { }
    public class RobotWareInfo
    {
    }
    public class RobotWareHelper
    {
    }
    public class RobotWareMissingException
    {
    }
}
