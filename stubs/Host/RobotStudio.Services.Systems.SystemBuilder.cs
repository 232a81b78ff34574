// Host stand-in: builds controller system folders from a specification.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using RobotStudio.Services.Systems.Gandalf;

namespace RobotStudio.Services.Systems.SystemBuilder
{

    public static class SystemBuilderFactory
    {
        public static SystemBuilder GetSystemBuilder(RobotWareInfo robotWare)
        {
            return new SystemBuilder(robotWare);
        }
    }

    public class SystemBuilder
    {
        internal SystemBuilder(RobotWareInfo robotWare)
        {
            RobotWare = robotWare;
        }

        public RobotWareInfo RobotWare { get; }

        /// <summary>Creates the system folder with INTERNAL/controller.rsf listing the products; the backup's files are copied in when asked.</summary>
        public Task CreateSystemFromBackupAsync(SystemFromBackupSpecificationGandalf spec)
        {
            return Task.Run(() =>
            {
                string internalDir = Path.Combine(spec.SystemPath, "INTERNAL");
                Directory.CreateDirectory(internalDir);
                if (spec.RestoreBackup && Directory.Exists(spec.BackupPath))
                    SystemHelper.RestoreBackup(spec.SystemPath, spec.BackupPath).Wait();
                var products = (spec.Products ?? Enumerable.Empty<RpkInfo>())
                    .Select(p => new XElement("Product", new XAttribute("id", p.Id), new XAttribute("version", p.Version)));
                new XDocument(new XElement("Controller", new XAttribute("robotware", RobotWare?.Version?.ToString() ?? string.Empty), products))
                    .Save(Path.Combine(internalDir, "controller.rsf"));
            });
        }
    }
}
