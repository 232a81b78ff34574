// Host stand-in: internal host API the add-in uses (service registry, station helpers, file services, pack & go contracts).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using RobotStudio.API.Persistence;
using RobotStudio.Services.Conveyors;
using RobotStudio.Services.Controller;
using RobotStudio.Services.Geometry;
using RobotStudio.Services.GraphicConverters;
using RobotStudio.Services.Graphics;
using RobotStudio.Services.Modeling;
using RobotStudio.Services.Physics;
using RobotStudio.Services.RapidSync;
using RobotStudio.Services.Simulation;

namespace RobotStudio.API.Internal
{

    public static class WpfElementExtensions
    {
        /// <summary>The size the element asks for when unconstrained, in screen pixels.</summary>
        public static System.Windows.Size GetPixelSize(this System.Windows.FrameworkElement element)
        {
            element.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            var size = element.DesiredSize;
            double dpiX = 96, dpiY = 96;
            try
            {
                using (var g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                {
                    dpiX = g.DpiX;
                    dpiY = g.DpiY;
                }
            }
            catch (Exception)
            {
            }
            return new System.Windows.Size(Math.Ceiling(size.Width * dpiX / 96), Math.Ceiling(size.Height * dpiY / 96));
        }
    }

    public static class ItemCollectionExtensions
    {
        /// <summary>Adds each value to the WPF item collection.</summary>
        public static void AddRange(this System.Windows.Controls.ItemCollection items, System.Collections.IEnumerable values)
        {
            foreach (object value in values)
                items.Add(value);
        }
    }

    /// <summary>The services the host and its add-ins share; set at start-up.</summary>
    public static class ApiServices
    {
        public static GfxService Graphics { get; set; }
        public static SimulatorService Simulator { get; set; }
        public static ModelingService Modeling { get; set; }
        public static ControllerService Controller { get; set; }
        public static RapidSyncService RapidSync { get; set; }
        public static IApiPackAndGoService PackAndGo { get; set; }
        public static ConveyorService Conveyor { get; set; }
        public static GeometryService Geometry { get; set; }
        public static PhysicsService Physics { get; set; }
        public static GraphicConverterService GraphicConverter { get; set; } = new GraphicConverterService();
    }

    public static class CoreApiServices
    {
        public static SavedStateServices SavedState { get; set; }
    }

    public static class APIHelper
    {
        private static readonly Dictionary<Type, string> _typeDisplayNames = new Dictionary<Type, string>();

        public static void RegisterTypeDisplayName(Type type, string displayName)
        {
            _typeDisplayNames[type] = displayName;
        }
    }

    /// <summary>A station-wide lock held while a station is opened, saved or closed.</summary>
    public static class StationOperation
    {
        private static int _lockCount;

        public static event Action LockedChanged;

        public static bool Locked => _lockCount > 0;

        /// <summary>True while the outermost lock was taken as exclusive.</summary>
        public static bool Exclusive { get; private set; }

        public static IDisposable Lock(bool exclusive)
        {
            if (_lockCount++ == 0)
            {
                Exclusive = exclusive;
                RaiseLockedChanged();
            }
            return new Releaser();
        }

        private static void RaiseLockedChanged()
        {
            foreach (Action handler in LockedChanged?.GetInvocationList() ?? new Delegate[0])
            {
                try
                {
                    handler();
                }
                catch (Exception ex)
                {
                    Logger.AddMessage(new ExceptionLogMessage("An event handler failed", ex));
                }
            }
        }

        private sealed class Releaser : IDisposable
        {
            private bool _released;

            public void Dispose()
            {
                if (_released)
                    return;
                _released = true;
                if (--_lockCount == 0)
                {
                    Exclusive = false;
                    RaiseLockedChanged();
                }
            }
        }
    }

    /// <summary>Requests to open, create, close or edit the station, raised for the add-in to carry out.</summary>
    public static class StationsHelper
    {
        private static readonly Dictionary<Station, List<KeyValuePair<string, GraphicControl>>> _views = new Dictionary<Station, List<KeyValuePair<string, GraphicControl>>>();
        private static readonly HashSet<ProjectObject> _highlighted = new HashSet<ProjectObject>();
        private static readonly Dictionary<Project, string> _relativeLocations = new Dictionary<Project, string>();

        public static event EventHandler<OpenStationEventArgs> OnOpenStationInGUI;
        public static event EventHandler OnCreateStationInGUI;
        public static event CancelEventHandler OnClosingStation;
        public static event EventHandler OnDeleteSelection;

