using System;
using ABB.Robotics.RobotStudio;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// An object attached to another, shown under its attachment parent.
    /// </summary>
    public class SpecialNodeAttachment : SpecialNodeReference, IDisposable
    {
        public SpecialNodeAttachment(ProjectObject parent, ProjectObject child)
            : base(parent, child)
        {
        }

        public void Dispose()
        {
            Unregister();
            ReferencedObject = null;
            Parent = null;
        }
    }
}
