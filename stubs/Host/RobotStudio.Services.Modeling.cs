// Host stand-in: modeling service the add-in creates at start-up.
using System;

namespace RobotStudio.Services.Modeling
{

    public class ModelingService
    {
    }
}
