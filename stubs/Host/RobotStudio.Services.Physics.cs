// Host stand-in: types of the host application that the add-in uses.
using System;

namespace RobotStudio.Services.Physics
{
    public static class NamespaceMarker { }
    public class PhysicsService
    {
    }
}
