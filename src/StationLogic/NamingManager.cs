/*
 * Makes names for new objects and keeps RAPID instructions consistent when data or procedures are
 * renamed. A new name is a per-type base name plus the lowest free number, checked without case
 * against the names already used in the task or among the siblings under a parent. The rename
 * helpers scan every move instruction or path call in the owning task and rewrite arguments that
 * equal the old name, ignoring case. They read the old name from the object itself, so they must
 * run before the object is renamed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.StationLogic
{
    /// <summary>
    /// Unique names for new objects, and the RAPID references that follow a rename.
    /// </summary>
    public static class NamingManager
    {
        /// <summary>
        /// Which instruction arguments hold which kind of data; the rename helpers check only these
        /// argument names.
        /// </summary>
        private static readonly string[] RobTargetArguments = { "ToPoint", "CirPoint" };
        private static readonly string[] JointTargetArguments = { "ToJointPos" };
        private static readonly string[] WorkObjectArguments = { "WObj" };
        private static readonly string[] ToolArguments = { "Tool" };

        /// <summary>
        /// The base name new objects of a type get, before the number.
        /// </summary>
        public static string GetBaseName(Type type)
        {
            // Robtargets and targets share the "Target_" prefix, so within a task they draw
            // numbers from the same series.
            if (typeof(RsRobTarget).IsAssignableFrom(type) || typeof(RsTarget).IsAssignableFrom(type))
                return "Target_";
            if (typeof(RsJointTarget).IsAssignableFrom(type))
                return "JointTarget_";
            if (typeof(RsWorkObject).IsAssignableFrom(type))
                return "Workobject_";
            if (typeof(RsToolData).IsAssignableFrom(type))
                return "Tooldata_";
            if (typeof(RsPathProcedure).IsAssignableFrom(type))
                return "Path_";
            if (typeof(ProjectObjectTag).IsAssignableFrom(type))
                return "Tag_";
            // Any other type uses its own class name, so a Frame gets "Frame_".
            return type.Name + "_";
        }

        /// <summary>
        /// A new RAPID name for the type, unique in the task (RAPID names ignore case).
        /// </summary>
        public static string GetUniqueNameForType(Type type, RsTask task)
        {
            // Example: a task holding "Target_1" and "target_2" gives "Target_3", because names
            // are compared ignoring case.
            return GetNumberedName(GetBaseName(type), GetTaskNames(task));
        }

        /// <summary>
        /// A new name for the type, unique among the station objects of its kind.
        /// </summary>
        public static string GetUniqueNameForType(Type type, Station station)
        {
            // Uses the same sibling names that GetUniqueNameFromBaseName collects when the station
            // is the parent.
            return GetNumberedName(GetBaseName(type), GetSiblingNames(type, station));
        }

        /// <summary>
        /// The base name when it is free under the parent; else the next free number after the
        /// one the base name ends in ("Part_1" gives "Part_2"), or "_1", "_2"... after it.
        /// </summary>
        public static string GetUniqueNameFromBaseName(string baseName, Type type, object parent)
        {
            // A task parent means all RAPID names in the task; any other parent means the names of
            // its children.
            HashSet<string> used = parent is RsTask task ? GetTaskNames(task) : GetSiblingNames(type, parent);
            if (string.IsNullOrEmpty(baseName))
                return GetNumberedName(GetBaseName(type), used);
            if (!used.Contains(baseName))
                return baseName;
            // The greedy group splits at the last underscore that is followed only by digits:
            // "Part_1_7" gives the prefix "Part_1_" and the number 7.
            Match m = Regex.Match(baseName, @"^(.*)_(\d+)$");
            // The next try starts one past the found number, so "Part_1" gives "Part_2" if free. A
            // digit run too large for int fails TryParse and falls through to "_1" appended to the
            // whole name.
            if (m.Success && int.TryParse(m.Groups[2].Value, out int n))
                return GetNumberedName(m.Groups[1].Value + "_", used, n + 1);
            return GetNumberedName(baseName + "_", used);
        }

        private static string GetNumberedName(string prefix, HashSet<string> used, int first = 1)
        {
            // The loop has no upper bound; it ends because the used set is finite.
            for (int i = first; ; i++)
            {
                string name = prefix + i;
                if (!used.Contains(name))
                    return name;
            }
        }

        private static HashSet<string> GetTaskNames(RsTask task)
        {
            // Case-insensitive, since RAPID names ignore case.
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (task == null)
                return names;
            // Data, procedure and target names all go into one set, so a new name clashes with
            // none of them.
            foreach (RsDataDeclaration data in task.DataDeclarations)
                names.Add(data.Name);
            foreach (RsPathProcedure proc in task.PathProcedures)
                names.Add(proc.Name);
            foreach (RsTarget target in task.Targets)
                names.Add(target.Name);
            return names;
        }

        private static HashSet<string> GetSiblingNames(Type type, object parent)
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Station station = parent as Station;
            // For a station, a tag type is checked only against the station's tags, not against
            // components or frames.
            if (station != null && typeof(ProjectObjectTag).IsAssignableFrom(type))
            {
                foreach (ProjectObjectTag tag in station.Tags)
                    names.Add(tag.Name);
                return names;
            }
            // A parent can be more than one of these kinds, so its graphic components, frames and
            // bodies all count toward the used names.
            if (parent is IHasGraphicComponents hgc)
            {
                foreach (GraphicComponent gc in hgc.GraphicComponents)
                    names.Add(gc.Name);
            }
            if (parent is IHasFrames hf)
            {
                foreach (Frame fr in hf.Frames)
                    names.Add(fr.Name);
            }
            if (parent is Part part)
            {
                foreach (Body body in part.Bodies)
                    names.Add(body.Name);
            }
            return names;
        }

        /// <summary>
        /// Renames the robtarget in the move instructions that use it.
        /// </summary>
        public static void UpdateAllMoveInstructions(RsRobTarget robTarget, string newName)
        {
            // Reads the old name from the robtarget, so this must run before the rename; a
            // robtarget not owned by a task changes nothing.
            RenameArguments(robTarget?.Parent as RsTask, robTarget?.Name, newName, RobTargetArguments);
        }

        public static void UpdateAllMoveInstructions(RsWorkObject workObject, string newName)
        {
            RenameArguments(workObject?.Parent as RsTask, workObject?.Name, newName, WorkObjectArguments);
        }

        public static void UpdateAllMoveInstructions(RsToolData toolData, string newName)
        {
            RenameArguments(toolData?.Parent as RsTask, toolData?.Name, newName, ToolArguments);
        }

        public static void UpdateAllMoveInstructions(RsJointTarget jointTarget, string newName)
        {
            RenameArguments(jointTarget?.Parent as RsTask, jointTarget?.Name, newName, JointTargetArguments);
        }

        /// <summary>
        /// A target moved to another work object: the move instructions to its robtarget that
        /// used the old work object now use the new one.
        /// </summary>
        public static void UpdateAllMoveInstructionsWobjChanged(RsTask task, RsRobTarget robTarget, string oldWobjName, string newWobjName)
        {
            if (task == null || robTarget == null)
                return;
            foreach (RsMoveInstruction instr in GetMoveInstructions(task))
            {
                // Only instructions whose ToPoint or CirPoint names this robtarget are touched.
                if (!UsesValue(instr, RobTargetArguments, robTarget.Name))
                    continue;
                RsInstructionArgument wobj = instr.InstructionArguments["WObj"];
                // WObj changes only if it still names the old work object; an instruction set to a
                // different work object keeps its own.
                if (wobj != null && string.Equals(wobj.Value, oldWobjName, StringComparison.OrdinalIgnoreCase))
                    wobj.Value = newWobjName;
            }
        }

        /// <summary>
        /// Renames the path procedure in the calls to it.
        /// </summary>
        public static void UpdateAllPathCalls(RsPathProcedure proc, string newName)
        {
            RsTask task = proc?.Parent as RsTask;
            if (task == null)
                return;
            foreach (RsPathProcedure caller in task.PathProcedures)
            {
                foreach (RsPathCallInstruction call in caller.Instructions.OfType<RsPathCallInstruction>())
                {
                    // Calls are renamed in every procedure of the task, including calls the
                    // renamed procedure makes to itself.
                    if (string.Equals(call.ProcedureName, proc.Name, StringComparison.OrdinalIgnoreCase))
                        call.ProcedureName = newName;
                }
            }
        }

        internal static IEnumerable<RsMoveInstruction> GetMoveInstructions(RsTask task)
        {
            // Gathers the move instructions of all the task's path procedures in procedure order,
            // built into a list once per call.
            return task.PathProcedures.Cast<RsPathProcedure>().SelectMany(p => p.Instructions.OfType<RsMoveInstruction>()).ToList();
        }

        private static bool UsesValue(RsInstruction instr, string[] argNames, string value)
        {
            return argNames.Any(n =>
            {
                RsInstructionArgument arg = instr.InstructionArguments[n];
                // An absent argument counts as no match.
                return arg != null && string.Equals(arg.Value, value, StringComparison.OrdinalIgnoreCase);
            });
        }

        private static void RenameArguments(RsTask task, string oldName, string newName, string[] argNames)
        {
            if (task == null || string.IsNullOrEmpty(oldName))
                return;
            // Every listed argument of every move instruction is checked, so an instruction that
            // names the object in two arguments has both rewritten.
            foreach (RsMoveInstruction instr in GetMoveInstructions(task))
            {
                foreach (string n in argNames)
                {
                    RsInstructionArgument arg = instr.InstructionArguments[n];
                    if (arg != null && string.Equals(arg.Value, oldName, StringComparison.OrdinalIgnoreCase))
                        arg.Value = newName;
                }
            }
        }
    }
}
