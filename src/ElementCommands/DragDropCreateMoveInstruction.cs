/*
 * Turns targets and joint targets dropped on a path, or on an instruction inside one, into move
 * instructions in that path. GetPath resolves the drop target to its path.
 * CanCreateMoveInstruction requires every dragged object to belong to that path's own task.
 * DoCreateMoveInstruction repeats the check, builds one instruction per object in drag order, and
 * inserts them all in one undo step that is rolled back if anything throws.
 */
using System;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.ElementCommands
{
    /// <summary>
    /// Targets dragged onto a path (or an instruction in it) become move instructions to them.
    /// </summary>
    public static class DragDropCreateMoveInstruction
    {
        private static RsPathProcedure GetPath(object target)
        {
            if (target is RsPathProcedure path)
                return path;
            // An instruction whose parent is not a path gives null, which makes the drop refused.
            return (target as RsInstruction)?.Parent as RsPathProcedure;
        }

        public static bool CanCreateMoveInstruction(object[] draggedObjects, object target)
        {
            RsPathProcedure path = GetPath(target);
            RsTask task = path?.Parent as RsTask;
            if (task == null || draggedObjects == null || draggedObjects.Length == 0)
                return false;
            // One object of another kind, or from another task, refuses the whole drop.
            return draggedObjects.All(o => (o is RsTarget || o is RsJointTarget) && ((ProjectObject)o).Parent == task);
        }

        public static void DoCreateMoveInstruction(object[] draggedObjects, object target)
        {
            if (!CanCreateMoveInstruction(draggedObjects, target))
                return;
            RsPathProcedure path = GetPath(target);
            RsTask task = (RsTask)path.Parent;
            // The task's active tool names the Tool argument of every created move; without an
            // active tool, "tool0" is used.
            string tool = task.ActiveTool != null ? task.ActiveTool.Name : "tool0";

            Project.UndoContext.BeginUndoStep("CreateMoveInstruction");
            try
            {
                var created = draggedObjects.Select(o =>
                {
                    RsMoveInstruction instr;
                    // A target becomes a MoveL to its robtarget in the target's own work object. A
                    // joint target becomes a MoveAbsJ that takes the task's active work object, or
                    // "wobj0" when there is none.
                    if (o is RsTarget t)
                    {
                        instr = new RsMoveInstruction("MoveL");
                        instr.InstructionArguments.Add("ToPoint", t.RobTarget.Name);
                        instr.InstructionArguments.Add("Tool", tool);
                        instr.InstructionArguments.Add("WObj", t.WorkObject != null ? t.WorkObject.Name : "wobj0");
                    }
                    else
                    {
                        instr = new RsMoveInstruction("MoveAbsJ");
                        instr.InstructionArguments.Add("ToJointPos", ((RsJointTarget)o).Name);
                        instr.InstructionArguments.Add("Tool", tool);
                        instr.InstructionArguments.Add("WObj", task.ActiveWorkObject != null ? task.ActiveWorkObject.Name : "wobj0");
                    }
                    return (RsInstruction)instr;
                }).ToList();
                // The drop target is passed as the anchor when it is an instruction, and as null
                // when it is the path itself. ToList builds every instruction before the insert
                // runs.
                RapidDataHelper.Insert(path, target as RsInstruction, created);
            }
            catch (Exception)
            {
                Project.UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
                throw;
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
        }
    }
}
