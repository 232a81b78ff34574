// Host stand-in: types of the host application that the add-in uses.
using System;

namespace RobotStudio.Services.Rapid.Language
{
    public static class NamespaceMarker { }
    public class RapidLanguageUtils
    {
    }
}
