/*
 * Lists a task's tool data declarations under a tree node, found by type on each request; drops
 * follow the base node's clipboard rules.
 */
using System;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// The tool data of a task.
    /// </summary>
    public class SpecialNodeDataDeclarations : SpecialNodeBase
    {
        public SpecialNodeDataDeclarations(RsTask task)
            : base(task)
        {
        }

        public RsTask Task
        {
            get { return Parent as RsTask; }
        }

        public override object[] GetNodeChildren()
        {
            return ToArray(Task.FindDataDeclarationsByType(typeof(RsToolData)));
        }
    }
}
