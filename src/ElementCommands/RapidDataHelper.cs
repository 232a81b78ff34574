using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.StationLogic;

namespace ValleTia.ElementCommands
{
    /// <summary>
    /// Shared steps of the move and copy commands.
    /// </summary>
    internal static class RapidDataHelper
    {
        /// <summary>
        /// Gives the data a name unique in the task when its own name is taken there by another
        /// declaration, and updates the given instructions to the new name.
        /// </summary>
        internal static void MakeNameUnique(RsDataDeclaration data, RsTask task, IEnumerable<RsInstruction> users)
        {
            bool taken = task.DataDeclarations.Cast<RsDataDeclaration>().Any(d => d != data && string.Equals(d.Name, data.Name, StringComparison.OrdinalIgnoreCase))
                || task.PathProcedures.Cast<RsPathProcedure>().Any(p => string.Equals(p.Name, data.Name, StringComparison.OrdinalIgnoreCase));
            if (!taken)
                return;
            string oldName = data.Name;
            string newName = NamingManager.GetUniqueNameFromBaseName(oldName, data.GetType(), task);
            if (users != null)
                RenameArgumentValues(users, oldName, newName);
            data.Name = newName;
        }

        internal static void RenameArgumentValues(IEnumerable<RsInstruction> instructions, string oldName, string newName)
        {
            foreach (RsInstruction instr in instructions)
            {
                foreach (RsInstructionArgument arg in instr.InstructionArguments)
                {
                    if (string.Equals(arg.Value, oldName, StringComparison.OrdinalIgnoreCase))
                        arg.Value = newName;
                }
            }
        }

        /// <summary>
        /// The data the instructions name that the target task lacks are copied there from the
        /// source task, so the instructions stay valid in their new task.
        /// </summary>
        internal static void CopyReferencedData(IEnumerable<RsInstruction> instructions, RsTask source, RsTask target)
        {
            if (source == null || target == null || source == target)
                return;
            foreach (RsInstruction instr in instructions)
            {
                foreach (RsInstructionArgument arg in instr.InstructionArguments)
                {
                    if (string.IsNullOrEmpty(arg.Value) || FindData(target, arg.Value) != null)
                        continue;
                    RsDataDeclaration data = FindData(source, arg.Value);
                    if (data != null)
                        target.DataDeclarations.Add((RsDataDeclaration)data.Copy());
                }
            }
        }

        internal static RsDataDeclaration FindData(RsTask task, string name)
        {
            return task.DataDeclarations.Cast<RsDataDeclaration>().FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal static IEnumerable<RsInstruction> AllInstructions(RsTask task)
        {
            return task.PathProcedures.Cast<RsPathProcedure>().SelectMany(p => p.Instructions.Cast<RsInstruction>()).ToList();
        }

        internal static IEnumerable<RsInstruction> InstructionsUsing(RsTask task, string[] argNames, string value)
        {
            return AllInstructions(task).Where(i => argNames.Any(n =>
            {
                RsInstructionArgument a = i.InstructionArguments[n];
                return a != null && string.Equals(a.Value, value, StringComparison.OrdinalIgnoreCase);
            })).ToList();
        }

        /// <summary>
        /// Inserts the instructions into the path after the anchor (at the end without one), in order.
        /// </summary>
        internal static void Insert(RsPathProcedure path, RsInstruction anchor, IEnumerable<RsInstruction> instructions)
        {
            int index = anchor != null ? path.Instructions.IndexOf(anchor) + 1 : -1;
            foreach (RsInstruction instr in instructions)
            {
                if (index < 0 || index >= path.Instructions.Count)
                {
                    path.Instructions.Add(instr);
                    index = -1;
                }
                else
                {
                    path.Instructions.Insert(index++, instr);
                }
            }
        }
    }
}
