// Host stand-in: graphics service the add-in creates at start-up.
using System;

namespace RobotStudio.Services.Graphics
{

    public class GfxService
    {
        public GfxService(bool feature3D)
        {
            Feature3D = feature3D;
        }

        /// <summary>Whether the 3D features of the view are enabled.</summary>
        public bool Feature3D { get; }
    }
}
