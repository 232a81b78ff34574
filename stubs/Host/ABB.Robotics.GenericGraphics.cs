// Host stand-in: the host's generic graphics layer (objects that have a graphic representation).
using System;

namespace ABB.Robotics.GenericGraphics
{

    /// <summary>An object with a graphic representation in the 3D view.</summary>
    public interface IGfxObject
    {
    }
}