        public static bool PersistenceInitialized { get; private set; }

        public static void InitPersistence()
        {
            PersistenceInitialized = true;
        }

        public static void OpenStationInGUI(string path, bool loadGeometry, bool commitJointValues)
        {
            HostEvent.Raise(OnOpenStationInGUI, null, new OpenStationEventArgs(path, loadGeometry, commitJointValues));
        }

        public static void CreateStationInGUI()
        {
            HostEvent.Raise(OnCreateStationInGUI, null, EventArgs.Empty);
        }

        /// <summary>Asks the listeners in turn whether the station may close; the first refusal ends the asking. True when none cancelled.</summary>
        public static bool ClosingStation()
        {
            var e = new CancelEventArgs();
            foreach (Delegate listener in OnClosingStation?.GetInvocationList() ?? new Delegate[0])
            {
                HostEvent.Raise(listener, null, e);
                if (e.Cancel)
                    break;
            }
            return !e.Cancel;
        }

        /// <summary>Asks the add-in to delete the selection, as one undo step.</summary>
        public static void DeleteSelection()
        {
            Project.UndoContext.BeginUndoStep("Delete");
            try
            {
                HostEvent.Raise(OnDeleteSelection, null, EventArgs.Empty);
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
        }

        public static int NumViews(Station station)
        {
            return station != null && _views.TryGetValue(station, out var list) ? list.Count : 0;
        }

        public static void ClearViews(Station station)
        {
            if (station != null)
                _views.Remove(station);
        }

        public static void SaveView(Station station, GraphicControl control, string caption)
        {
            if (!_views.TryGetValue(station, out var list))
                _views[station] = list = new List<KeyValuePair<string, GraphicControl>>();
            list.Add(new KeyValuePair<string, GraphicControl>(caption, control));
        }

        public static void Highlight(ProjectObject obj, bool highlight)
        {
            if (obj == null)
                return;
            if (highlight)
                _highlighted.Add(obj);
            else
                _highlighted.Remove(obj);
        }

        public static bool IsHighlighted(ProjectObject obj)
        {
            return obj != null && _highlighted.Contains(obj);
        }

        /// <summary>Sets (or with null clears) the location a project is saved under, relative to its station.</summary>
        public static void SetRelativeLocation(Project project, string relativeLocation)
        {
            if (relativeLocation == null)
                _relativeLocations.Remove(project);
            else
                _relativeLocations[project] = relativeLocation;
        }

        public static string GetRelativeLocation(Project project)
        {
            return project != null && _relativeLocations.TryGetValue(project, out string location) ? location : null;
        }

        public static GraphicComponent CopyComponent(GraphicComponent component)
        {
            return (GraphicComponent)component.Copy();
        }
    }

    public static class ControllerHelper
    {
        /// <summary>The folder holding the controller system templates, one sub-folder per template.</summary>
        public static string TemplateDirectory { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SystemTemplates");

        public static string[] GetSystemTemplates()
        {
            if (!Directory.Exists(TemplateDirectory))
                return new string[0];
            return Directory.GetDirectories(TemplateDirectory).Select(Path.GetFileName).OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase).ToArray();
        }

        /// <summary>Copies the template to <paramref name="systemFolder"/> and adds a controller running that system to the station.</summary>
        public static Task<RsIrc5Controller> CreateSystemFromTemplateAsync(Station station, string template, string systemFolder)
        {
            string source = Path.Combine(TemplateDirectory, template);
            if (!Directory.Exists(source))
                throw new DirectoryNotFoundException(source);
            FileServices.CopyDirectory(source, systemFolder, false);
            string guidFile = Path.Combine(systemFolder, "INTERNAL", "system.guid");
            string systemId = File.Exists(guidFile) ? File.ReadAllText(guidFile).Trim() : null;
            if (string.IsNullOrEmpty(systemId))
            {
                systemId = Guid.NewGuid().ToString("B");
                Directory.CreateDirectory(Path.GetDirectoryName(guidFile));
                File.WriteAllText(guidFile, systemId);
            }
            var controller = new RsIrc5Controller { Name = Path.GetFileName(systemFolder.TrimEnd('/', '\\')), SystemPath = systemFolder, SystemId = systemId };
            station.Irc5Controllers.Add(controller);
            return Task.FromResult(controller);
        }

