// Host stand-in: geometry service the add-in can create.
using System;

namespace RobotStudio.Services.Geometry
{
    public class GeometryService
    {
    }
}
