// Host stand-in: the simulation commands (play, pause, stop) of the free level.
using System;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.UI.Simulation
{

    public static class InitSimulationCommands
    {
        /// <summary>Wires the play, pause and stop commands to the simulator; each is enabled only with a station open.</summary>
        public static void InitializeFree()
        {
            Wire("SimulationPlay", () => Simulator.State != SimulationState.Running, Simulator.Start);
            Wire("SimulationPause", () => Simulator.State == SimulationState.Running, Simulator.Pause);
            Wire("SimulationStop", () => Simulator.State == SimulationState.Running || Simulator.State == SimulationState.Paused, Simulator.Stop);
        }

        private static void Wire(string id, Func<bool> canRun, Action run)
        {
            CommandBarButton btn = CommandBarButton.FromID(id);
            if (btn == null)
                return;
            btn.UpdateCommandUI += (s, e) => e.Enabled = Station.ActiveStation != null && canRun();
            btn.ExecuteCommand += (s, e) => run();
        }
    }
}