        /// <summary>Points the controller at another system folder without taking a backup of the old one.</summary>
        public static void SetSystemPathNoBackup(RsIrc5Controller controller, string systemPath)
        {
            controller.SystemPath = systemPath;
        }

        /// <summary>Removes a station task (not one of a controller) from its station.</summary>
        public static void RemoveTaskFromStation(RsTask task)
        {
            (task.Parent as Station)?.Tasks.Remove(task);
        }
    }

    public static class UIServices
    {
        /// <summary>Orders strings the way people read them: "Part2" before "Part10".</summary>
        public static IComparer<string> NaturalOrderSorter { get; } = new NaturalOrderComparer();

        private sealed class NaturalOrderComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                if (ReferenceEquals(x, y))
                    return 0;
                if (x == null)
                    return -1;
                if (y == null)
                    return 1;
                int i = 0, j = 0;
                while (i < x.Length && j < y.Length)
                {
                    if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                    {
                        int si = i, sj = j;
                        while (i < x.Length && char.IsDigit(x[i])) i++;
                        while (j < y.Length && char.IsDigit(y[j])) j++;
                        string a = x.Substring(si, i - si).TrimStart('0');
                        string b = y.Substring(sj, j - sj).TrimStart('0');
                        int c = a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
                        if (c != 0)
                            return c;
                    }
                    else
                    {
                        int c = string.Compare(x[i].ToString(), y[j].ToString(), StringComparison.CurrentCultureIgnoreCase);
                        if (c != 0)
                            return c;
                        i++;
                        j++;
                    }
                }
                return (x.Length - i).CompareTo(y.Length - j);
            }
        }
    }

    /// <summary>Records which features were used; kept in memory.</summary>
    public static class UsageLogger
    {
        private static readonly List<string> _entries = new List<string>();

        public static IReadOnlyList<string> Entries => _entries;

        public static void Log(string feature)
        {
            _entries.Add(feature);
        }

        public static void Log(string feature, string detail)
        {
            _entries.Add(feature + ": " + detail);
        }
    }

    public static class WebHelper
    {
        public static class Url
        {
            public const string LegacyRobotWare = "https://downloads.example.invalid/controller-software/LegacyControllerSoftware.zip";
            public const string RobotAppsApi = "https://apps.example.invalid/api";
        }
    }

    public static class ToolControlServices
    {
        private static readonly Stack<System.Windows.Forms.Control> _toolControls = new Stack<System.Windows.Forms.Control>();

        public static void ShowToolControl(System.Windows.Forms.Control control, object owner, object helpContext)
        {
            _toolControls.Push(control);
        }

        public static void CloseActiveToolControl()
        {
            if (_toolControls.Count == 0)
                return;
            var control = _toolControls.Pop();
            control.Dispose();
        }
    }

    public static class GfxProperties
    {
        /// <summary>Whether the object is shown; with <paramref name="includeParents"/>, also whether every parent holding it is shown.</summary>
        public static bool GetVisible(ABB.Robotics.GenericGraphics.IGfxObject obj, bool includeParents)
        {
            if (obj == null)
                return false;
            if (obj is ABB.Robotics.RobotStudio.Stations.IGfxObject gfx && !gfx.Visible)
                return false;
            if (includeParents)
            {
                for (ProjectObject p = (obj as ProjectObject)?.Parent; p != null; p = p.Parent)
                {
                    if (p is ABB.Robotics.RobotStudio.Stations.IGfxObject pg && !pg.Visible)
                        return false;
                }
            }
            return true;
        }
    }

