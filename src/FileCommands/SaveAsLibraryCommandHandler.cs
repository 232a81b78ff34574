/*
 * Saves the single selected top-level graphic component of the station as a library file. Register
 * wires the FileSaveAsLibrary button to two handlers. The UI update handler enables the button
 * only for a suitable selection. The execute handler picks a folder, asks for a file name and
 * document info, checks the chosen file in a loop, then moves the definition into a library and
 * saves it. A failed save cancels the undo step, and once the progress bar is started it is always
 * stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using System.Windows.Forms;
using System.IO;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio.Diagnostics;
using ValleTia.GUISupport;
using ValleTia.StationManagement;
using ValleTia.StationManagement.FileCommands;

namespace ValleTia.FileCommands
{
    public class SaveAsLibraryCommandHandler
    {

        /// <summary>
        /// Register command handlers for all commands in the Save group
        /// </summary>
        public static void Register()
        {

            CommandBarButton ctrlSaveLibrary = CommandBarButton.FromID("FileSaveAsLibrary");
            ctrlSaveLibrary.UpdateCommandUI += new UpdateCommandUIEventHandler(SaveAsLibraryCommandHandler_UpdateCommandUI);
            ctrlSaveLibrary.ExecuteCommand += new ExecuteCommandEventHandler(SaveAsLibraryCommandHandler_ExecuteCommand);
        }

        

        static void SaveAsLibraryCommandHandler_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            // If no open station, exit
            if (Project.ActiveProject == null)
                return;

            GraphicComponent gc = Selection.SelectedObjects.SingleSelectedObject as GraphicComponent;
            // Enabled only for one selected GraphicComponent whose parent is the Station itself
            // and which is not yet linked to a library; with no active project the earlier return
            // leaves Enabled unchanged.
            e.Enabled = gc != null && gc.Parent is Station && gc.Library == null;
            
        }

        static void SaveAsLibraryCommandHandler_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            GraphicComponent component = Selection.SelectedObjects.SingleSelectedObject as GraphicComponent;
            GraphicComponentLibrary rsLib = component.Library;
            // Collects the distinct full paths of every library referenced anywhere in the
            // component tree, walked through ChildInstances; the query is deferred, so it is
            // evaluated again on each Any call in the dialog loop.
            IEnumerable<string> inUseLibs = Station.ActiveStation.GraphicComponents
                .Descendants(gcX => gcX.ChildInstances)
                .Where(gcX => gcX.Library != null)
                .Select(gcX => gcX.Library.FileInfo.FullName).Distinct();

            string folder = AppConfiguration.GetLastUsedPath("LibraryFiles", AppConfiguration.GetDocumentFolder(FolderType.Library, true));
            if (!string.IsNullOrEmpty(Solution.ActiveSolutionFolder))
            {
                // A solution folder overrides the last used path: its Libraries subfolder is used
                // and is created if absent.
                folder = Path.Combine(Solution.ActiveSolutionFolder, "Libraries");
                System.IO.Directory.CreateDirectory(folder);
            }
            // This case-insensitive containment check keeps the dialog out of the
            // AppConfiguration.ABBLibraryDirectory tree by falling back to the document library
            // folder.
            if (folder.ToUpper().Contains(AppConfiguration.ABBLibraryDirectory.ToUpper()))
                folder = AppConfiguration.GetDocumentFolder(FolderType.Library, true);
            ShellSaveFileDialog sfd = new ShellSaveFileDialog();
            sfd.InitialDirectory = folder;
            sfd.DefaultFileName = component.Name;
            sfd.DefaultExt = "rslib";
            sfd.SetFilter(Strings.Filter_rslib);
            sfd.AddPlaces(AppConfiguration.GetDocumentFolders(FolderType.Library, true).ToArray());
            sfd.AddPlaces(AppConfiguration.UserProjectDirectory);

            // Get document info
            DocumentInfo di = rsLib != null ? rsLib.DocumentInfo : component.GetDocumentInfo();

            // Create text boxes
            DialogTextBox title = new DialogTextBox(di != null ? di.Title : component.Name);
            // Without document info, the fields start from the component name, the current user
            // name, revision "01" and empty comments.
            DialogTextBox author = new DialogTextBox(di != null ? di.Author : System.Environment.UserName);
            DialogTextBox revision = new DialogTextBox(di != null ? di.Revision : "01");
            DialogTextBox comments = new DialogTextBox(di != null ? di.Comments : "");

            sfd.AddControls(new DialogControl[]
                                {
                                    new DialogLabel(Resources.Title), title,
                                    new DialogLabel(Resources.Author), author,
                                    new DialogLabel(Resources.Revision), revision,
                                    new DialogLabel(Resources.Comments), comments,
                                });

            // Repeats the dialog until the user cancels or picks a file that is new, or that
            // exists, is not read-only and is not used by a library in the station; a rejected
            // choice shows an error and reopens the dialog.
            while (true)
            {
                // Cancel returns before the try block, so no progress bar is started and no undo
                // step is cancelled.
                if (sfd.ShowDialog(UIEnvironment.MainWindow) == DialogResult.Cancel)
                    return;

                // If selected file exists, check that it isn't in use or readonly
                if (File.Exists(sfd.FileName))
                {
                    if (inUseLibs.Any(lib => string.Equals(lib, sfd.FileName, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        ShellTaskDialog.ShowErrorMessage(FileCommandsRes.SAVE_LIBRARY_IN_USE);
                    }
                    else if ((File.GetAttributes(sfd.FileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        ShellTaskDialog.ShowErrorMessage(FileCommandsRes.SAVE_FILE_ERROR_FILE_EXIST_AND_READ_ONLY);
                    }
                    else
                        break;
                }
                else
                    break;
            }

            bool library_ok = false;
            
            try
            {
                // The last used path is stored only when no solution folder sets the initial
                // folder.
                if (string.IsNullOrEmpty(Solution.ActiveSolutionFolder))
                    AppConfiguration.SetLastUsedPath("LibraryFiles", Path.GetDirectoryName(sfd.FileName));
                ThreadedProgressPane.StartProgressBar();

                // If no .rslib, create one
                if (rsLib == null)
                {
                    // Creates the library from the component's definition when it has none; if
                    // this yields null, library_ok stays false and the finally block cancels the
                    // undo step.
                    rsLib = component.MoveDefinitionToLibrary();
                    
                }

                if (rsLib != null)
                {
                    di = rsLib.DocumentInfo;
                    // A failed 150 by 100 screenshot is ignored, so the save goes on with whatever
                    // preview the document info already holds.
                    try
                    {
                        // This might throw an exception
                        di.Preview = GraphicControl.ActiveGraphicControl.ScreenShot(component, 150, 100, ABB.Robotics.RobotStudio.Stations.ScreenshotOptions.All);
                    }
                    catch
                    { }


                    di.Title = title.Text;
                    di.Author = author.Text;
                    di.Revision = revision.Text;
                    di.Comments = comments.Text;
                    rsLib.SaveAs(sfd.FileName);
                    rsLib.ReadOnly = true;
                    library_ok = true;

                    // For example, a file named Gripper.rslib is logged as Gripper.
                    string name = Path.GetFileNameWithoutExtension(sfd.FileName);
                    Logger.AddMessage(new LogMessage(string.Format(FileCommandsRes.SAVE_LIBRARY_SUCCESS, name)));
                }
            }
            catch (UnauthorizedAccessException)
            {
                ShellTaskDialog.ShowErrorMessage(FileCommandsRes.SAVE_LIBRARY_ERROR_READ_ONLY);
            }
            catch (Exception x)
            {
                ShellTaskDialog.ShowErrorMessage(FileCommandsRes.SAVE_LIBRARY_FAILED);
                ApplicationLogger.LogException(FileCommandsRes.SAVE_LIBRARY_FAILED, x);
            }
            finally
            {
                // Any path that does not reach library_ok = true, whether through an exception or
                // a null library, discards the current undo step; the progress bar is stopped in
                // all cases.
                if (!library_ok)
                {
                    Project.UndoContext.CancelUndoStep(CancelUndoStepType.Discard);
                }
                ThreadedProgressPane.StopProgressBar();
            }
        }




    }

   
}
