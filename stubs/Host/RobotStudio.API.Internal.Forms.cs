// Host stand-in: types of the host application that the add-in uses.
using System;

namespace RobotStudio.API.Internal.Forms
{
    public class ToolHostControl
    {
    }
    public static class NamespaceMarker { }
    public class ToolControlManagerInternal
    {
    }
}
