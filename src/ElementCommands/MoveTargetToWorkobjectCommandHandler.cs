/*
 * Moves or copies targets into a work object and keeps each target's robtarget declared in the
 * work object's task. Execute takes that task from the work object and hands each target to
 * CopyTarget or MoveTarget. A copy gets a new robtarget with a fresh name in the new task, and
 * takes the source's Transform.Matrix rather than its GlobalMatrix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.StationLogic;

namespace ValleTia.ElementCommands
{
    /// <summary>
    /// Moves or copies targets into a work object, across tasks too.
    /// </summary>
    public static class MoveTargetToWorkobjectCommandHandler
    {
        public static void Execute(RsWorkObject workObject, List<RsTarget> targets, bool copy)
        {
            RsTask newTask = workObject?.Parent as RsTask;
            if (newTask == null || targets == null)
                return;
            foreach (RsTarget target in targets)
            {
                if (copy)
                    CopyTarget(target, workObject, newTask);
                else
                    MoveTarget(target, workObject, newTask);
            }
        }

        private static void CopyTarget(RsTarget target, RsWorkObject workObject, RsTask newTask)
        {
            RsRobTarget rt = (RsRobTarget)target.RobTarget.Copy();
            rt.Name = NamingManager.GetUniqueNameForType(typeof(RsRobTarget), newTask);
            newTask.DataDeclarations.Add(rt);
            RsTarget copy = new RsTarget(workObject, rt);
            copy.Name = rt.Name;
            copy.Transform.Matrix = target.Transform.Matrix;
            newTask.Targets.Add(copy);
        }

        private static void MoveTarget(RsTarget target, RsWorkObject workObject, RsTask newTask)
        {
            RsRobTarget rt = target.RobTarget;
            RsTask oldTask = rt.Parent as RsTask;
            // The robtarget changes task only when the target crosses tasks. If other targets in
            // the old task still use it, a copy goes to the new task so they keep theirs;
            // otherwise it is moved. Example: targets T1 and T2 share p10 in task A. Moving T1 to
            // task B declares a copy of p10 in B under a name made unique there, and A keeps p10
            // for T2.
            if (oldTask != null && oldTask != newTask)
            {
                bool shared = oldTask.FindTargetsByRobTarget(rt).Any(t => t != target);
                if (shared)
                {
                    rt = (RsRobTarget)rt.Copy();
                }
                else
                {
                    oldTask.DataDeclarations.Remove(rt);
                }
                newTask.DataDeclarations.Add(rt);
                RapidDataHelper.MakeNameUnique(rt, newTask, null);
                target.RobTarget = rt;
                target.Name = rt.Name;
            }
            else if (oldTask == null)
            {
                // A robtarget with no task is declared in the new task, so the target's data lives
                // where the target goes.
                newTask.DataDeclarations.Add(rt);
                RapidDataHelper.MakeNameUnique(rt, newTask, null);
            }

            // The target moves between target lists only when its task differs. In both branches
            // it ends up in the new work object.
            RsTask targetTask = target.Parent as RsTask;
            if (targetTask != newTask)
            {
                if (targetTask != null)
                    targetTask.Targets.Remove(target);
                newTask.Targets.Add(target);
                target.WorkObject = workObject;
            }
            else
            {
                target.WorkObject = workObject;
            }
        }
    }
}
