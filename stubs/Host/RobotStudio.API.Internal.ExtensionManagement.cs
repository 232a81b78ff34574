// Host stand-in: installs distribution packages (.rspak files: a small XML manifest) into the package store.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using RobotStudio.Services.Systems.Gandalf;

namespace RobotStudio.API.Internal.ExtensionManagement
{

    public class ExtensionManager
    {
        public static ExtensionManager Instance { get; } = new ExtensionManager();

        public static string GetRspakFileName(DistributionPackage package)
        {
            return string.Format("{0}-{1}.rspak", package.Id, package.Version);
        }

        /// <summary>Writes the package as an .rspak file into <paramref name="targetDirectory"/>; returns its path.</summary>
        public static Task<string> CreateRspakAsync(DistributionPackage package, string targetDirectory)
        {
            Directory.CreateDirectory(targetDirectory);
            string file = Path.Combine(targetDirectory, GetRspakFileName(package));
            new XDocument(new XElement("DistributionPackage",
                new XAttribute("id", package.Id),
                new XAttribute("version", package.Version),
                new XAttribute("source", package.SourcePath ?? string.Empty))).Save(file);
            return Task.FromResult(file);
        }

        /// <summary>Installs the .rspak at the (file://) address into the package store.</summary>
        public Task<PackageInstallationResult> InstallPackage(string uri, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            string path = uri.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? uri.Substring("file://".Length) : uri;
            try
            {
                var root = XDocument.Load(path).Root;
                string id = (string)root?.Attribute("id");
                string version = (string)root?.Attribute("version");
                if (root == null || root.Name != "DistributionPackage" || string.IsNullOrEmpty(id) || string.IsNullOrEmpty(version))
                    return Task.FromResult(PackageInstallationResult.InvalidPackage);
                var package = new DistributionPackage(id, version, (string)root.Attribute("source"));
                bool added = RpkStore.Add(new RpkInfo(id, version, new PackageComponent(package)));
                return Task.FromResult(added ? PackageInstallationResult.Succeeded : PackageInstallationResult.VersionAlreadyInstalled);
            }
            catch (Exception)
            {
                return Task.FromResult(PackageInstallationResult.Failed);
            }
        }
    }
}
