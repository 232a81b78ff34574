using System;
using System.IO;
using System.Text;
using ABB.Robotics.RobotStudio.Stations;
using Ionic.Zip;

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
        /// Builds the self-running viewer package: the station's viewer file and the viewer
        /// settings (the platform to run on), packed into one file.
        /// </summary>
        public static void CreateViewer(Station station, bool is64Bit, string fileName)
        {
            if (station == null)
                throw new ArgumentNullException(nameof(station));
            string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(temp);
            try
            {
                string name = string.IsNullOrEmpty(station.Name) ? "Station" : station.Name;
                string viewerFile = Path.Combine(temp, name + ".rsstnv");
                SaveStationViewerFile(station, viewerFile);
                using (ZipFile zip = new ZipFile())
                using (FileStream output = File.Create(fileName))
                {
                    zip.AddFile(viewerFile, string.Empty);
                    zip.AddEntry("viewer.ini", "Station=" + name + ".rsstnv\r\nPlatform=" + (is64Bit ? "x64" : "x86") + "\r\n", Encoding.UTF8);
                    zip.Save(output);
                }
            }
            finally
            {
                Directory.Delete(temp, true);
            }
        }
    }
}
