/*
 * Handles pasting targets onto another target, and deleting targets. Pasting is allowed only onto
 * an RsTarget and only when every item is a target. The pasted targets are moved or copied into
 * the work object of the target they were dropped on. Deletion is allowed when every target
 * belongs to a task, and the targets then go to ElementCommandServices.RemoveTargets.
 */
using System.Collections.Generic;
using System.Linq;

using ABB.Robotics.RobotStudio.Stations;

using ValleTia.ElementCommands;
using ValleTia.GUISupport.Clipboard;

namespace ValleTia.ClipboardManager
{
    public class TargetHandler : IEditAction
    {
        #region IEditAction Members

        public bool CanPaste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
        {
            //Must be pasted in Rstarget
            if(!(pasteTarget is RsTarget))
            {
                return false;
            }
            //to paste only target
            return objectsToPaste.All(pod => pod.Object is RsTarget);
        }

        public void Paste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
        {
            // The destination is the work object of the dropped-on target, not the target itself.
            RsWorkObject newWorkObject = (pasteTarget as RsTarget).WorkObject;
            var targetsToPaste = objectsToPaste.Select(pod => pod.Object).OfType<RsTarget>();
            MoveTargetToWorkobjectCommandHandler.Execute(newWorkObject, targetsToPaste.ToList(), pasteInfo.Copy);
        }

        public bool CanDelete(List<object> objectsToDelete)
        {
            foreach (RsTarget t in objectsToDelete)
			{
                // One target whose Parent is not a task blocks the whole deletion.
                if (!(t.Parent is RsTask))
                {
                    return false;
                }
			}
            return true;
		}

        public void Delete(bool isMoving, List<object> objectsToDelete)
        {
            List<RsTarget> list = new List<RsTarget>();
			foreach (object t in objectsToDelete)
			{
                list.Add(t as RsTarget);
			}

            // The second argument is the negation of isMoving, so a plain delete and a delete that
            // is part of a move reach RemoveTargets with opposite flags.
            ElementCommandServices.RemoveTargets(list, !isMoving);

        }

        #endregion
    }
}
