using System;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// One member of a collision set group, shown under the group node.
    /// </summary>
    public class SpecialNodeCollisionObject : SpecialNodeReference
    {
        public SpecialNodeCollisionObject(SpecialNodeCollisionObjects group, GraphicComponent obj)
            : base(group, obj)
        {
        }

        public SpecialNodeCollisionObjects Group
        {
            get { return Parent as SpecialNodeCollisionObjects; }
        }

        public bool CanDelete()
        {
            return Group != null && ReferencedObject is GraphicComponent && Group.Contains((GraphicComponent)ReferencedObject);
        }

        /// <summary>
        /// Removes the object from its group; the object itself stays in the station.
        /// </summary>
        public void Delete()
        {
            if (CanDelete())
                Group.Remove((GraphicComponent)ReferencedObject);
        }
    }
}
