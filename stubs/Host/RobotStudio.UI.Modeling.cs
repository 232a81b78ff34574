// Host stand-in: types of the host application that the add-in uses.
using System;

namespace RobotStudio.UI.Modeling
{
    public static class NamespaceMarker { }
    public class LibraryConfig
    {
    }
}
