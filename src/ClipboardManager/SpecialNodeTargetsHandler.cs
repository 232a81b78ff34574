/*
 * Handles pasting work objects and joint targets onto a task's targets node. CanPaste requires
 * every item to pass a per-type check, and any other object type is refused. Paste handles the
 * items one by one with the same per-type split. Work objects are reordered within their own task
 * or go through MoveWorkObjectToTaskCommandHandler. Joint targets are added directly to the task's
 * DataDeclarations, as a renamed copy when copying. Deleting is refused.
 */
using System;
using System.Collections.Generic;
using ValleTia.SpecialNodes;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport.Clipboard;
using ValleTia.ElementCommands;
using ValleTia.StationLogic;

namespace ValleTia.ClipboardManager
{
	internal class SpecialNodeTargetsHandler : IEditAction
	{
		#region IEditAction Members

		public bool CanPaste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
		{
			// Every item must be pasteable here.
			return objectsToPaste.TrueForAll(item => this.CanPaste(item, pasteTarget as SpecialNodeTargets, pasteInfo));
		}

		private bool CanPaste(PasteObjectData objectToPaste, SpecialNodeTargets pasteTarget, PasteInfo pasteInfo)
		{
			if (objectToPaste.Object is RsWorkObject)
			{
				//Wobjs must be unique per task, so can only paste into another task
				return (((RsWorkObject)objectToPaste.Object).Parent != pasteTarget.Parent) || pasteInfo.Copy == true;
			}
			else if (objectToPaste.Object is RsJointTarget)
			{
				RsJointTarget jt = (RsJointTarget)objectToPaste.Object;
				//Jointtargets can only be pasted into their own task, or when they have no task
				return (pasteTarget.Parent == jt.Parent) || jt.Parent == null;
			}
			// Any type other than RsWorkObject or RsJointTarget makes the whole paste fail.
			return false; 
		}

		public void Paste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
		{
			foreach (PasteObjectData item in objectsToPaste)
			{
				Paste(item, pasteTarget as SpecialNodeTargets, pasteInfo);
			}
		}

		private void Paste(PasteObjectData objectToPaste, SpecialNodeTargets pasteTarget, PasteInfo pasteInfo)
		{
			if (objectToPaste.Object is RsWorkObject)
			{
				RsWorkObject objectAsWobj = (RsWorkObject)objectToPaste.Object;
				RsTask pasteTaskTarget = pasteTarget.Parent as RsTask;
                RsTask objectToPasteOldTask = (objectAsWobj.Parent as RsTask);
                // For the same task and a move, Remove then Add puts the work object at the end of
                // DataDeclarations, and the return skips the command handler.
                if (pasteTaskTarget == objectToPasteOldTask && pasteInfo.Copy == false)
                {
                    objectToPasteOldTask.DataDeclarations.Remove(objectAsWobj);
                    objectToPasteOldTask.DataDeclarations.Add(objectAsWobj);
                    return;
                }
                // Every other case, including a copy into the same task, goes through the command
                // handler with the copy flag.
                MoveWorkObjectToTaskCommandHandler.Execute(objectAsWobj, pasteTaskTarget, pasteInfo.Copy);
			}
			else if (objectToPaste.Object is RsJointTarget)
			{
				RsJointTarget jt = (RsJointTarget)objectToPaste.Object;
				RsTask task = pasteTarget.Parent as RsTask;
                // If the node's owner is not a task, the joint target is skipped without error.
                if (task == null)
                {
                    return;
                }
                if(pasteInfo.Copy)
                {
                    RsJointTarget newJt = jt.Copy() as RsJointTarget;
                    // The copy gets a name that is unique for RsJointTarget within the destination
                    // task, so it does not clash with the original.
                    newJt.Name = NamingManager.GetUniqueNameForType(typeof(RsJointTarget), task);
                    task.DataDeclarations.Add(newJt);
                }
                else
                {
                    // A move adds the same joint target instance to the task's declarations.
                    task.DataDeclarations.Add(jt);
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
