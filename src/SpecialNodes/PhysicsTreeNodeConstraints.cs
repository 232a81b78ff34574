/*
 * Shows a station's physics constraints under a tree node. Its children are read fresh from the
 * station on each request, and the node refuses every drop, so constraints cannot be added to it
 * by dragging.
 */
using System;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// The physics constraints of a station.
    /// </summary>
    public class PhysicsTreeNodeConstraints : SpecialNodeBase
    {
        public PhysicsTreeNodeConstraints(Station station, string name)
            : base(station)
        {
            Name = name;
        }

        public Station Station
        {
            get { return Parent as Station; }
        }

        public override object[] GetNodeChildren()
        {
            return ToArray(Station.PhysicsConstraints);
        }

        public override bool CanDrop(object[] objects, bool copy)
        {
            return false;
        }
    }
}
