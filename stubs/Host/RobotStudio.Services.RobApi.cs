// Host stand-in: types of the host application that the add-in uses.
using System;

namespace RobotStudio.Services.RobApi
{
    public class RobControllerConnection
    {
    }
    public static class NamespaceMarker { }
    public class RobInstall
    {
    }
    public class RobMediaVersion
    {
    }
    public class VCPathError
    {
    }
}
