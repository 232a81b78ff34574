using System;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// The frames of a mechanism model (tool frames, mount frames).
    /// </summary>
    public class SpecialNodeModelFrames : SpecialNodeBase
    {
        public SpecialNodeModelFrames(Mechanism mechanism)
            : base(mechanism)
        {
        }

        public Mechanism Mechanism
        {
            get { return Parent as Mechanism; }
        }

        public override object[] GetNodeChildren()
        {
            return ToArray(Mechanism.Frames);
        }
    }
}
