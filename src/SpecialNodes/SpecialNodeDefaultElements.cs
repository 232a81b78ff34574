using System;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// The station's own RAPID elements: the tasks the station holds outside any controller.
    /// </summary>
    public class SpecialNodeDefaultElements : SpecialNodeBase
    {
        public SpecialNodeDefaultElements(Station station)
            : base(station)
        {
        }

        public Station Station
        {
            get { return Parent as Station; }
        }

        public override object[] GetNodeChildren()
        {
            return ToArray(Station.Tasks);
        }
    }
}
