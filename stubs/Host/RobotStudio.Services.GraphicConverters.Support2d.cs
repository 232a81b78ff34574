// Host stand-in: settings of the 2D (drawing) geometry export.
using System;
using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.Services.GraphicConverters.Support2d
{

    public enum Viewpoint
    {
        Top,
        Bottom,
        Front,
        Back,
        Left,
        Right,
    }

    public class Export2dSettings : GraphicExportSettings
    {
        public Viewpoint Viewpoint { get; set; }
        public bool IncludeInvisible { get; set; }
    }
}
