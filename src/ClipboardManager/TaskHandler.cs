/*
 * Decides which tasks may be deleted and removes them; pasting onto a task is never allowed.
 * CanDelete fails if any task is null, is the active station's default task, or is owned by an
 * RsIrc5Controller. Delete removes only tasks owned directly by the station, through
 * ControllerHelper.RemoveTaskFromStation.
 */
using System;
using System.Collections.Generic;

using RobotStudio.API.Internal;

using ABB.Robotics.RobotStudio.Stations;

using ValleTia.GUISupport.Clipboard;


namespace ValleTia.ClipboardManager
{
	
	public class TaskHandler : IEditAction
	{

        #region IEditAction Members

        public bool CanDelete(List<object> objectsToDelete)
        {
            // One task that fails the check below refuses the whole selection.
            foreach (RsTask task in objectsToDelete)
            {
                if (!this.CanDelete(task))
                {
                    return false;
                }
            }

            return true;
        }

        private bool CanDelete(RsTask taskToDelete)
        { 
            if(taskToDelete == null)
            {
                return false;
            }
             
            //Station always has one task sta , cannot be deleted.		
            if (Station.ActiveStation.DefaultTask == taskToDelete)
            {
                return false;
            }
			//Tasks that belonged to an RAPIDManager
			else if (taskToDelete.Parent is RsIrc5Controller) 
            {
                return false;
            }
            return true;
        }

        public void Delete(bool isMoving, List<object> objectsToDelete)
        {
			foreach (RsTask task in objectsToDelete)
			{
                // Tasks with any other parent are skipped without error.
                if (task.Parent is Station)
                {
                    ControllerHelper.RemoveTaskFromStation(task);
                }
			}
        }

        /// <summary>
        /// Always false, so Paste below is not meant to be reached; it throws
        /// NotSupportedException.
        /// </summary>
        public bool CanPaste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
        {
            return false;
        }

        public void Paste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
        {
            throw new NotSupportedException("Not possible to paste anything on RsTask");
        }

        #endregion
    }
}
