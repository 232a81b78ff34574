/*
 * Wires two library import commands and a disconnect command. Import shows a multi-select library
 * dialog with a load-geometry checkbox. It starts the import into the active station or, for the
 * component variant, into whatever the active document window holds, then brings the object
 * browser forward. Disconnect breaks the selected component's library link inside one undo step
 * and logs the outcome.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport;
using ValleTia.StationLogic;
using ValleTia.StationManagement.FileCommands;
using System;

namespace ValleTia.FileCommands {
    public class LoadLibraryCommandHandler {
        public static void Register() {
            // Both import ids share one pair of handlers; the execute handler tells them apart by
            // e.Id.
            CommandBarButton.FromID("FileImportLibrary").UpdateCommandUI += new UpdateCommandUIEventHandler(LoadLibraryCommandHandler_UpdateCommandUI);
            CommandBarButton.FromID("FileImportLibrary").ExecuteCommand += new ExecuteCommandEventHandler(LoadLibraryCommandHandler_ExecuteCommand);
            CommandBarButton.FromID("FileImportLibraryComponent").UpdateCommandUI += new UpdateCommandUIEventHandler(LoadLibraryCommandHandler_UpdateCommandUI);
            CommandBarButton.FromID("FileImportLibraryComponent").ExecuteCommand += new ExecuteCommandEventHandler(LoadLibraryCommandHandler_ExecuteCommand);
            CommandBarButton.FromID("FileDisconnectLibrary").UpdateCommandUI += new UpdateCommandUIEventHandler(DisconnectLibraryCommandHandler_UpdateCommandUI);
            CommandBarButton.FromID("FileDisconnectLibrary").ExecuteCommand += new ExecuteCommandEventHandler(DisconnectLibraryCommandHandler_ExecuteCommand);
        }

        static void LoadLibraryCommandHandler_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e) {
            // Import is enabled only while the active project is a station.
            e.Enabled = Project.ActiveProject is Station;
        }

        static void LoadLibraryCommandHandler_ExecuteCommand(object sender, ExecuteCommandEventArgs e) {
            ShellOpenProjectDialog openLibraryDialog = new ShellOpenProjectDialog(ProjectFileTypes.Library);
            openLibraryDialog.MultiSelect = true;
            DialogCheckBox loadGeometryCheckBox = new DialogCheckBox(Strings.LoadGeometry, true);
            openLibraryDialog.AddControl(loadGeometryCheckBox);

            if (openLibraryDialog.ShowDialog(UIEnvironment.MainWindow) == System.Windows.Forms.DialogResult.OK) {
                // The component variant replaces the default target with the active document
                // window's Tag; if that Tag isn't IHasGraphicComponents, dest becomes null.
                IHasGraphicComponents dest = Project.ActiveProject as IHasGraphicComponents;
                if (e.Id == "FileImportLibraryComponent") {
                    dest = DocumentWindow.ActiveDocumentWindow.Tag as IHasGraphicComponents;
                }
                // The import's task is handed back through e.CompletionTask rather than awaited
                // here.
                e.CompletionTask = ComponentServices.ImportComponents(openLibraryDialog.FileNames, loadGeometryCheckBox.Checked, dest);
                // Switches to the object browser only if that window exists.
                ABB.Robotics.RobotStudio.Environment.Window objectBrowser = UIEnvironment.Windows["ObjectBrowser"];
                if (objectBrowser != null) {
                    ABB.Robotics.RobotStudio.Environment.Window.ActiveWindow = objectBrowser;
                }
            }
        }

        static void DisconnectLibraryCommandHandler_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e) {
            // Enabled only for a single library-connected graphic component in a station, but a
            // smart component marked as a base component stays disabled.
            if (Project.ActiveProject is Station) {
                GraphicComponent component = Selection.SelectedObjects.SingleSelectedObject as GraphicComponent;
                if (component != null && component.Library != null) {
                    e.Enabled = true;
                    if (component is SmartComponent && ((SmartComponent)component).IsBaseComponent) {
                        e.Enabled = false;
                    }
                }
            }
        }

        static void DisconnectLibraryCommandHandler_ExecuteCommand(object sender, ExecuteCommandEventArgs e) {
            // EndUndoStep sits in finally so the undo step is closed on success and on failure
            // alike.
            Project.UndoContext.BeginUndoStep();
            try {
                GraphicComponent component = Selection.SelectedObjects.SingleSelectedObject as GraphicComponent;
                if (component != null) {
                    component.DisconnectFromLibrary();
                    Logger.AddMessage(new LogMessage(string.Format(FileCommandsRes.DISCONNECT_LIBRARY_SUCCESS, component.Name)));
                }
            } catch (Exception) {
                Logger.AddMessage(new LogMessage(FileCommandsRes.DISCONNECT_LIBRARY_FAILED, LogMessageSeverity.Error));
                // The error is logged, then rethrown so the caller still sees the exception.
                throw;
            } finally {
                Project.UndoContext.EndUndoStep();
            }
        }
    }
}
