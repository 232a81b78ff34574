// Host stand-in: controller software installations found in a media pool folder, and system backups.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Systems.Gandalf;

namespace RobotStudio.Services.Systems
{

    public class RobotWareInfo
    {
        public RobotWareInfo(string path, Version version, RpkInfo rpkInfo = null)
        {
            Path = path;
            Version = version;
            RpkInfo = rpkInfo;
        }

        public string Path { get; }
        public Version Version { get; }

        /// <summary>controller software 7 and later is installed as distribution packages.</summary>
        public bool IsGandalf => Version.Major >= 7;

        public RpkInfo RpkInfo { get; }

        public override string ToString() => Version.ToString();
    }

    public class RobotWareMissingException : Exception
    {
        public RobotWareMissingException()
            : base("No compatible controller software is installed.")
        {
        }
    }

    public static class RobotWareHelper
    {
        /// <summary>The folder searched for controller software installations (sub-folders named "RobotWare_&lt;version&gt;").</summary>
        public static string MediaPool { get; set; } = System.IO.Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "MediaPool");

        public static Task<IList<RobotWareInfo>> GetRobotWaresAsync()
        {
            return Task.Run(() =>
            {
                IList<RobotWareInfo> result = new List<RobotWareInfo>();
                if (!Directory.Exists(MediaPool))
                    return result;
                foreach (string dir in Directory.GetDirectories(MediaPool))
                {
                    string name = System.IO.Path.GetFileName(dir);
                    int sep = name.LastIndexOfAny(new[] { '_', '-' });
                    if (!name.StartsWith("RobotWare", StringComparison.OrdinalIgnoreCase) || sep < 0)
                        continue;
                    if (Version.TryParse(name.Substring(sep + 1), out Version v))
                    {
                        RpkInfo rpk = v.Major >= 7 ? RpkStore.Find("RobotWare", v.ToString()) : null;
                        result.Add(new RobotWareInfo(dir, v, rpk));
                    }
                }
                return result;
            });
        }

        /// <summary>Same major and minor version, and at least the build the system was made with.</summary>
        public static bool CheckVersionCompatibility(RobMediaVersion required, Version candidate)
        {
            if (required == null || candidate == null)
                return false;
            // Missing parts count as 0, so "6.12.0" and "6.12.0.0" are the same release.
            var r = Full(required.Version);
            candidate = Full(candidate);
            return r.Major == candidate.Major && r.Minor == candidate.Minor && candidate >= r;
        }

        private static Version Full(Version v)
        {
            return new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
        }

        /// <summary>The lowest compatible controller software of the list; null if none is compatible.</summary>
        public static RobotWareInfo SelectCompatibleRobotWare(IEnumerable<RobotWareInfo> robotWares, RobMediaVersion required)
        {
            return robotWares?.Where(rw => CheckVersionCompatibility(required, rw.Version)).OrderBy(rw => rw.Version).FirstOrDefault();
        }
    }

    public static class SystemHelper
    {
        /// <summary>Restores a backup into a system folder: the backup's files replace the system's.</summary>
        public static Task RestoreBackup(string systemPath, string backupPath)
        {
            return Task.Run(() =>
            {
                if (!Directory.Exists(backupPath))
                    throw new DirectoryNotFoundException(backupPath);
                RobServicesCopy(backupPath, systemPath);
            });
        }

        private static void RobServicesCopy(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, System.IO.Path.Combine(target, System.IO.Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(source))
                RobServicesCopy(dir, System.IO.Path.Combine(target, System.IO.Path.GetFileName(dir)));
        }
    }
}
