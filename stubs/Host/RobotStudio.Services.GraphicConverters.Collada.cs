// Host stand-in: settings of the COLLADA geometry export.
using System;
using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.Services.GraphicConverters.Collada
{

    public class ColladaSettings : GraphicExportSettings
    {
        public bool IncludeInvisible { get; set; }
    }
}
