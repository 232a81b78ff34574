// Host stand-in: the physics user interface (its browser window).
using System;
using ABB.Robotics.RobotStudio.Environment;

namespace RobotStudio.UI.Physics
{

    public static class Setup
    {
        /// <summary>Adds the physics browser window when the host has none yet.</summary>
        public static void Initialize()
        {
            if (UIEnvironment.Windows["PhysicsBrowser"] == null)
                UIEnvironment.Windows.Add(new ToolWindow("PhysicsBrowser", "Physics"));
        }
    }
}
