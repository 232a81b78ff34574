// Host stand-in: physics service (rigid bodies at rest; no physics engine runs here).
using System;
using System.Collections.Generic;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.Services.Physics
{

    public enum PhysicsMotionControl
    {
        NotDefined,
        Dynamic,
        Kinematic,
        Static,
    }

    public class PhysicsService
    {
        private readonly Dictionary<GraphicComponent, RigidBodyInformation> _bodies = new Dictionary<GraphicComponent, RigidBodyInformation>();

        /// <summary>Raised when a component's motion control changes.</summary>
        public static event EventHandler ComponentMotionControlChanged;

        public static void RaiseComponentMotionControlChanged(object component)
        {
            HostEvent.Raise(ComponentMotionControlChanged, component, EventArgs.Empty);
        }

        public bool Initialized { get; private set; }

        public void Initialize()
        {
            Initialized = true;
        }

        /// <summary>The rigid-body state of the component; a body nothing has moved is at rest.</summary>
        public RigidBodyInformation GetRigidBodyInformation(GraphicComponent component)
        {
            if (!_bodies.TryGetValue(component, out var info))
                _bodies[component] = info = new RigidBodyInformation();
            return info;
        }
    }
}