    public static class FileServices
    {
        public static bool CheckWriteAccess(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    using (new FileStream(fileName, FileMode.Open, FileAccess.Write, FileShare.ReadWrite)) { }
                    return true;
                }
                string dir = Path.GetDirectoryName(Path.GetFullPath(fileName));
                string probe = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".tmp");
                using (new FileStream(probe, FileMode.CreateNew, FileAccess.Write)) { }
                File.Delete(probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void GetEffectivePermissions(string fileName, out bool canRead, out bool canWrite)
        {
            canRead = false;
            canWrite = false;
            try
            {
                using (new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) { }
                canRead = true;
            }
            catch (Exception) { }
            try
            {
                using (new FileStream(fileName, FileMode.Open, FileAccess.Write, FileShare.ReadWrite)) { }
                canWrite = true;
            }
            catch (Exception) { }
        }

        /// <summary>Clears read-only and other attributes of a file, or of a folder and everything in it.</summary>
        public static void ClearAttributes(string path)
        {
            if (Directory.Exists(path))
            {
                foreach (string f in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                    File.SetAttributes(f, FileAttributes.Normal);
                foreach (string d in Directory.GetDirectories(path, "*", SearchOption.AllDirectories))
                    File.SetAttributes(d, FileAttributes.Directory);
            }
            else if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
            }
        }

        public static void CopyDirectory(string sourceDir, string targetDir, bool overwrite)
        {
            CopyDirectory(sourceDir, targetDir, overwrite, true);
        }

        public static void CopyDirectory(string sourceDir, string targetDir, bool overwrite, bool recursive)
        {
            if (!Directory.Exists(sourceDir))
                throw new DirectoryNotFoundException(sourceDir);
            Directory.CreateDirectory(targetDir);
            foreach (string file in Directory.GetFiles(sourceDir))
                File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)), overwrite);
            if (!recursive)
                return;
            foreach (string dir in Directory.GetDirectories(sourceDir))
                CopyDirectory(dir, Path.Combine(targetDir, Path.GetFileName(dir)), overwrite, true);
        }

        public static void DeleteDirectory(string path, bool recursive)
        {
            if (!Directory.Exists(path))
                return;
            if (recursive)
                ClearAttributes(path);
            Directory.Delete(path, recursive);
        }

        public static bool TryDeleteDirectory(string path)
        {
            try
            {
                DeleteDirectory(path, true);
                return !Directory.Exists(path);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool TryDeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Finds <paramref name="fileName"/> as given, under <paramref name="folder"/>, or in a subfolder of it; null if not found.</summary>
        public static string FindFile(string folder, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;
            if (Path.IsPathRooted(fileName))
                return File.Exists(fileName) ? fileName : null;
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return null;
            string direct = Path.Combine(folder, fileName);
            if (File.Exists(direct))
                return direct;
            return Directory.GetFiles(folder, Path.GetFileName(fileName), SearchOption.AllDirectories).FirstOrDefault();
        }

        /// <summary>Replaces the characters a file name may not hold.</summary>
        public static string FixFileName(string name, string replacement)
        {
            if (name == null)
                return null;
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            var sb = new StringBuilder();
            foreach (char c in name)
            {
                if (Array.IndexOf(invalid, c) >= 0)
                    sb.Append(replacement);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        public static string GetFileSizeString(long size)
        {
            string[] units = { "bytes", "KB", "MB", "GB", "TB" };
            double value = size;
            int unit = 0;
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return unit == 0 ? string.Format("{0} {1}", size, units[0]) : string.Format("{0:0.#} {1}", value, units[unit]);
        }

        public static bool IsNetworkPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            return path.StartsWith(@"\\", StringComparison.Ordinal) || path.StartsWith("//", StringComparison.Ordinal);
        }

        public static bool IsValidFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || name.Trim() != name || name.EndsWith("."))
                return false;
            return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && name.IndexOfAny(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }) < 0;
        }

        /// <summary>True when the path is well formed (and rooted, if asked) and its file name is valid.</summary>
        public static bool IsValidFilePath(string path, bool mustBeRooted)
        {
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return false;
            try
            {
                if (mustBeRooted && !Path.IsPathRooted(path))
                    return false;
                Path.GetFullPath(path);
                return IsValidFileName(Path.GetFileName(path));
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsValidDirectory(string path, bool mustExist, bool mustBeRooted, bool allowNetwork)
        {
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return false;
            try
            {
                if (mustBeRooted && !Path.IsPathRooted(path))
                    return false;
                if (!allowNetwork && IsNetworkPath(path))
                    return false;
                string full = Path.GetFullPath(path);
                if (File.Exists(full))
                    return false;
                return !mustExist || Directory.Exists(full);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Loads the station on the calling thread (the load raises project events the UI answers); without the parts' geometry when <paramref name="loadGeometry"/> is false.</summary>
        public static Task<Station> LoadStationAsync(string fileName, bool loadGeometry, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
                return Task.FromCanceled<Station>(cancellationToken);
            PimDocument.CurrentlyLoadingDocument = fileName;
            try
            {
                return Task.FromResult(Station.Load(fileName, loadGeometry));
            }
            catch (Exception ex)
            {
                return Task.FromException<Station>(ex);
            }
            finally
            {
                PimDocument.CurrentlyLoadingDocument = null;
            }
        }
    }

    public static class FileSupport
    {
        public static bool TryCreateDirectory(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public enum PackAndGoFailureReason
    {
        None,
        GeneralError,
        Exception,
        UserCanceled,
        SaveStationFailed,
        SaveSystemFailed,
        BackupAPIFailed,
        OpenStationFailed,
        StationLoadFailed,
        TargetPathTooLong,
        TargetDirectoryNotEmpty,
        RspagCorrupt,
        InvalidPassword,
        InvalidFile,
        ChecksumFailed,
        ArchiveIsEmpty,
        OverwriteRefused,
        OverwriteFailed,
    }

    public class PackAndGoResult
    {
        public PackAndGoFailureReason Reason { get; set; }
        public int MaxTargetPathLength { get; set; }
        public bool Success => Reason == PackAndGoFailureReason.None;
    }

    /// <summary>How Pack &amp; Go handles the libraries of the station; the default copies them along.</summary>
    public enum PackAndGoLibraryCopyOptions
    {
        CopyAndConnectLibraries,
        DisconnectLibraries,
        DontPackLibraries,
    }

    /// <summary>What an opened Pack &amp; Go archive holds between opening it and unpacking it.</summary>
    public interface IUnpackData
    {
        void ClearTemp();
    }

    public interface IApiPackAndGoService
    {
        PackAndGoResult PackAndGo(Station stn, string targetPath, string password, PackAndGoLibraryCopyOptions libOptions,
            bool includeABBLibs, bool createBackups, bool includeExternalMedia, Action<string> progressText);

        PackAndGoResult OpenPackAndGo(string path, string targetDir, string mediaPool, out IUnpackData idata, Func<string> passwordFunc, Func<bool> overWriteFunc);

        Task<PackAndGoResult> UnpackAndWork(IUnpackData idata, string targetDir, bool loadGeo, Action<string> progress);
    }

    /// <summary>A distribution package (a product of a controller system) as an installable unit.</summary>
    public class DistributionPackage
    {
        public DistributionPackage(string id, string version, string sourcePath)
        {
            Id = id;
            Version = version;
            SourcePath = sourcePath;
        }

        public string Id { get; }
        public string Version { get; }
        public string SourcePath { get; }

        public override string ToString() => Id + " " + Version;
    }

    /// <summary>A converter of CAD files (parts and assemblies).</summary>
    public class CadConverter : GraphicConverter
    {
        private static readonly string[] AssemblyExtensions = { ".catproduct", ".asm", ".iam", ".sldasm" };

        public CadConverter(string displayName, string[] extensions, bool supportsImport, bool supportsExport)
            : base(displayName, extensions, supportsImport, supportsExport)
        {
        }

        /// <summary>A CAD file can become one part unless its format is an assembly of parts.</summary>
        public static bool CanImportAsPart(string fileName)
        {
            return File.Exists(fileName) && !AssemblyExtensions.Contains(Path.GetExtension(fileName).ToLowerInvariant());
        }
    }

    public enum AcisVersion
    {
        Acis7 = 7,
        Acis2018 = 28,
        Acis2021 = 31,
    }

    public class AcisSettings : GraphicExportSettings
    {
        public AcisVersion Version { get; set; } = AcisVersion.Acis2021;
    }

    public enum CatiaVersion
    {
        V5R19 = 19,
        V5R24 = 24,
        V5R28 = 28,
    }

    public class CatiaSettings : GraphicExportSettings
    {
        public CatiaVersion Version { get; set; } = CatiaVersion.V5R28;
    }

    public enum PhysicsConstraintType
    {
        Fixed,
        Hinge,
        Prismatic,
        Spring,
    }

    public class PhysicsConstraint : ProjectObject
    {
        public PhysicsConstraint()
        {
        }

        public PhysicsConstraint(PhysicsConstraintType constraintType)
        {
            ConstraintType = constraintType;
        }

        public PhysicsConstraintType ConstraintType { get; set; }
    }

    /// <summary>Geometry that belongs to a body (faces, wires).</summary>
    public interface IGeometryObject
    {
        Body Body { get; }
    }

    public class BodyDefinition
    {
        internal BodyDefinition(Body body)
        {
            Body = body;
        }

        public Body Body { get; }

        public bool HasChildren => Body.Shells.Any(sh => sh.Faces.Count > 0 || sh.Wires.Count > 0);
    }

    public static class AcisObjectManager
    {
        public static BodyDefinition GetBodyDefinition(Body body)
        {
            return new BodyDefinition(body);
        }
    }
}
