/*
 * Handles deleting work objects and pasting targets into a work object, treating a work object's
 * frame node as the work object itself. Each public method first maps its input through
 * SubstituteSpecialNodeWobjFrame. That turns a SpecialNodeWobjObjectFrame into its parent work
 * object and casts anything else to RsWorkObject. Deletion refuses wobj0 in any case, and anything
 * that is not a work object. It asks the user once per work object whether targets are
 * repositioned. Pasted targets go together to MoveTargetToWorkobjectCommandHandler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using ABB.Robotics.RobotStudio.Stations;

using ValleTia.GUISupport.Clipboard;
using ValleTia.ElementCommands;
using ValleTia.SpecialNodes;

namespace ValleTia.ClipboardManager
{
	public class WorkObjectHandler : IEditAction
	{
        #region IEditAction Members

        internal const string WOBJ0 = "wobj0";

        public bool CanDelete(List<object> objectsToDelete)
        {
            // Working on a copy means the substitution leaves the caller's list unchanged.
            List<object> workObjectsToDelete = new List<object>(objectsToDelete);
            this.SubstituteSpecialNodeWobjFrame(ref workObjectsToDelete);
            foreach (RsWorkObject workObject in workObjectsToDelete)
            {
                if (!this.CanDelete(workObject))
                {
                    return false;
                }
            }

            // An empty selection is refused even though no item failed.
            return workObjectsToDelete.Count > 0;
        }

        public void Delete(bool isMoving, List<object> objectsToDelete)
        {
            List<object> workObjectsToDelete = new List<object>(objectsToDelete);
            this.SubstituteSpecialNodeWobjFrame(ref workObjectsToDelete);
            foreach (RsWorkObject workObject in workObjectsToDelete)
            {
                // Each work object is deleted separately, so the user sees one dialog per work
                // object.
                this.Delete(isMoving, workObject);
            }
        }

        public void Paste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
        {
            //No to paste > return
            if (objectsToPaste.Count < 1)
            {
                return;
            }
			// A frame node dropped on is replaced by its parent work object, which becomes the
			// destination.
			RsWorkObject pasteTargetWobj = SubstituteSpecialNodeWobjFrame(pasteTarget);
			List<RsTarget> targetsToBeRepositioned = new List<RsTarget>();
            foreach (PasteObjectData item in objectsToPaste)
            {
				RsTarget target = item.Object as RsTarget;					
				if(target == null)
				{
					// If any item is not an RsTarget, the method returns before moving anything,
					// so the paste is all or nothing.
					return;
				}
				targetsToBeRepositioned.Add(target);
			}
			MoveTargetToWorkobjectCommandHandler.Execute(pasteTargetWobj, targetsToBeRepositioned, pasteInfo.Copy);
        }

        public bool CanPaste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
        {
            // An empty list returns true here, while Paste does nothing for it.
            foreach (PasteObjectData item in objectsToPaste)
            {
                if (!this.CanPaste(item, this.SubstituteSpecialNodeWobjFrame(pasteTarget), pasteInfo))
                {
                    return false;
                }
            }

            return true;
        }

        private bool CanDelete(RsWorkObject workObjectToDelete)
        {
            // Null stands for an item that was neither a work object nor its frame node.
            if (workObjectToDelete == null)
            {
                return false;
            }
    
            return String.Compare(workObjectToDelete.Name, WOBJ0, true) != 0;
        }

        /// <summary>
        /// Only the item type decides, and the work object passed in does not change the result.
        /// </summary>
        private bool CanPaste(PasteObjectData objectToPaste, RsWorkObject pasteTarget, PasteInfo pasteInfo)
        {
            //You can only paste Targets in wobjframe of RsTarget's
            RsTarget rsTarget = objectToPaste.Object as RsTarget;
            if (rsTarget != null)
			{
				return true;
			}
            return false;
        }

        private void Delete(bool isMoving, RsWorkObject workObjectToDelete)
        {
            RsTask task = workObjectToDelete.Parent as RsTask;
			// Both flags are passed to the dialog, which uses them when asking about targets after
			// the delete.
			bool haveReferences =  workObjectToDelete.GetReferencingInstructions().Length != 0;
			bool haveTargets = task.FindTargetsByWorkObject(workObjectToDelete).Length != 0;

			// Answering No keeps the targets' local positions, and any other answer passes false.
			bool keepLocalPositions = 
				DialogResult.No == ProjectObjectClipboardUI.DialogRepositionTargetAfterWobjDelete(
				workObjectToDelete.Name, haveReferences, haveTargets);

            ElementCommandServices.RemoveWorkObject(workObjectToDelete, keepLocalPositions);
        }

		private void SubstituteSpecialNodeWobjFrame(ref List<object> objs) 
		{
            List<object> tempList = new List<object>(objs.Count);
			foreach (object o in objs)
			{
                tempList.Add(this.SubstituteSpecialNodeWobjFrame(o));
			}
            // Assigning through ref replaces the caller's variable with the substituted list.
            objs = tempList;
		}
        private RsWorkObject SubstituteSpecialNodeWobjFrame(object obj)
		{
			SpecialNodeWobjObjectFrame specialNodeWobjFrame = obj as SpecialNodeWobjObjectFrame;
			if(specialNodeWobjFrame != null)
			{
				return specialNodeWobjFrame.Parent as RsWorkObject;
			}
            // Any object that is neither a frame node nor a work object becomes null.
            return obj as RsWorkObject;
		}

        #endregion
    }
}
