/*
 * Finds the targets and joint targets a move instruction points to by resolving its point
 * arguments to data declarations, looked up from the module of the procedure that holds the
 * instruction. A robtarget expands to every target built on it, and a joint target is returned as
 * itself. The result holds each object once, in the order found.
 */
using System;
using System.Collections.Generic;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.StationLogic
{
    /// <summary>
    /// Lookups between RAPID instructions and the data they use.
    /// </summary>
    public static class ElementServices
    {
        /// <summary>
        /// The arguments checked, in order; an absent or empty argument is skipped.
        /// </summary>
        private static readonly string[] PointArguments = { "ToPoint", "CirPoint", "ToJointPos" };

        /// <summary>
        /// The targets (and joint targets) a move instruction moves to.
        /// </summary>
        public static IEnumerable<ProjectObject> FindMoveInstructionTargets(RsMoveInstruction instruction)
        {
            List<ProjectObject> result = new List<ProjectObject>();
            // The lookup needs both the procedure and its task; an instruction outside a path
            // procedure in a task gives an empty list.
            RsPathProcedure proc = instruction?.Parent as RsPathProcedure;
            RsTask task = proc?.Parent as RsTask;
            if (task == null)
                return result;

            foreach (string argName in PointArguments)
            {
                RsInstructionArgument arg = instruction.InstructionArguments[argName];
                if (arg == null || string.IsNullOrEmpty(arg.Value))
                    continue;
                // The argument text is resolved as a RAPID name from the module scope of the
                // procedure's module.
                RsDataDeclaration data = task.FindDataDeclarationFromModuleScope(arg.Value, proc.ModuleName);
                if (data is RsRobTarget rt)
                {
                    foreach (RsTarget target in task.FindTargetsByRobTarget(rt))
                    {
                        // Several targets can share one robtarget, and ToPoint and CirPoint may
                        // name the same one; Contains keeps each target once.
                        if (!result.Contains(target))
                            result.Add(target);
                    }
                }
                else if (data is RsJointTarget jt && !result.Contains(jt))
                {
                    result.Add(jt);
                }
            }
            return result;
        }
    }
}
