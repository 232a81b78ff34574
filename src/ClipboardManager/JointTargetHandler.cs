/*
 * Clipboard rules for joint targets: they can be deleted, but they are never accepted as a paste
 * destination.
 */
using ABB.Robotics.RobotStudio.Stations;

using System;
using System.Collections.Generic;
using ValleTia.GUISupport.Clipboard;
using ValleTia.ElementCommands;

namespace ValleTia.ClipboardManager
{
    public class JointTargetHandler : IEditAction
    {
        #region IEditAction Members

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
            foreach (object target in objectsToDelete)
            {
                // Every object must be a joint target whose parent is a task; one failure refuses
                // the whole deletion, while an empty list is allowed.
                if (!CanDelete(target as RsJointTarget))
                    return false;
            }
            return true;
        }

        bool CanDelete(RsJointTarget objectToDelete)
        {
            return objectToDelete.Parent is RsTask;
        }

        public void Delete(bool isMoving, List<object> objectsToDelete)
        {
            List<RsJointTarget> targetsToDelete = new List<RsJointTarget>(objectsToDelete.Count);
            // The foreach casts each element to RsJointTarget, so the list must hold only joint
            // targets.
            foreach (RsJointTarget target in objectsToDelete)
            {
                targetsToDelete.Add(target);
            }

            // All selected targets are removed in one call; the moves to them go only on a real
            // delete, not as part of a move.
            ElementCommandServices.RemoveJointTargets(targetsToDelete, !isMoving);
        }

        #endregion
    }
}
