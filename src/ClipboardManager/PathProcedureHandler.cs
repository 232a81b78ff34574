/*
 * Clipboard handling where a path procedure is the paste destination or the object being deleted.
 * A pasted path becomes a new path call appended to the target path, while pasted instructions are
 * collected with their original paths and passed to MoveInstructionsToPathCommandHandler in one
 * call. Deleting first clears references to all the chosen paths through ElementCommandServices
 * and then removes each path from its task.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using System.Collections.Generic;
using System.Linq;
using ValleTia.GUISupport.Clipboard;
using ValleTia.ElementCommands;

namespace ValleTia.ClipboardManager
{
    public class PathProcedureHandler : IEditAction
    {
        public static bool CanDelete(RsPathProcedure path)
        {
            if (path.Parent is RsTask)
            {
                return true;
            }
            return false;
        }

        #region IEditAction Members

        public bool CanPaste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
        {
            foreach (var objectToPaste in objectsToPaste)
            {
                if (!CanPaste(objectToPaste, pasteTarget as RsPathProcedure, pasteInfo))
                    return false;
            }
            return true;
        }

        private bool CanPaste(PasteObjectData objectToPaste, RsPathProcedure pasteTarget, PasteInfo pasteInfo)
        {

            var instrToPaste = objectToPaste.Object as RsInstruction;
            // Instructions are accepted before the target is even looked at, so any instruction
            // may go into any path.
            if (instrToPaste != null)
            {
                return true;
            }

            ProjectObject parentTask = pasteTarget.Parent; // Task of pasteTarget

            // -- can always paste into path's of same type.
            var pathToPaste = objectToPaste.Object as RsPathProcedure;
            if (pathToPaste != null)
            {
                // Another path is accepted only from the same task as the target path, because
                // Paste turns it into a call to that path by name.
                return pathToPaste.Parent == parentTask;
            }

            var activeStation = Station.ActiveStation;

            // -- Always allow target to move, not copy in same Task
            var targetToPaste = objectToPaste.Object as RsTarget;
            // Targets and joint targets pass only on a move, and only into a path of the active
            // task that owns them.
            if (targetToPaste != null && pasteInfo.Copy == false)
            {
                return (parentTask == targetToPaste.Parent && parentTask == activeStation.ActiveTask);
            }

            // -- Always allow JointTarget to move, not copy in same Task
            var jointTarget = objectToPaste.Object as RsJointTarget;
            if (jointTarget != null && pasteInfo.Copy == false)
            {
                return (parentTask == jointTarget.Parent && parentTask == activeStation.ActiveTask);
            }

            return false;
        }

        public void Paste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
        {
            #region InvokePaste
            RsPathProcedure target = pasteTarget as RsPathProcedure;
            List<RsInstruction> instructionsToPaste = new List<RsInstruction>();
            var originalPaths = new Dictionary<RsInstruction, RsPathProcedure>();

            foreach (var objectToPaste in objectsToPaste)
            {

                RsPathProcedure path = objectToPaste.Object as RsPathProcedure;
                // A path is never moved or copied here: a new call instruction carrying its name
                // is added at the end of the target path, even on a cut. A path without a parent
                // gets no call and is treated as an instruction below.
                if (path != null && path.Parent != null)
                {
                    // -- General rule, assume copy
                    RsPathCallInstruction pathCall = new RsPathCallInstruction(path.Name);
                    target.Instructions.Add(pathCall);
                }
                else
                {
                    RsInstruction instToPaste = objectToPaste.Object as RsInstruction;
                    if (instToPaste == null)
                    {
                        // An object that is neither a path nor an instruction is skipped, so the
                        // path calls and the instructions are all pasted.
                        continue;
                    }

                    instructionsToPaste.Add(instToPaste);
                    originalPaths.Add(instToPaste, objectToPaste.OriginalParent as RsPathProcedure);
                }
            }
            // Path calls are added inside the loop, before the gathered instructions are handed
            // over; no anchor instruction is passed, unlike in the instruction handler.
            if (instructionsToPaste.Count > 0)
            {
                MoveInstructionsToPathCommandHandler.Execute(target, null, instructionsToPaste, originalPaths, pasteInfo.Copy, pasteInfo.FromClipboard);
            }
            #endregion
        }

        public bool CanDelete(List<object> objectsToDelete)
        {
            // Every object must be a path that can be deleted.
            return objectsToDelete.All(o => o is RsPathProcedure && CanDelete((RsPathProcedure)o));
        }

        public void Delete(bool isMoving, List<object> objectsToDelete)
        {
            // References to every chosen path are removed before any path is taken out of its
            // task.
            ElementCommandServices.RemoveReferencesToProcedures(objectsToDelete.OfType<RsPathProcedure>().ToArray());
            foreach (RsPathProcedure objectToDelete in objectsToDelete)
            {
                //Deleting path in Task
                (objectToDelete.Parent as RsTask).PathProcedures.Remove(objectToDelete);
            }
        }

        #endregion
    }
}
