/*
 * Lists a conveyor's connections under a tree node, read from the conveyor's layout on each
 * request; drops follow the base node's clipboard rules.
 */
using System;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// The connections of a conveyor.
    /// </summary>
    public class SpecialNodeCnvConnections : SpecialNodeBase
    {
        public SpecialNodeCnvConnections(Conveyor conveyor)
            : base(conveyor)
        {
        }

        public Conveyor Conveyor
        {
            get { return Parent as Conveyor; }
        }

        public override object[] GetNodeChildren()
        {
            return ToArray(Conveyor.Layout.ConveyorConnections);
        }
    }
}
