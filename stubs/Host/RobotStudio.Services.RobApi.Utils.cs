// Host stand-in: namespace of RobApi helper extensions the add-in imports.
using System;

namespace RobotStudio.Services.RobApi.Utils
{
    public static class NamespaceMarker { }
}
