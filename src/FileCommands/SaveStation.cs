/*
 * Registers the FileSave and FileSaveAs buttons and handles them by calling FileCommandServices.
 * Both UI update handlers do nothing while there is no active project or StationOperation.Locked
 * is set, so the button keeps its previous state; otherwise they set its caption and enabled flag.
 * Save As runs its dialog inside an undo step that is always rolled back and then closed.
 */
using System;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio.Diagnostics;
using ValleTia.GUISupport;
using RobotStudio.API.Internal;
using ValleTia.StationManagement.FileCommands;
using ABB.Robotics.RobotStudio.Services;
using ABB.Robotics.RobApi;


namespace ValleTia.FileCommands
{
    public class SaveStationCommandHandler
    {
        /// <summary>
        /// Register command handlers for all commands in the Save group
        /// </summary>
        public static void Register()
        {

            CommandBarButton ctrlSaveStation = CommandBarButton.FromID("FileSave");
            ctrlSaveStation.UpdateCommandUI += new UpdateCommandUIEventHandler(SaveStationCommandHandler_UpdateCommandUI);
            ctrlSaveStation.ExecuteCommand += new ExecuteCommandEventHandler(SaveStationCommandHandler_ExecuteCommand);
        }

        static void SaveStationCommandHandler_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            // If no open station, exit
            if (Project.ActiveProject == null || StationOperation.Locked)
                return;

            // Save is enabled for a dirty, writable project or for one with no name yet; for
            // example, a clean project with an empty name still enables it.
            e.Caption = FileCommandsRes.SAVE_STATION_CAPTION;

            //Enable save option if project is dirty and writable, or not yet named
            e.Enabled = (Project.ActiveProject.IsDirty && !Project.ActiveProject.ReadOnly) || string.IsNullOrEmpty(Project.ActiveProject.Name);

        }



        static void SaveStationCommandHandler_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            // If no open station, exit
            if (Project.ActiveProject == null || StationOperation.Locked)
                return;

            // The guard above is repeated here so that SaveStation is not called without an active
            // project or while the station operation is locked.
            FileCommandServices.SaveStation();
        }
        

    }

    /// <summary>
    /// This class handles save command with a dialog
    /// </summary>
    public class SaveStationAsCommandHandler
    {
        /// <summary>
        /// Register command handlers for all commands in the Save group
        /// </summary>
        public static void Register()
        {
            CommandBarButton ctrlSaveStationAs = CommandBarButton.FromID("FileSaveAs");
            ctrlSaveStationAs.UpdateCommandUI += new UpdateCommandUIEventHandler(SaveStationAsCommandHandler_UpdateCommandUI);
            ctrlSaveStationAs.ExecuteCommand += new ExecuteCommandEventHandler(SaveStationAsCommandHandler_ExecuteCommand);
        }

        static void SaveStationAsCommandHandler_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            // If no open station, exit
            if (Project.ActiveProject == null || StationOperation.Locked)
                return;

            //Always Save as is allowed
            e.Caption = FileCommandsRes.SAVE_STATION_AS_CAPTION;
            // Save As stays enabled even for clean or read-only projects.
            e.Enabled = true;
        }


        static void SaveStationAsCommandHandler_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            // The dialog runs inside an undo step that the finally block cancels with Rollback and
            // then ends on every path, which keeps Begin and End balanced even after an error.
            Project.UndoContext.BeginUndoStep();
            try
            {
                FileCommandServices.SaveStationAsDialog();
            }
            catch (UnauthorizedAccessException)
            {
                // Denied access is reported as an existing read-only file; any other exception
                // gets a generic message and is logged.
                ShellTaskDialog.ShowErrorMessage(FileCommandsRes.SAVE_FILE_ERROR_FILE_EXIST_AND_READ_ONLY);
            }
            catch (Exception x)
            {
                ShellTaskDialog.ShowErrorMessage(FileCommandsRes.SAVE_STATION_ERROR_OTHER);
                
                ApplicationLogger.LogException(FileCommandsRes.SAVE_STATION_FAILED, x);
            }
            finally
            {
                Project.UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
                Project.UndoContext.EndUndoStep();
            }

            
        }


       
    }
   

    
}
