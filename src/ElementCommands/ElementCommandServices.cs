using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.ElementCommands
{
    /// <summary>
    /// Removal of RAPID elements with the clean-up each needs.
    /// </summary>
    public static class ElementCommandServices
    {
        private static readonly string[] RobTargetArguments = { "ToPoint", "CirPoint" };
        private static readonly string[] JointTargetArguments = { "ToJointPos" };
        private const string DefaultTool = "tool0";
        private const string DefaultWorkObject = "wobj0";

        /// <summary>
        /// Removes the targets. With removeRobTargets, a robtarget no target and no instruction
        /// uses any more is removed too.
        /// </summary>
        public static void RemoveTargets(List<RsTarget> targets, bool removeRobTargets)
        {
            foreach (RsTarget target in targets.Where(t => t != null))
            {
                RsTask task = target.Parent as RsTask;
                RsRobTarget rt = target.RobTarget;
                if (task != null)
                    task.Targets.Remove(target);

                RsTask dataTask = rt != null ? rt.Parent as RsTask : null;
                if (removeRobTargets && dataTask != null
                    && !dataTask.FindTargetsByRobTarget(rt).Any()
                    && !RapidDataHelper.InstructionsUsing(dataTask, RobTargetArguments, rt.Name).Any())
                {
                    dataTask.DataDeclarations.Remove(rt);
                }
            }
        }

        /// <summary>
        /// Removes the joint targets; with removeInstructions, the moves to them go too.
        /// </summary>
        public static void RemoveJointTargets(List<RsJointTarget> jointTargets, bool removeInstructions)
        {
            foreach (RsJointTarget jt in jointTargets.Where(j => j != null))
            {
                RsTask task = jt.Parent as RsTask;
                if (task == null)
                    continue;
                if (removeInstructions)
                {
                    foreach (RsInstruction instr in RapidDataHelper.InstructionsUsing(task, JointTargetArguments, jt.Name))
                        (instr.Parent as RsPathProcedure)?.Instructions.Remove(instr);
                }
                task.DataDeclarations.Remove(jt);
            }
        }

        /// <summary>
        /// Removes the tool data; instructions that used it use tool0.
        /// </summary>
        public static void RemoveToolData(RsToolData toolData)
        {
            RsTask task = toolData?.Parent as RsTask;
            if (task == null)
                return;
            RapidDataHelper.RenameArgumentValues(RapidDataHelper.InstructionsUsing(task, new[] { "Tool" }, toolData.Name), toolData.Name, DefaultTool);
            task.DataDeclarations.Remove(toolData);
        }

        /// <summary>
        /// Removes the work object. Its targets and the instructions that used it go to wobj0;
        /// the targets keep their place in space unless keepLocalPositions is set.
        /// </summary>
        public static void RemoveWorkObject(RsWorkObject workObject, bool keepLocalPositions)
        {
            RsTask task = workObject?.Parent as RsTask;
            if (task == null)
                return;
            RsWorkObject wobj0 = RapidDataHelper.FindData(task, DefaultWorkObject) as RsWorkObject;
            foreach (RsTarget target in task.FindTargetsByWorkObject(workObject).ToList())
            {
                if (wobj0 == null)
                {
                    task.Targets.Remove(target);
                    continue;
                }
                var global = target.Transform.GlobalMatrix;
                target.WorkObject = wobj0;
                if (!keepLocalPositions)
                    target.Transform.GlobalMatrix = global;
            }
            RapidDataHelper.RenameArgumentValues(RapidDataHelper.InstructionsUsing(task, new[] { "WObj" }, workObject.Name), workObject.Name, DefaultWorkObject);
            task.DataDeclarations.Remove(workObject);
        }

        /// <summary>
        /// Removes the calls to the procedures from every path of their tasks.
        /// </summary>
        public static void RemoveReferencesToProcedures(RsPathProcedure[] procedures)
        {
            foreach (RsPathProcedure proc in procedures)
            {
                RsTask task = proc.Parent as RsTask;
                if (task == null)
                    continue;
                foreach (RsPathProcedure path in task.PathProcedures.Cast<RsPathProcedure>().ToList())
                {
                    foreach (RsPathCallInstruction call in path.Instructions.OfType<RsPathCallInstruction>().ToList())
                    {
                        if (string.Equals(call.ProcedureName, proc.Name, StringComparison.OrdinalIgnoreCase))
                            path.Instructions.Remove(call);
                    }
                }
            }
        }
    }
}
