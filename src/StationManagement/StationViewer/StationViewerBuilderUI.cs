/*
 * Handles the "FileSaveAsViewer" command, saving the active station either as a viewer file or as
 * an executable viewer. The command is enabled only while a station is open and the simulation is
 * neither playing nor paused. On execution a save dialog collects the path and comment options,
 * the options are stored as station attributes, and the output is built under a progress dialog,
 * with success or failure reported to the logger.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport;
using ValleTia.StationLogic;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ValleTia.StationManagement.StationViewer
{
    static class StationViewerBuilderUI
    {
        public static void Initialize()
        {
            CommandBarButton btn = CommandBarButton.FromID("FileSaveAsViewer");
            if (btn != null)
            {
                btn.UpdateCommandUI += btn_UpdateCommandUI;
                btn.ExecuteCommand += btn_ExecuteCommand;
            }
        }

        private static void btn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            Station station = Station.ActiveStation;

            e.Enabled = station != null && Simulator.State != SimulationState.Playing && Simulator.State != SimulationState.Paused;
        }

        static void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            e.CompletionTask = CreateViewerUI();
        }

        static async Task CreateViewerUI()
        {
            Station stn = Station.ActiveStation;
            ShellSaveFileDialog dlg = new ShellSaveFileDialog();
            // The folder chosen last time under the "StationViewer" key is reused, falling back to
            // the user program document folder; it is updated only after the dialog returns OK.
            dlg.InitialDirectory = AppConfiguration.GetLastUsedPath("StationViewer", AppConfiguration.GetDocumentFolder(FolderType.UserProgram, true));
            dlg.DefaultFileName = stn.Name + ".exe";
            dlg.DefaultExt = ".exe";
            dlg.SetFilter(Resources.FilterSaveStationViewer);
            dlg.AddPlaces(AppConfiguration.GetDocumentFolder(FolderType.UserProgram, true),AppConfiguration.UserProjectDirectory);

            DialogCheckBox checkBoxComments = new DialogCheckBox(Resources.ViewerShowComments, false);
            DialogTextBox textBoxComments = new DialogTextBox(string.Empty);
            // The 64-bit box is offered only in a 64-bit process; otherwise it stays unchecked and
            // CreateViewer receives false.
            DialogCheckBox checkBox64Bit = new DialogCheckBox(Resources.ViewerSave64Bit, Environment.Is64BitProcess);
            dlg.AddControls((Environment.Is64BitProcess) ?
                new DialogControl[] { checkBoxComments, textBoxComments, checkBox64Bit } : new DialogControl[] { checkBoxComments, textBoxComments });

            if (dlg.ShowDialog(UIEnvironment.MainWindow) != DialogResult.OK)
            {
                return;
            }

            AppConfiguration.SetLastUsedPath("StationViewer", Path.GetDirectoryName(dlg.FileName));
            // Recorder clearing stays off while the viewer is built and is turned back on in the
            // finally block, even when building fails.
            SimRecorder.AllowClear = false;
            Cursor.Current = Cursors.WaitCursor;

            ProgressDialog dlgProg = await ProgressDialog.ShowThreaded(UIEnvironment.MainWindow);
            dlgProg.SupportsProgress = false;
            dlgProg.SetState(Resources.CreatingViewer);

            try
            {
                string path = dlg.FileName;

                // Comments are always stored, even when empty; the show flag is removed when
                // unchecked so an earlier choice does not persist in the station.
                stn.Attributes.Add("ViewerComments", textBoxComments.Text);
                if (checkBoxComments.Checked)
                    stn.Attributes.Add("ViewerShowComments", true);
                else if(stn.Attributes.ContainsAttributeKey("ViewerShowComments"))
                    stn.Attributes.Remove("ViewerShowComments");

                // The chosen extension picks the format, compared without case: "Cell.RSSTNV"
                // saves a viewer file, while "Cell.exe" or any other name builds an executable.
                if (dlg.FileName.EndsWith(".rsstnv", StringComparison.OrdinalIgnoreCase))
                {
                    StationViewerBuilder.SaveStationViewerFile(stn, path);
                }
                else
                {
                    StationViewerBuilder.CreateViewer(stn, checkBox64Bit.Checked, dlg.FileName);
                }

                LogMessage msg = new LogMessage(Resources.SavedViewerTo+dlg.FileName, LogMessageSeverity.Information);
                // Activating the log message opens Explorer with the saved file selected.
                msg.MessageActivated += (s, e) =>
                {
                    Process.Start("explorer.exe", string.Format("/select,\"{0}\"", path));
                    e.Handled = true;
                };
                Logger.AddMessage(msg);
            }
            catch (Exception ex)
            {
                // Failures are logged to both the user-facing logger and the application log and
                // are not rethrown.
                Logger.AddMessage((new ExceptionLogMessage(Resources.FailedToSaveViewer, ex)));
                ApplicationLogger.LogException(ex, false);
            }
            finally
            {
                SimRecorder.AllowClear = true;
                dlgProg.Close();
                Cursor.Current = Cursors.Default;
            }
        }
    }
}
