// Host stand-in: root namespace of the host API the add-in imports.
using System;

namespace RobotStudio.API
{
    public static class NamespaceMarker { }
}
