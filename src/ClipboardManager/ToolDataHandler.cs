/*
 * Protects the tool data named tool0 and deletes other tool data. The static checks for cut and
 * copy to the clipboard, and the per-item delete check, all compare the name with TOOL0 while
 * ignoring case. So "Tool0" and "TOOL0" are protected as well. Pasting onto tool data is never
 * allowed, and Delete passes each item to ElementCommandServices.RemoveToolData.
 */
using System;
using System.Collections.Generic;

using ABB.Robotics.RobotStudio.Stations;

using ValleTia.GUISupport.Clipboard;
using ValleTia.ElementCommands;

namespace ValleTia.ClipboardManager
{
    public class ToolDataHandler : IEditAction
    {
        #region IEditAction Members

        /// <summary>
        /// Every check in this class compares against this name case-insensitively.
        /// </summary>
        internal const string TOOL0 = "tool0";

		public static bool CanCutAndMoveToClipboard(RsToolData td)
		{
			if (String.Compare(td.Name, TOOL0, true) == 0)
			{
				// do not allow to move "tool0" to clipboard
				return false;
			}
			return true;
		}

		public static bool CanCopyAndMoveToClipboard(RsToolData td)
		{
			if (String.Compare(td.Name, TOOL0, true) == 0) 
			{
				// do not allow to copy "tool0" to clipboard
				return false;				
			}
			return true;
		}

        /// <summary>
        /// Always false, so Paste below is not meant to be reached; it throws.
        /// </summary>
        public bool CanPaste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
        {
            return false;
        }

        public void Paste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool CanDelete(List<object> objectsToDelete)
        {
            // Deletion is refused for the whole selection if any one item is tool0.
            foreach (RsToolData toolData in objectsToDelete)
            {
                if (!this.CanDelete(toolData))
                {
                    return false;
                }
            }
    
            return true;
        }

        private bool CanDelete(RsToolData objectToDelete)
        {
            return (String.Compare(objectToDelete.Name, TOOL0, true) != 0);
        }

        /// <summary>
        /// Removes the speciified tools, assumes no reference count
        /// So should be called by ValleTia.ElementCommands
        /// </summary>
        public void Delete(bool isMoving, List<object> objectsToDelete)
        {
            foreach (object o in objectsToDelete)
            {
                ElementCommandServices.RemoveToolData((RsToolData)o);
            }
        }
        #endregion
    }
}
