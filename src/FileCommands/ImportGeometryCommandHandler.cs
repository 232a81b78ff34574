/*
 * Hooks two command buttons, a plain geometry import and an import into the active document's
 * component, to one shared pair of handlers. The enable handler needs only an open project. The
 * execute handler builds a multi-select open dialog whose filter lists every converter that
 * supports import. It adds four option checkboxes, two of them seeded from stored options, and
 * turns the checked boxes into GeoImportOptions flags. It then hands the chosen files to
 * ComponentServices.ImportComponents and stores the last folder and the hidden and surface choices
 * for the next run.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport;
using RobotStudio.API.Internal;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValleTia.StationLogic;
using ValleTia.StationManagement.FileCommands;

namespace ValleTia.FileCommands
{
    public class ImportGeometryCommandHandler
    {
        public static void Register()
        {
            // Both button IDs get the same two handlers; the execute handler tells them apart
            // through e.Id.
            CommandBarButton button = CommandBarButton.FromID("FileImportGeometry");
            button.UpdateCommandUI += ImportGeometryCommandHandler_UpdateCommandUI;
            button.ExecuteCommand += ImportGeometryCommandHandler_ExecuteCommand;

            button = CommandBarButton.FromID("FileImportGeometryComponent");
            button.UpdateCommandUI += ImportGeometryCommandHandler_UpdateCommandUI;
            button.ExecuteCommand += ImportGeometryCommandHandler_ExecuteCommand;
        }

        private static void ImportGeometryCommandHandler_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = Project.ActiveProject != null;
        }

        private static void ImportGeometryCommandHandler_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            var dlg = new ShellOpenFileDialog();
            // The title comes from the FileImportGeometry button for both commands.
            dlg.Title = CommandBarButton.FromID("FileImportGeometry").Caption;
            dlg.MultiSelect = true;
            dlg.SetFilter(BuildFileFilter());

            dlg.AddPlaces(AppConfiguration.GetDocumentFolders(FolderType.CAD, true).ToArray());
            dlg.AddPlaces(new string[] { AppConfiguration.UserProjectDirectory });

            dlg.InitialDirectory = AppConfiguration.GetLastUsedPath("GeometryFiles", AppConfiguration.GetDocumentFolder(FolderType.CAD, true));

            var cbAsPart = new DialogCheckBox(FileCommandsRes.ConvertToSinglePart, false);
            var cbSurface = new DialogCheckBox(FileCommandsRes.SurfaceModel, (bool) Options.GetValue("RobotStudio", "Geometry.SurfaceModel"));
            var cbHidden = new DialogCheckBox(FileCommandsRes.ImportHidden, (bool) Options.GetValue("CAD Converter", "TranslateHidden"));
            var cbLink = new DialogCheckBox(FileCommandsRes.LinkGeometry, false);

            dlg.AddControls(new DialogControl[] { cbAsPart, cbSurface, cbHidden, cbLink });

            // Only the first selected file decides whether the single-part option is offered; when
            // it is disabled it is also unchecked, so a stale check cannot reach the import
            // options.
            dlg.FileNameChanged += (s, ea) =>
            {
                var file = dlg.GetCurrentSelection().FirstOrDefault();
                if (!string.IsNullOrEmpty(file))
                {
                    var converter = ApiServices.GraphicConverter.GetConverter(file, true, false);
                    cbAsPart.Enabled = converter is RobotStudio.API.Internal.CadConverter && RobotStudio.API.Internal.CadConverter.CanImportAsPart(file);
                    if (!cbAsPart.Enabled)
                    {
                        cbAsPart.Checked = false;
                    }
                }
            };

            // On cancel nothing is imported and no setting is stored.
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            GeoImportOptions options = GeoImportOptions.None;

            // Example: single part unchecked, hidden and surface checked gives NoPartMerge |
            // ImportHidden | SurfaceModel.
            if (!cbAsPart.Checked)
            {
                // Keep files separate
                options |= GeoImportOptions.NoPartMerge;
            }

            if (cbHidden.Checked)
            {
                options |= GeoImportOptions.ImportHidden;
            }

            if (cbLink.Checked)
            {
                options |= GeoImportOptions.LinkGeometry;
            }

            if (cbSurface.Checked)
            {
                options |= GeoImportOptions.SurfaceModel;
            }

            IHasGraphicComponents mainComponent = null;
            // For the component command the active document window's Tag is the import target; if
            // it is not IHasGraphicComponents, the cast yields null, as for the plain command.
            if (e.Id == "FileImportGeometryComponent")
            {
                mainComponent = DocumentWindow.ActiveDocumentWindow.Tag as IHasGraphicComponents;
            }

            // The completion task is handed back, not awaited, so the settings below are stored as
            // soon as the import has started.
            e.CompletionTask = ComponentServices.ImportComponents(dlg.FileNames, true, mainComponent, null, options, null, true);
            AppConfiguration.SetLastUsedPath("GeometryFiles", Path.GetDirectoryName(dlg.FileNames.First()));
            Options.SetValue("CAD Converter", "TranslateHidden", cbHidden.Checked);
            Options.SetValue("RobotStudio", "Geometry.SurfaceModel", cbSurface.Checked);
        }

        /// <summary>
        /// Replaced on every BuildFileFilter call, so it holds the converters of the last filter
        /// built.
        /// </summary>
        private static List<GraphicConverter> _filterConverters = new List<GraphicConverter>();

        /// <summary>
        /// Example: converters with extensions ".a" and ".b1", ".b2" give FILTER_ALL|*.a;*.b1;*.b2
        /// followed by each converter's own FileFormatFilter, joined by "|".
        /// </summary>
        internal static string BuildFileFilter()
        {
            _filterConverters = ApiServices.GraphicConverter.GetConverters().Where(c => c.SupportsImport).ToList();

            string groupFilter = string.Join("|", _filterConverters.Select(c => c.FileFormatFilter));

            string txAllFiles = string.Join(";", _filterConverters.SelectMany(c => c.Extensions).Select(s => "*" + s));

            return FileCommandsRes.FILTER_ALL + "|" + txAllFiles + "|" + groupFilter;
        }
    }
}
