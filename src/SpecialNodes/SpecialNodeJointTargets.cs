using System;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// The joint targets of a task, shown under its targets node.
    /// </summary>
    public class SpecialNodeJointTargets : SpecialNodeBase
    {
        public SpecialNodeJointTargets(SpecialNodeTargets targets)
            : base(targets)
        {
        }

        public RsTask Task
        {
            get { return (Parent as SpecialNodeTargets)?.Task; }
        }

        public override object[] GetNodeChildren()
        {
            RsTask task = Task;
            return task == null ? new object[0] : ToArray(task.FindDataDeclarationsByType(typeof(RsJointTarget)));
        }
    }
}
