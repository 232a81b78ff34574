using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.ElementCommands
{
    /// <summary>
    /// Finds the instructions of a task that have an argument with a given value (a data name).
    /// </summary>
    public class FindInstructionsByArgumentValueHelper
    {
        public IEnumerable<RsInstruction> GetInstructions(RsTask task, string value)
        {
            if (task == null || string.IsNullOrEmpty(value))
                return Enumerable.Empty<RsInstruction>();
            return task.PathProcedures.Cast<RsPathProcedure>()
                .SelectMany(p => p.Instructions.Cast<RsInstruction>())
                .Where(i => i.InstructionArguments.Cast<RsInstructionArgument>()
                    .Any(a => string.Equals(a.Value, value, StringComparison.OrdinalIgnoreCase)))
                .ToList();
        }
    }
}
