// Host stand-in: types of the host application that the add-in uses.
using System;

namespace RobotStudio.Services.Simulation
{
    public class SimulatorService
    {
    }
    public class SavedStateServices
    {
    }
}
