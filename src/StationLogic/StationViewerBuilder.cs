using System;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.StationLogic
{
    /// <summary>
    /// Writes a station for the stand-alone viewer.
    /// </summary>
    public static class StationViewerBuilder
    {
        /// <summary>
        /// Writes the viewer file: a copy of the station, leaving the open station's file as it is.
        /// </summary>
        public static void SaveStationViewerFile(Station station, string fileName)
        {
            if (station == null)
                throw new ArgumentNullException(nameof(station));
            station.SaveCopyAs(fileName);
        }

        /// <summary>
        /// Builds a self-running viewer executable; no viewer runtime is available to build it from.
        /// </summary>
        public static void CreateViewer(Station station, bool is64Bit, string fileName)
        {
            throw new NotImplementedException();
        }
    }
}
