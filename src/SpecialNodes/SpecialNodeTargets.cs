/*
 * Lists a task's work objects under a tree node, found by type on each request from the task.
 */
using System;
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// The work objects and targets of a task.
    /// </summary>
    public class SpecialNodeTargets : SpecialNodeBase
    {
        public SpecialNodeTargets(RsTask task)
            : base(task)
        {
        }

        public RsTask Task
        {
            get { return Parent as RsTask; }
        }

        public override object[] GetNodeChildren()
        {
            return ToArray(Task.FindDataDeclarationsByType(typeof(RsWorkObject)));
        }

        public override bool HasNodeChildren()
        {
            // Reports children when the task has work objects or joint targets, although
            // GetNodeChildren returns only work objects. A task with joint targets alone still
            // gets an expandable node.
            return Task.FindDataDeclarationsByType(typeof(RsWorkObject)).Any()
                || Task.FindDataDeclarationsByType(typeof(RsJointTarget)).Any();
        }
    }
}
