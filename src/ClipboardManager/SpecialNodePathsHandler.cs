/*
 * Handles pasting path procedures onto a task's paths node. CanPaste accepts exactly one item, and
 * that item must be an RsPathProcedure. Paste splits the items: a plain move within the same task
 * that did not come from the clipboard is done in place, and the rest are grouped by origin task.
 * Each group goes to MovePathToTaskCommandHandler in a single call. Deleting through this node is
 * refused.
 */
using System;
using System.Collections.Generic;
using ValleTia.GUISupport.Clipboard;
using ValleTia.SpecialNodes;
using ValleTia.ElementCommands;
using ABB.Robotics.RobotStudio.Stations;


namespace ValleTia.ClipboardManager
{
	internal class SpecialNodePathsHandler : IEditAction
	{
		#region IEditAction Members

		public bool CanPaste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
		{			
			return (objectsToPaste.Count == 1 && objectsToPaste[0].Object is RsPathProcedure);
		}

		public void Paste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
		{
            RsTask pasteTaskTarget = (((SpecialNodePaths)pasteTarget).Parent as RsTask);
            // Grouping example: two procedures from task A and one from task B pasted into task C
            // give two Execute calls, one with both paths from A and one with the single path from
            // B.
            Dictionary<RsTask, List<RsPathProcedure>> tasksAndTheirPathProcs = new Dictionary<RsTask, List<RsPathProcedure>>();
            foreach (PasteObjectData item in objectsToPaste)
            {
                RsPathProcedure pathToPaste = item.Object as RsPathProcedure;
                RsTask pasteTaskOrigin = (item.OriginalParent as RsTask);
                // The in-place case needs all three conditions: same task, not a copy, and not
                // from the clipboard.
                if (pasteTaskTarget == pasteTaskOrigin && pasteInfo.Copy == false &&
                        pasteInfo.FromClipboard == false)
                {
                    //Remove > Add fixes sort order issue
                    pasteTaskOrigin.PathProcedures.Remove(pathToPaste);
                    pasteTaskOrigin.PathProcedures.Add(pathToPaste);
                }
                else
                {
                    // A list is created for an origin task the first time one of its procedures is
                    // seen.
                    if (tasksAndTheirPathProcs.ContainsKey(pasteTaskOrigin) == false)
                    {
                        tasksAndTheirPathProcs.Add(pasteTaskOrigin, new List<RsPathProcedure>());
                    }
                    tasksAndTheirPathProcs[pasteTaskOrigin].Add(pathToPaste);
                }
            }
            foreach (KeyValuePair<RsTask, List<RsPathProcedure>> item in tasksAndTheirPathProcs)
            {
                RsTask pasteTaskOrigin = item.Key;
                RsPathProcedure[] pathsToPaste = item.Value.ToArray();
                // The copy and FromClipboard flags are passed unchanged for every group.
                MovePathToTaskCommandHandler.Execute(pasteTaskTarget, pathsToPaste, pasteTaskOrigin, pasteInfo.Copy, pasteInfo.FromClipboard);
            }
		}

		/// <summary>
		/// Always false, so Delete below is not meant to be reached; it throws.
		/// </summary>
		public bool CanDelete(List<object> objectsToDelete)
		{
			return false;
		}

		public void Delete(bool isMoving, List<object> objectsToDelete)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion
	}
}
