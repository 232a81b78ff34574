/*
 * Puts tool data into a task, either as a copy or by taking the original out of its current task,
 * and then makes its name unique in the target task.
 */
using System;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.ElementCommands
{
    /// <summary>
    /// Moves or copies tool data into a task.
    /// </summary>
    public static class MovToolDataToTaskCommandHandler
    {
        private static readonly string[] ToolArguments = { "Tool" };

        public static void Execute(RsToolData toolData, RsTask target, bool copy, RsTask oldTask)
        {
            if (toolData == null || target == null)
                return;
            RsToolData item = toolData;
            if (copy)
            {
                item = (RsToolData)toolData.Copy();
            }
            else
            {
                // When the tool data has no task parent, oldTask names where to remove it from.
                // The Contains check skips the removal if it is not declared there.
                RsTask current = toolData.Parent as RsTask ?? oldTask;
                if (current != null && current.DataDeclarations.Contains(toolData))
                    current.DataDeclarations.Remove(toolData);
            }
            target.DataDeclarations.Add(item);
            RapidDataHelper.MakeNameUnique(item, target, null);
        }
    }
}
