/*
 * Lists a mechanism's graphic components as its links under a tree node, read on each request;
 * drops follow the base node's clipboard rules.
 */
using System;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// The links (graphic components) of a mechanism.
    /// </summary>
    public class SpecialNodeLinks : SpecialNodeBase
    {
        public SpecialNodeLinks(Mechanism mechanism)
            : base(mechanism)
        {
        }

        public Mechanism Mechanism
        {
            get { return Parent as Mechanism; }
        }

        public override object[] GetNodeChildren()
        {
            return ToArray(Mechanism.GraphicComponents);
        }
    }
}
