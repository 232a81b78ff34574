/*
 * Moves or copies instructions into a target path and brings the data they use from their source
 * task into the target task. Each instruction is either copied or taken out of its current path.
 * Its referenced data is then copied from its origin task, and all the instructions are inserted
 * together at the anchor after the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.ElementCommands
{
    /// <summary>
    /// Moves or copies instructions into a path procedure.
    /// </summary>
    public static class MoveInstructionsToPathCommandHandler
    {
        /// <param name="target">The path that receives the instructions.</param>
        /// <param name="anchor">The instruction to insert after; null appends.</param>
        /// <param name="originalPaths">The path each instruction came from.</param>
        public static void Execute(RsPathProcedure target, RsInstruction anchor, List<RsInstruction> instructions,
            Dictionary<RsInstruction, RsPathProcedure> originalPaths, bool copy, bool fromClipboard)
        {
            if (target == null || instructions == null || instructions.Count == 0)
                return;
            RsTask targetTask = target.Parent as RsTask;
            // An anchor that is itself being moved is taken out of its path in the loop below, so
            // the instructions are appended instead.
            if (anchor != null && instructions.Contains(anchor))
                anchor = null;

            var toInsert = new List<RsInstruction>();
            foreach (RsInstruction instr in instructions)
            {
                RsPathProcedure origin = null;
                // A non-null entry in originalPaths wins. Otherwise the instruction's current
                // parent is used, and that must be read here, before the removal below.
                if (originalPaths == null || !originalPaths.TryGetValue(instr, out origin) || origin == null)
                    origin = instr.Parent as RsPathProcedure;
                RsTask originTask = origin != null ? origin.Parent as RsTask : null;

                RsInstruction item = instr;
                if (copy)
                {
                    item = (RsInstruction)instr.Copy();
                }
                else if (instr.Parent is RsPathProcedure current)
                {
                    // Every original leaves its path before any instruction is inserted.
                    current.Instructions.Remove(instr);
                }
                // Data is copied per instruction. originTask is null when no origin path is known.
                RapidDataHelper.CopyReferencedData(new[] { item }, originTask, targetTask);
                toInsert.Add(item);
            }
            RapidDataHelper.Insert(target, anchor, toInsert);
        }
    }
}
