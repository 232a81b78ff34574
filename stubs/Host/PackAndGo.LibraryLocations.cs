// Host stand-in: where a loading station finds the libraries it links to and its controllers' systems.
using System.IO;
using RobotStudio.API.Persistence;

namespace ABB.Robotics.RobotStudio.Stations
{
    /// <summary>
    /// A linked library is recorded by its file and, when a relative location was set for it (as
    /// Pack &amp; Go does), by that location relative to the station's folder too. The library load
    /// policy chooses between them; a relative controller system path is taken from the station's folder.
    /// </summary>
    internal static class LibraryLocations
    {
        /// <summary>The folder of the station being read; null outside a station load.</summary>
        [System.ThreadStatic]
        internal static string StationFolder;

        /// <summary>The library file to load: the local file or the one beside the station, as the policy asks.</summary>
        internal static string Choose(string libraryFile, string relativeLocation)
        {
            if (string.IsNullOrEmpty(relativeLocation) || StationFolder == null)
                return libraryFile;
            string beside = Path.GetFullPath(Path.Combine(StationFolder, relativeLocation));
            if (PimDocumentManager.LibraryLoadPolicy == LibraryLoadPolicy.AutoLoadLocal && File.Exists(libraryFile))
                return libraryFile;
            return File.Exists(beside) ? beside : libraryFile;
        }

        /// <summary>Resolves the relative system paths of the station's controllers against its folder.</summary>
        internal static void ResolveSystemPaths(Station station, string folder)
        {
            foreach (RsIrc5Controller controller in station.Irc5Controllers)
            {
                if (!string.IsNullOrEmpty(controller.SystemPath) && !Path.IsPathRooted(controller.SystemPath))
                    controller.SystemPath = Path.GetFullPath(Path.Combine(folder, controller.SystemPath));
            }
        }
    }
}
