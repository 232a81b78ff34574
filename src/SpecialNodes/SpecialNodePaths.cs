/*
 * Lists a task's path procedures under a tree node, read from the task on each request; drops
 * follow the base node's clipboard rules.
 */
using System;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// The path procedures of a task.
    /// </summary>
    public class SpecialNodePaths : SpecialNodeBase
    {
        public SpecialNodePaths(RsTask task)
            : base(task)
        {
        }

        public RsTask Task
        {
            get { return Parent as RsTask; }
        }

        public override object[] GetNodeChildren()
        {
            return ToArray(Task.PathProcedures);
        }
    }
}
