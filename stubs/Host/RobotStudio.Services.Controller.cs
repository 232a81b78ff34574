// Host stand-in: controller service and the controller-connection lookup the add-in uses.
using System;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RobApi;

namespace RobotStudio.Services.Controller
{

    public class ControllerService
    {
    }

    public static class ControllerExtensions
    {
        /// <summary>The connection to the controller's running system, or null when it has none.</summary>
        public static RobControllerConnection GetControllerConnection(this RsIrc5Controller controller)
        {
            return controller?.ControllerConnection?.RobConnection;
        }
    }
}
