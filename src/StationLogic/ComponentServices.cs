/*
 * Imports library files and geometry files into a station as graphic components. Every import goes
 * through the private Import, which loads either a library's root component or a part, gives it a
 * name unique in the parent, and adds it there. The public wrappers run that inside one undo step
 * and turn failures into log messages and faulted or partial results. Drag-and-drop support
 * extracts file paths from a data object, checks that every path can be imported, then hands them
 * to ImportComponents. Each returned task is already complete when returned, because the work runs
 * synchronously.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;

namespace ValleTia.StationLogic
{
    /// <summary>
    /// Imports libraries and geometry files as components of a station.
    /// </summary>
    public static class ComponentServices
    {
        /// <summary>
        /// Compared ignoring case; it decides whether a file is loaded as a library or as a part.
        /// </summary>
        public const string LibraryExtension = ".rslib";

        /// <summary>
        /// True when the file is a library or a geometry format some converter imports.
        /// </summary>
        public static bool CanImport(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;
            string ext = Path.GetExtension(fileName);
            if (string.Equals(ext, LibraryExtension, StringComparison.OrdinalIgnoreCase))
                return true;
            // Each converter extension is normalised to one leading dot before the
            // case-insensitive comparison, so "stl" and ".stl" both match a file ending ".STL".
            return ApiServices.GraphicConverter.GetConverters().Any(c => c.SupportsImport
                && c.Extensions.Any(e => string.Equals("." + e.TrimStart('.'), ext, StringComparison.OrdinalIgnoreCase)));
        }

        public static bool CanImport(DocumentInfo doc, bool showMessage)
        {
            // A null document is rejected without a message, since there is no file name to
            // report.
            bool ok = doc != null && CanImport(doc.FileName);
            if (!ok && showMessage && doc != null)
                Logger.AddMessage(new LogMessage("Cannot import '" + doc.FileName + "'.", LogMessageSeverity.Warning));
            return ok;
        }

        /// <summary>
        /// Imports a library document from the file it is read from: its local copy when its
        /// location keeps one, else its own path.
        /// </summary>
        public static Task ImportComponent(DocumentInfo doc, bool loadGeometry = true, IHasGraphicComponents parent = null, string name = null)
        {
            return ImportComponent(PathOf(doc), loadGeometry, parent, name);
        }

        private static string PathOf(DocumentInfo doc)
        {
            // The first non-null value wins: the local copy, then the URL, then the bare file
            // name.
            return ABB.Robotics.RobotStudio.Documents.DocumentManager.GetLocalCopy(doc) ?? doc.Url ?? doc.FileName;
        }

        /// <summary>
        /// Imports one file into the parent (the active station when null), under a name unique
        /// there, in one undo step.
        /// </summary>
        public static Task<GraphicComponent> ImportComponent(string fileName, bool loadGeometry = true, IHasGraphicComponents parent = null, string name = null, bool quiet = false)
        {
            // The step opens before the import and closes in finally, so a failed import still
            // ends the step it began.
            Project.UndoContext.BeginUndoStep("Import");
            try
            {
                // Import runs synchronously, so the task is already completed when returned.
                return Task.FromResult(Import(fileName, loadGeometry, parent, name, GeoImportOptions.None, false, null));
            }
            catch (Exception ex)
            {
                if (!quiet)
                    Logger.AddMessage(new ExceptionLogMessage("Import of '" + fileName + "' failed.", ex));
                // Failures come back as a faulted task rather than a thrown exception; quiet
                // suppresses only the log entry.
                return Task.FromException<GraphicComponent>(ex);
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
        }

        /// <summary>
        /// Imports the files in one undo step; a file that fails is logged and the others go on.
        /// </summary>
        public static Task ImportComponents(IEnumerable<string> fileNames, bool loadGeometry = true, IHasGraphicComponents parent = null,
            string name = null, GeoImportOptions options = default(GeoImportOptions), string libraryFolder = null, bool asGeometry = false,
            IDictionary<string, string> replacements = null)
        {
            // Holds only the components that loaded, so a failed file leaves no entry.
            List<GraphicComponent> imported = new List<GraphicComponent>();
            Project.UndoContext.BeginUndoStep("Import");
            try
            {
                // All files share one undo step, so a single undo removes the whole batch.
                foreach (string file in fileNames)
                {
                    try
                    {
                        imported.Add(Import(file, loadGeometry, parent, name, options, asGeometry, replacements));
                    }
                    catch (Exception ex)
                    {
                        Logger.AddMessage(new ExceptionLogMessage("Import of '" + file + "' failed.", ex));
                    }
                }
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
            // Saving happens after the undo step has closed and only for components with a
            // library, each to the folder as its name plus ".rslib".
            if (!string.IsNullOrEmpty(libraryFolder))
            {
                foreach (GraphicComponent gc in imported.Where(g => g.Library != null))
                    gc.Library.SaveAs(Path.Combine(libraryFolder, gc.Name + LibraryExtension));
            }
            // Returns a completed Task whose result is the array of imported components, which is
            // empty when every file failed.
            return Task.FromResult(imported.ToArray());
        }

        private static GraphicComponent Import(string fileName, bool loadGeometry, IHasGraphicComponents parent, string name,
            GeoImportOptions options, bool asGeometry, IDictionary<string, string> replacements)
        {
            // Checked first, so a missing file fails before any station lookup.
            if (!File.Exists(fileName))
                throw new FileNotFoundException(fileName, fileName);
            // A null parent falls back to the active station; when there is none either, the
            // import throws.
            if (parent == null)
                parent = Station.ActiveStation;
            if (parent == null)
                throw new InvalidOperationException("No station to import into.");

            GraphicComponent gc;
            // With asGeometry set, even a ".rslib" file is loaded through Part.Load.
            if (!asGeometry && string.Equals(Path.GetExtension(fileName), LibraryExtension, StringComparison.OrdinalIgnoreCase))
            {
                gc = GraphicComponentLibrary.Load(fileName).RootComponent;
            }
            else
            {
                Part part = Part.Load(fileName);
                // With LinkGeometry set, the part records the file it came from as its source.
                if ((options & GeoImportOptions.LinkGeometry) != 0)
                    part.Source = fileName;
                gc = part;
            }

            // An explicit name wins, then the loaded component's own name, then the file name:
            // with no name given and an unnamed component, "Box.sat" gives "Box".
            string baseName = name ?? gc.Name ?? Path.GetFileNameWithoutExtension(fileName);
            if (replacements != null)
            {
                // Each replacement applies to the result of the previous one, in the dictionary's
                // enumeration order.
                foreach (var pair in replacements)
                    baseName = baseName.Replace(pair.Key, pair.Value);
            }
            // If "Box" is already used under the parent, NamingManager returns "Box_1", or the
            // next free number after it.
            gc.Name = NamingManager.GetUniqueNameFromBaseName(baseName, gc.GetType(), parent);
            parent.GraphicComponents.Add(gc);
            return gc;
        }

        private static string[] GetDroppedFiles(System.Windows.IDataObject dataObj)
        {
            if (dataObj == null)
                return new string[0];
            // Dropped files take precedence over document infos; a FileDrop payload that is not a
            // string array yields no files.
            if (dataObj.GetDataPresent(System.Windows.DataFormats.FileDrop))
                return (dataObj.GetData(System.Windows.DataFormats.FileDrop) as string[]) ?? new string[0];
            if (dataObj.GetDataPresent(typeof(DocumentInfo[])))
                return ((DocumentInfo[])dataObj.GetData(typeof(DocumentInfo[]))).Select(PathOf).ToArray();
            return new string[0];
        }

        /// <summary>
        /// True when the data holds files that can all be imported, and there is a place for them.
        /// </summary>
        public static bool CanDrop(System.Windows.IDataObject dataObj, IHasGraphicComponents target)
        {
            string[] files = GetDroppedFiles(dataObj);
            // An empty drop is refused, and one file that cannot be imported rejects the whole
            // drop.
            return files.Length > 0 && (target ?? Station.ActiveStation) != null && files.All(CanImport);
        }

        public static Task HandleDrop(System.Windows.IDataObject dataObj, IHasGraphicComponents target)
        {
            // Imports into the target, or the active station when it is null, with geometry loaded
            // and default options.
            return ImportComponents(GetDroppedFiles(dataObj), true, target);
        }
    }
}
