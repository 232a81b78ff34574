// Host stand-in: namespace of the host's environment API; the add-in only names it in a using alias.
using System;

namespace RobotStudio.API.Internal.Environment
{
    public static class NamespaceMarker { }
}
