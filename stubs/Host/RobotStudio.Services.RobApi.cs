// Host stand-in: robot controller connections and system installation, working on system folders on disk.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace RobotStudio.Services.RobApi
{

    public class RobControllerInfo
    {
        public RobControllerInfo(string systemId, string systemPath, Version robotWareVersion)
        {
            SystemId = systemId;
            SystemPath = systemPath;
            RobotWareVersion = robotWareVersion;
        }

        public string SystemId { get; }
        public string SystemPath { get; }
        public Version RobotWareVersion { get; }
    }

    /// <summary>A connection to a (virtual) controller running the system in a folder.</summary>
    public class RobControllerConnection
    {
        private readonly RobServices _services;

        public RobControllerConnection(string systemId, string systemPath)
            : this(systemId, systemPath, SystemRobotWareVersion(systemPath))
        {
        }

        // The RobotWare a system was made with: the version of the RobotWare media its system.xml names.
        private static Version SystemRobotWareVersion(string systemPath)
        {
            string systemXml = Path.Combine(systemPath, "system.xml");
            XElement media = File.Exists(systemXml) ? XDocument.Load(systemXml).Descendants("Media").FirstOrDefault(m => (string)m.Attribute("name") == "RobotWare") : null;
            Version version;
            return media != null && Version.TryParse(((string)media.Attribute("version") ?? "").TrimStart("RobotWare_ ".ToCharArray()), out version) ? version : new Version(6, 0);
        }

        public RobControllerConnection(string systemId, string systemPath, Version robotWareVersion)
        {
            ControllerInfo = new RobControllerInfo(systemId, systemPath, robotWareVersion);
            IsConnected = true;
            _services = new RobServices(this);
        }

        public RobControllerInfo ControllerInfo { get; }

        public bool IsConnected { get; private set; }

        public RobServices GetRobServices()
        {
            return _services;
        }
    }

    public class RobServices
    {
        private readonly RobControllerConnection _connection;

        internal RobServices(RobControllerConnection connection)
        {
            _connection = connection;
        }

        /// <summary>Copies the system folder to <paramref name="backupPath"/> and records the controller software version in BACKINFO/version.xml.</summary>
        public Task BackupAsync(string backupPath, CancellationToken cancellationToken, IProgress<string> progress = null)
        {
            return Task.Run(() =>
            {
                if (!_connection.IsConnected)
                    throw new InvalidOperationException("The controller is not connected.");
                string source = _connection.ControllerInfo.SystemPath;
                CopyFolder(source, backupPath, cancellationToken, progress);
                string backInfo = Path.Combine(backupPath, "BACKINFO");
                Directory.CreateDirectory(backInfo);
                RobMediaVersion.WriteVersionXml(Path.Combine(backInfo, "version.xml"), _connection.ControllerInfo.RobotWareVersion);
            }, cancellationToken);
        }

        internal static void CopyFolder(string source, string target, CancellationToken cancellationToken, IProgress<string> progress)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                cancellationToken.ThrowIfCancellationRequested();
                progress?.Report(file);
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }
            foreach (string dir in Directory.GetDirectories(source))
                CopyFolder(dir, Path.Combine(target, Path.GetFileName(dir)), cancellationToken, progress);
        }
    }

    public class RobMediaVersion
    {
        public RobMediaVersion(Version version)
        {
            Version = version ?? new Version(0, 0);
        }

        public Version Version { get; }

        /// <summary>Reads the version from a backup's version.xml (a "version" attribute or a version-like element text); null if none is found.</summary>
        public static RobMediaVersion FromVersionXml(string fileName)
        {
            try
            {
                var doc = XDocument.Load(fileName);
                foreach (var e in doc.Descendants())
                {
                    var attr = e.Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, "version", StringComparison.OrdinalIgnoreCase));
                    if (attr != null && Version.TryParse(attr.Value, out Version v))
                        return new RobMediaVersion(v);
                    if (!e.HasElements && Version.TryParse(e.Value.Trim(), out v))
                        return new RobMediaVersion(v);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        internal static void WriteVersionXml(string fileName, Version version)
        {
            new XDocument(new XElement("BackupInfo", new XElement("RobotWare", new XAttribute("version", version.ToString())))).Save(fileName);
        }

        public override string ToString() => Version.ToString();
    }

    [Flags]
    public enum VCPathError
    {
        Ok = 0,
        UncPath = 1,
        InvalidChars = 2,
        TooLong = 4,
    }

    public static class RobInstall
    {
        /// <summary>A virtual controller needs a local path of plain printable ASCII characters.</summary>
        public static VCPathError CheckVCPath(string path, bool checkLength)
        {
            var error = VCPathError.Ok;
            if (string.IsNullOrEmpty(path))
                return VCPathError.InvalidChars;
            if (path.StartsWith(@"\\", StringComparison.Ordinal) || path.StartsWith("//", StringComparison.Ordinal))
                error |= VCPathError.UncPath;
            if (path.Any(c => c < 32 || c > 126) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                error |= VCPathError.InvalidChars;
            if (checkLength && path.Length > 200)
                error |= VCPathError.TooLong;
            return error;
        }

        /// <summary>Builds a system folder from a backup: the backup's files, and INTERNAL/program.id naming the controller software and the options.</summary>
        public static Task CreateSystemFromBackup(string systemPath, string backupPath, string robotWarePath, string[] options)
        {
            return Task.Run(() =>
            {
                RobServices.CopyFolder(backupPath, systemPath, CancellationToken.None, null);
                string internalDir = Path.Combine(systemPath, "INTERNAL");
                Directory.CreateDirectory(internalDir);
                File.WriteAllLines(Path.Combine(internalDir, "program.id"), new[] { robotWarePath }.Concat(options ?? new string[0]));
            });
        }
    }
}
