// Host stand-in: conveyor service the add-in creates at start-up.
using System;

namespace RobotStudio.Services.Conveyors
{
    public class ConveyorService
    {
    }
}
