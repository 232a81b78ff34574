/*
 * Moves or copies whole path procedures into a task. Each one is renamed to a name unique in that
 * task and brings with it the data its instructions refer to.
 */
using System;
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.StationLogic;

namespace ValleTia.ElementCommands
{
    /// <summary>
    /// Moves or copies path procedures into a task, with the data their instructions use.
    /// </summary>
    public static class MovePathToTaskCommandHandler
    {
        public static void Execute(RsTask target, RsPathProcedure[] paths, RsTask origin, bool copy, bool fromClipboard)
        {
            // A null target or array does nothing; an empty array adds nothing.
            if (target == null || paths == null)
                return;
            foreach (RsPathProcedure path in paths)
            {
                RsPathProcedure item = path;
                if (copy)
                {
                    item = (RsPathProcedure)path.Copy();
                }
                else
                {
                    RsTask current = path.Parent as RsTask;
                    if (current != null)
                        current.PathProcedures.Remove(path);
                }
                item.Name = NamingManager.GetUniqueNameFromBaseName(item.Name, typeof(RsPathProcedure), target);
                // The data is taken from the origin task when one is given, else from the path's
                // current parent. The lookup runs before the path joins the target task.
                RapidDataHelper.CopyReferencedData(item.Instructions.Cast<RsInstruction>().ToList(), origin ?? path.Parent as RsTask, target);
                target.PathProcedures.Add(item);
            }
        }
    }
}
