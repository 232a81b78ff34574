// Host stand-in: the checks around loading a station file (lock file, autosave data, linked libraries, geometry).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace ABB.Robotics.RobotStudio.Stations
{
    /// <summary>
    /// An open station holds a lock file beside its file ("name.rsstn.lock", naming user, machine and
    /// process). Another process opening the file is asked whether to continue (read-only).
    /// An autosave file newer than the station is offered for loading. A component linked to a
    /// library records the library's path and a hash of its content; a missing or changed library
    /// is reported while the station loads.
    /// </summary>
    internal static class ProjectFileLoading
    {
        private static readonly Dictionary<Project, string> s_locks = new Dictionary<Project, string>();

        internal static string LockFileName(string fileName)
        {
            return fileName + ".lock";
        }

        private static string Owner
        {
            get { return System.Environment.UserName + "@" + System.Environment.MachineName + ":" + Process.GetCurrentProcess().Id; }
        }

        /// <summary>
        /// Asks about a lock of another owner and about newer autosave data. Returns the file to read,
        /// sets <paramref name="readOnly"/> when the file is locked; throws OperationCanceledException
        /// when the user cancels.
        /// </summary>
        internal static string BeforeLoad(string fileName, out bool readOnly)
        {
            readOnly = false;
            string lockFile = LockFileName(fileName);
            if (File.Exists(lockFile) && File.ReadAllText(lockFile).Trim() != Owner)
            {
                if (!Project.OnProjectFileLocked(fileName))
                    throw new OperationCanceledException("The locked file " + fileName + " was not opened.");
                readOnly = true;
            }
            string autoSave = Project.GetAutoSaveFileName(fileName);
            if (File.Exists(autoSave) && File.GetLastWriteTimeUtc(autoSave) > File.GetLastWriteTimeUtc(fileName))
            {
                AutoSaveAvailableEventArgs e = Project.OnAutoSaveAvailable(fileName);
                if (e.Cancel)
                    throw new OperationCanceledException("Opening " + fileName + " was cancelled.");
                if (e.LoadAutoSaveData)
                    return autoSave;
            }
            return fileName;
        }

        internal static void TakeLock(Project project)
        {
            ReleaseLock(project);
            if (string.IsNullOrEmpty(project.FileName))
                return;
            string lockFile = LockFileName(project.FileName);
            try
            {
                File.WriteAllText(lockFile, Owner);
                s_locks[project] = lockFile;
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        internal static void ReleaseLock(Project project)
        {
            string lockFile;
            if (!s_locks.TryGetValue(project, out lockFile))
                return;
            s_locks.Remove(project);
            try
            {
                if (File.Exists(lockFile) && File.ReadAllText(lockFile).Trim() == Owner)
                    File.Delete(lockFile);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>The solution folder of a station file in its "Stations" folder; null for a station outside a solution.</summary>
        internal static string SolutionFolderOf(string fileName)
        {
            string stations = Path.GetDirectoryName(Path.GetFullPath(fileName));
            string folder = Path.GetDirectoryName(stations);
            if (folder == null || !string.Equals(Path.GetFileName(stations), "Stations", StringComparison.OrdinalIgnoreCase))
                return null;
            return Directory.GetFiles(folder, "*" + Solution.FileExtension).Length > 0 ? folder : null;
        }

        /// <summary>After a save the autosave data of that file is out of date.</summary>
        internal static void DeleteAutoSave(string fileName)
        {
            string autoSave = Project.GetAutoSaveFileName(fileName);
            if (File.Exists(autoSave))
                File.Delete(autoSave);
        }

        /// <summary>A short hash of the file's content.</summary>
        internal static string Stamp(string fileName)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(fileName))
                return string.Concat(sha.ComputeHash(stream).Take(8).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Links a component read from a project file to its library again. A missing library is
        /// reported (a handler may name a replacement or cancel the load; with neither the component
        /// is left out); a library whose content changed since the save is reported too.
        /// </summary>
        internal static void LinkLibrary(GraphicComponent component, string libraryFile, string stamp, ProjectType containing)
        {
            string path = libraryFile;
            if (!File.Exists(path))
            {
                ReferencedProjectFileNotFoundEventArgs e = Project.OnReferencedProjectFileNotFound(path, containing);
                if (e.Cancel)
                    throw new OperationCanceledException("The library " + libraryFile + " was not found.");
                path = e.FileName;
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    (component.Parent as IHasGraphicComponents)?.GraphicComponents.Remove(component);
                    return;
                }
            }
            else if (!string.IsNullOrEmpty(stamp) && Stamp(path) != stamp)
            {
                ReferencedProjectFileNotSameEventArgs e = Project.OnReferencedProjectFileNotSame(path, containing);
                if (e.Cancel)
                    throw new OperationCanceledException("The changed library " + libraryFile + " was not accepted.");
            }
            component.Library = GraphicComponentLibrary.Load(path);
        }

        /// <summary>Leaves out the geometry (bodies) of every part, as a load without geometry does.</summary>
        internal static void RemoveGeometry(IHasGraphicComponents owner)
        {
            foreach (GraphicComponent gc in owner.GraphicComponents.Descendants(c => c.ChildInstances).ToList())
            {
                var part = gc as Part;
                if (part != null)
                    part.Bodies.Clear();
            }
        }
    }
}
