/*
 * Reopens a station or solution picked from the recent list, chosen by extension and always
 * loading geometry; other extensions do nothing. A failure shows an error, and the entry is
 * removed from the recent list for every handled failure except access denied.
 */
using ABB.Robotics.RobotStudio;
using System;
using System.IO;
using ValleTia.GUISupport;
using ValleTia.StationManagement.FileCommands;

namespace ValleTia.FileCommands {
    public class RecentStationsCommandHandler {
        public static void LoadRecentStationOrSolution(string fileName) {
            // In finally the step is cancelled with DoNotRollback and then ended, on success as
            // well as failure.
            Project.UndoContext.BeginUndoStep();
            try {
                string ext = Path.GetExtension(fileName).ToLowerInvariant();
                if (ext == ".rsstn") {
                    FileCommandServices.OpenStation(fileName, true, false);
                } else if (ext == ".rssln") {
                    FileCommandServices.OpenSolution(fileName, true);
                }
            } catch (FileNotFoundException) {
                ShellTaskDialog.ShowErrorMessage(FileCommandsRes.OPEN_STATION_ERROR_FILE_NOT_FOUND);
                FileCommandServices.RemoveRecentStation(fileName);
            } catch (DirectoryNotFoundException) {
                ShellTaskDialog.ShowErrorMessage(FileCommandsRes.OPEN_STATION_ERROR_DIRECTORY_NOT_FOUND);
                FileCommandServices.RemoveRecentStation(fileName);
            } catch (UnauthorizedAccessException) {
                // Access denied keeps the recent entry; only the error dialog is shown.
                ShellTaskDialog.ShowErrorMessage(FileCommandsRes.OPEN_STATION_ERROR_FILE_READ_ONLY);
            } catch (IOException ex) {
                ShellTaskDialog.ShowErrorMessage(FileCommandsRes.OPEN_STATION_ERROR_NOT_STATION_FILE);
                FileCommandServices.RemoveRecentStation(fileName);
                ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(FileCommandsRes.OPEN_STATION_ERROR_NOT_STATION_FILE, ex);
            } finally {
                Project.UndoContext.CancelUndoStep(CancelUndoStepType.DoNotRollback);
                Project.UndoContext.EndUndoStep();
            }
        }
    }
}
