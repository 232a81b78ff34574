/*
 * Shows a work object's object frame as a node named after the work object, listing the targets
 * that the owning task defines in it.
 */
using System;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// The object frame of a work object, holding the targets defined in it.
    /// </summary>
    public class SpecialNodeWobjObjectFrame : SpecialNodeBase
    {
        public SpecialNodeWobjObjectFrame(RsWorkObject workObject)
            : base(workObject)
        {
        }

        public RsWorkObject WorkObject
        {
            get { return Parent as RsWorkObject; }
        }

        protected override string DefaultName
        {
            // Tracks the work object's current name, because it is read on each call.
            get { return WorkObject.Name; }
        }

        public override object[] GetNodeChildren()
        {
            RsTask task = WorkObject.Parent as RsTask;
            // A work object whose parent is not a task yields no children.
            return task == null ? new object[0] : ToArray(task.FindTargetsByWorkObject(WorkObject));
        }
    }
}
