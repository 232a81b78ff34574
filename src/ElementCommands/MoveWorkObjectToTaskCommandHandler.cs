/*
 * A copy adds a duplicate to the target task, renamed on a clash, and leaves the original and its
 * targets alone; a move takes the declaration itself out of its old task and then hands on the
 * targets that used it.
 */
using System;
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.ElementCommands
{
    /// <summary>
    /// Moves or copies a work object into a task; a moved work object takes its targets along.
    /// </summary>
    public static class MoveWorkObjectToTaskCommandHandler
    {
        public static void Execute(RsWorkObject workObject, RsTask target, bool copy)
        {
            if (workObject == null || target == null)
                return;
            RsTask oldTask = workObject.Parent as RsTask;
            if (copy)
            {
                RsWorkObject item = (RsWorkObject)workObject.Copy();
                target.DataDeclarations.Add(item);
                RapidDataHelper.MakeNameUnique(item, target, null);
                return;
            }
            // Copying is handled above, so copying into the same task still makes a duplicate that
            // MakeNameUnique renames; a move into the same task does nothing.
            if (oldTask == target)
                return;

            // Targets are looked up in the old task before the work object leaves it; with no
            // parent task there are none to hand on.
            var targets = oldTask != null ? oldTask.FindTargetsByWorkObject(workObject).ToList() : null;
            if (oldTask != null)
                oldTask.DataDeclarations.Remove(workObject);
            target.DataDeclarations.Add(workObject);
            RapidDataHelper.MakeNameUnique(workObject, target, null);
            if (targets != null && targets.Count > 0)
                MoveTargetToWorkobjectCommandHandler.Execute(workObject, targets, false);
        }
    }
}
