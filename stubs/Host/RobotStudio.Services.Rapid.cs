// Host stand-in: types of the host application that the add-in uses.
using System;

namespace RobotStudio.Services.Rapid
{
    public class RapidUrl
    {
    }
    public class RapidSymbol
    {
    }
    public static class NamespaceMarker { }
    public class RapidSymbolDataDeclaration
    {
    }
    public class RapidSymbolProcedure
    {
    }
}
