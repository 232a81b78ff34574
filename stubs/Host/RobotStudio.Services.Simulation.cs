// Host stand-in: simulation services the add-in creates at start-up.
using System;
using System.Collections.Generic;

namespace RobotStudio.Services.Simulation
{
    public class SimulatorService
    {
    }

    /// <summary>Named saved states of the station (the add-in only creates the service).</summary>
    public class SavedStateServices
    {
        private readonly Dictionary<string, object> _states = new Dictionary<string, object>();

        public IEnumerable<string> Names => _states.Keys;

        public void Save(string name, object state)
        {
            _states[name] = state;
        }

        public object Restore(string name)
        {
            return _states.TryGetValue(name, out object state) ? state : null;
        }
    }
}
