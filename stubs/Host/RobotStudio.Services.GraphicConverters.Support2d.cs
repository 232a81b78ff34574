// Host stand-in: types of the host application that the add-in uses.
using System;

namespace RobotStudio.Services.GraphicConverters.Support2d
{
    public class Viewpoint
    {
    }
    public static class NamespaceMarker { }
    public class Export2dSettings
    {
    }
}
