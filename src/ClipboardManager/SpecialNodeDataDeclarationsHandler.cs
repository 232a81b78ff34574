/*
 * Decides whether tool data may be pasted onto a task's data-declarations node, and performs that
 * paste one item at a time. The public CanPaste and Paste cast the target node and hand each
 * PasteObjectData to a private per-item overload, and CanPaste fails as soon as one item is
 * refused. A move within the same task only reorders, and other pastes go through
 * MovToolDataToTaskCommandHandler. Deleting through this node is refused.
 */
using System;
using System.Collections.Generic;
using ValleTia.GUISupport.Clipboard;
using ValleTia.SpecialNodes;
using ValleTia.ElementCommands;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.ClipboardManager
{
	internal class SpecialNodeDataDeclarationsHandler : IEditAction
	{
		#region IEditAction Members

		public bool CanPaste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
		{
			foreach (PasteObjectData item in objectsToPaste)
			{
				if (!CanPaste(item, pasteTarget as SpecialNodeDataDeclarations, pasteInfo))
				{
					return false;
				}
			}
			return true; 
		}

		/// <summary>
		/// An item is accepted only when it is RsToolData and either comes from a different parent
		/// than the node's owner or is being copied, so a plain move onto its own task is refused.
		/// </summary>
		private bool CanPaste(PasteObjectData objectToPaste, SpecialNodeDataDeclarations pasteTarget, PasteInfo pasteInfo)
		{
			return (objectToPaste.Object is RsToolData) &&
						((((RsToolData)objectToPaste.Object).Parent != pasteTarget.Parent) || pasteInfo.Copy == true);
		}

        public void Paste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
		{
			foreach (PasteObjectData item in objectsToPaste)
			{
				Paste(item, pasteTarget as SpecialNodeDataDeclarations, pasteInfo);
			}
		}

        private void Paste(PasteObjectData objectToPaste, SpecialNodeDataDeclarations pasteTarget, PasteInfo pasteInfo)
        {
			//Only RsToolData, must move to this task
			RsToolData objectToPasteAsToolData = objectToPaste.Object as RsToolData; 

			if(objectToPasteAsToolData != null)
			{
                RsTask pasteTargetTask = pasteTarget.Parent as RsTask;
                // If the tool data's current Parent is not a task, the old task falls back to the
                // OriginalParent recorded with the paste data.
                RsTask objectToPasteOldTask = objectToPasteAsToolData.Parent as RsTask ?? objectToPaste.OriginalParent as RsTask;

                if (objectToPasteOldTask == pasteTargetTask && pasteInfo.Copy == false)
                {
                    // Remove followed by Add moves the tool data to the end of DataDeclarations
                    // without creating a second entry.
                    objectToPasteOldTask.DataDeclarations.Remove(objectToPasteAsToolData);
                    objectToPasteOldTask.DataDeclarations.Add(objectToPasteAsToolData);
                }
                else
                {
                    // The copy flag and the resolved old task are passed on, so the command
                    // handler knows both the mode and the source.
                    MovToolDataToTaskCommandHandler.Execute(objectToPasteAsToolData, pasteTargetTask, pasteInfo.Copy, objectToPasteOldTask);  
                }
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
