// Host stand-in: the store of installed distribution packages (empty until packages are installed) and system specifications.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using RobotStudio.API.Internal;

namespace RobotStudio.Services.Systems.Gandalf
{

    public class DistributionPackageNotAvailableException : Exception
    {
        public DistributionPackageNotAvailableException(string productDistributionId, string productDistributionVersion)
            : base(string.Format("Distribution package {0} {1} is not available.", productDistributionId, productDistributionVersion))
        {
            ProductDistributionId = productDistributionId;
            ProductDistributionVersion = productDistributionVersion;
        }

        public string ProductDistributionId { get; }
        public string ProductDistributionVersion { get; }
    }

    public enum PackageInstallationResult
    {
        Succeeded,
        VersionAlreadyInstalled,
        InvalidPackage,
        Failed,
    }

    public class PackageComponent
    {
        public PackageComponent(DistributionPackage package)
        {
            Package = package;
        }

        public DistributionPackage Package { get; }
    }

    public class RpkInfo
    {
        public RpkInfo(string id, string version, PackageComponent packageComponent)
        {
            Id = id;
            Version = version;
            PackageComponent = packageComponent;
        }

        public string Id { get; }
        public string Version { get; }
        public PackageComponent PackageComponent { get; }
        public bool IsPackageComponentAvailable => PackageComponent?.Package != null;

        public override string ToString() => Id + " " + Version;
    }

    /// <summary>The installed distribution packages.</summary>
    public static class RpkStore
    {
        private static readonly List<RpkInfo> _installed = new List<RpkInfo>();

        public static Task<IEnumerable<RpkInfo>> GetAllAsync(string id, string version)
        {
            IEnumerable<RpkInfo> found = _installed.Where(r => Matches(r, id, version)).ToArray();
            return Task.FromResult(found);
        }

        public static RpkInfo Find(string id, string version)
        {
            return _installed.FirstOrDefault(r => Matches(r, id, version));
        }

        /// <summary>Adds the package; false if that id and version is already installed.</summary>
        public static bool Add(RpkInfo info)
        {
            if (Find(info.Id, info.Version) != null)
                return false;
            _installed.Add(info);
            return true;
        }

        private static bool Matches(RpkInfo r, string id, string version)
        {
            return string.Equals(r.Id, id, StringComparison.OrdinalIgnoreCase) && (version == null || r.Version == version);
        }
    }

    public static class RpkDependencyResolver
    {
        /// <summary>The installed packages of the products a backup's INTERNAL/controller.rsf lists, the controller software package first.</summary>
        public static Task<IEnumerable<RpkInfo>> ResolveProductDistributionsAsync(string backupPath, RpkInfo robotWare)
        {
            var result = new List<RpkInfo>();
            if (robotWare != null)
                result.Add(robotWare);
            string spec = Path.Combine(backupPath, "INTERNAL", "controller.rsf");
            if (File.Exists(spec))
            {
                foreach (var product in XDocument.Load(spec).Descendants("Product"))
                {
                    string id = (string)product.Attribute("id");
                    string version = (string)product.Attribute("version");
                    var info = RpkStore.Find(id, version);
                    if (info == null)
                        throw new DistributionPackageNotAvailableException(id, version);
                    if (!result.Contains(info))
                        result.Add(info);
                }
            }
            IEnumerable<RpkInfo> products = result;
            return Task.FromResult(products);
        }
    }

    public class SystemFromBackupSpecificationGandalf
    {
        public string SystemPath { get; set; }
        public string BackupPath { get; set; }
        public bool RestoreBackup { get; set; }
        public IEnumerable<RpkInfo> Products { get; set; }
    }
}
