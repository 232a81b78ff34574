// Host stand-in: persistence settings (how stations load their libraries, which types are streamed).
using System;
using System.Collections.Generic;

namespace RobotStudio.API.Persistence
{

    public enum LibraryLoadPolicy
    {
        AutoLoadLocal,
        AutoLoadStation,
        AlwaysRelative,
    }

    public static class PimDocumentManager
    {
        /// <summary>Where a loading station looks for the libraries it references.</summary>
        public static LibraryLoadPolicy LibraryLoadPolicy { get; set; }
    }

    public static class PimDocument
    {
        /// <summary>The file being loaded right now (a station or a library it references); null when none is.</summary>
        public static string CurrentlyLoadingDocument { get; set; }
    }

    public static class PimTypeManager
    {
        private static readonly HashSet<Type> _disabled = new HashSet<Type>();

        public static void EnableStreamType(Type type, bool enable)
        {
            if (enable)
                _disabled.Remove(type);
            else
                _disabled.Add(type);
        }
    }
}
