/*
 * Handles the FileOpen command, enabled whenever station operations aren't locked. From the
 * Controller or RAPID ribbon tab outside backstage, several packaged or station files can be
 * picked and geometry always loads. Elsewhere one file of any supported type is picked, with a
 * load-geometry checkbox. Each chosen file is routed by extension, and common file errors become
 * error dialogs.
 */
using ABB.Robotics.RobotStudio.Environment;
using RobotStudio.API.Internal;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Controllers;
using ValleTia.GUISupport;
using ValleTia.StationManagement.FileCommands;

namespace ValleTia.FileCommands {
    public class OpenStationCommandHandler {
        public static void Register() {
            CommandBarButton.FromID("FileOpen").UpdateCommandUI += new UpdateCommandUIEventHandler(OpenStationCommandHandler_UpdateCommandUI);
            CommandBarButton.FromID("FileOpen").ExecuteCommand += new ExecuteCommandEventHandler(OpenStationCommandHandler_ExecuteCommand);
        }

        static void OpenStationCommandHandler_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e) {
            e.Enabled = !StationOperation.Locked;
        }

        static void OpenStationCommandHandler_ExecuteCommand(object sender, ExecuteCommandEventArgs e) {
            try {
                // Multi-select mode applies only when backstage is hidden and the Controller or
                // RAPID tab is active.
                bool performMultiFileSelect = !UIEnvironment.BackstageVisible && 
                    (UIEnvironment.ActiveRibbonTab.Id == "Controller" || UIEnvironment.ActiveRibbonTab.Id == "RAPID");
                ProjectFileTypes filters = ProjectFileTypes.Packaged | ProjectFileTypes.Station;
                if (!performMultiFileSelect) {
                    // Program, configuration and solution files can be chosen only in single-file
                    // mode.
                    filters |= ProjectFileTypes.Program | ProjectFileTypes.Configuration | ProjectFileTypes.Solution;
                }
                var fileDialog = new ShellOpenProjectDialog(filters);
                fileDialog.MultiSelect = performMultiFileSelect;
                DialogCheckBox loadGeometryCheckBox = null;
                if (!performMultiFileSelect) {
                    fileDialog.AddControl(loadGeometryCheckBox = new DialogCheckBox(Strings.LoadGeometry, true));
                }
                if (fileDialog.ShowDialog(UIEnvironment.MainWindow) == DialogResult.OK) {
                    // Multi-select mode has no checkbox, so geometry is always loaded there.
                    bool loadGeometry = loadGeometryCheckBox == null || loadGeometryCheckBox.Checked;
                    // In single mode FileName is wrapped in a one-element sequence so one loop
                    // serves both modes.
                    foreach (string fileName in performMultiFileSelect ? fileDialog.FileNames : Enumerable.Repeat(fileDialog.FileName, 1)) {
                        // Lowercasing makes ".MOD" and ".mod" take the same branch.
                        string ext = Path.GetExtension(fileName).ToLowerInvariant();
                        switch (ext) {
                            case ".mod":
                            case ".sys":
                            case ".cfg":
                            case ".txt":
                                ControllerManager.ShowControllerUserInterface(fileName);
                                break;
                            case ".rssln":
                                FileCommandServices.OpenSolution(fileName, loadGeometry);
                                break;
                            default:
                                // Everything else, including station and packaged files, goes to
                                // OpenStation with geometry as chosen.
                                FileCommandServices.OpenStation(fileName, loadGeometry, false);
                                break;
                        }
                    }
                }
            } catch (FileNotFoundException) {
                ShellTaskDialog.ShowErrorMessage(FileCommandsRes.OPEN_STATION_ERROR_FILE_NOT_FOUND);
            } catch (DirectoryNotFoundException) {
                ShellTaskDialog.ShowErrorMessage(FileCommandsRes.OPEN_STATION_ERROR_DIRECTORY_NOT_FOUND);
            } catch (UnauthorizedAccessException) {
                ShellTaskDialog.ShowErrorMessage(FileCommandsRes.OPEN_STATION_ERROR_FILE_READ_ONLY);
            } catch (IOException ex) {
                ShellTaskDialog.ShowErrorMessage(FileCommandsRes.OPEN_STATION_ERROR_NOT_STATION_FILE);
                ApplicationLogger.LogException(FileCommandsRes.OPEN_STATION_ERROR_NOT_STATION_FILE, ex);
            }
        }
    }
}
