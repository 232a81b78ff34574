/*
 * Clipboard handling for robot path instructions: deletion, paste checks and paste into a path at
 * a chosen instruction. Paste gathers the instructions together with the paths they came from and
 * hands them, along with the target instruction and its path, to
 * MoveInstructionsToPathCommandHandler, which does the actual copy or move.
 */
using ValleTia.GUISupport.Clipboard;
using System.Collections.Generic;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.ElementCommands;

namespace ValleTia.ClipboardManager
{
    public class InstructionHandler : IEditAction
    {
        #region IEditAction Members

        public bool CanDelete(List<object> objectsToDelete)
        {
            // The foreach casts each element to RsInstruction, so the list must hold only
            // instructions; an empty list yields true.
            foreach (RsInstruction instr in objectsToDelete)
            {
                if (!CanDelete(instr))
                    return false;
            }
            return true;
        }

        public bool CanPaste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
        {
            foreach (var objectToPaste in objectsToPaste)
            {
                if (!CanPaste(objectToPaste, pasteTarget as RsInstruction, pasteInfo))
                    return false;
            }
            return true;
        }

        public void Paste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
        {
            RsInstruction instr = pasteTarget as RsInstruction;
            var instructionsToPaste = new List<RsInstruction>();
            var originalPaths = new Dictionary<RsInstruction, RsPathProcedure>();
            foreach (var objectToPaste in objectsToPaste)
            {
                RsInstruction instToPaste = objectToPaste.Object as RsInstruction;
                // If any pasted object is not an instruction, the method returns before anything
                // is moved or copied.
                if (instToPaste == null)
                {
                    return;
                }
                instructionsToPaste.Add(instToPaste);
                // Dictionary.Add throws if the same instruction appears twice in the list.
                originalPaths.Add(instToPaste, objectToPaste.OriginalParent as RsPathProcedure);
            }
            // The target instruction is passed along with its parent path, which is where the
            // instructions go.
            MoveInstructionsToPathCommandHandler.Execute(instr.Parent as RsPathProcedure, instr, instructionsToPaste, originalPaths, pasteInfo.Copy, pasteInfo.FromClipboard);
        }

        public void Delete(bool isMoving, List<object> objectsToDelete)
        {
            foreach (var objectToDelete in objectsToDelete)
            {
                Delete(objectToDelete as RsInstruction);
            }
        }

        #endregion

        #region Implementation
        bool CanDelete(RsInstruction instr)
        {
            // Only instructions that sit directly in a path procedure may be deleted; Delete
            // checks the same condition and does nothing otherwise.
            return instr.Parent is RsPathProcedure;
        }

        void Delete(RsInstruction instr)
        {
            ProjectObject parent = instr.Parent;

            if (parent is RsPathProcedure)
            {
                (parent as RsPathProcedure).Instructions.Remove(instr);
            }
        }

        bool CanPaste(PasteObjectData objectToPaste, RsInstruction pasteTarget, PasteInfo pasteInfo)
        {

            // Goes from the target instruction up to its path and then to that path's task.
            var parentTask = pasteTarget.Parent.Parent; // Task of pasteTarget

            // -- path calls can only be pasted within the same task.
            var pathCallInstr = objectToPaste.Object as RsPathCallInstruction;
            // A path call is compared through its own task, two levels up, so a call taken from
            // one task cannot land in another.
            if (pathCallInstr != null && pathCallInstr.Parent.Parent != parentTask)
            {
                return false;
            }

            // -- can always paste into path's of same type.
            var instrToPaste = objectToPaste.Object as RsInstruction;
            if (instrToPaste != null)
            {
                return true;
            }

            var activeStation = Station.ActiveStation;

            // -- Always allow target to move, not copy in same Task
            var targetToPaste = objectToPaste.Object as RsTarget;
            // Targets and joint targets pass only on a move, when they belong to the target's task
            // and that task is the station's active task; a copy of them, or any other object
            // type, is refused.
            if (targetToPaste != null && pasteInfo.Copy == false)
            {
                return (parentTask == targetToPaste.Parent && parentTask == activeStation.ActiveTask);
            }

            // -- Always allow JointTarget to move, not copy in same Task
            var jointTarget = objectToPaste.Object as RsJointTarget;
            if (jointTarget!= null && pasteInfo.Copy == false)
            {
                return (parentTask == jointTarget.Parent && parentTask == activeStation.ActiveTask);
            }

            return false;
        }
        #endregion
    }
}
