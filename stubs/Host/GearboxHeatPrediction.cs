// Host stand-in: the gearbox heat prediction add-in module, which the station manager initializes at start.

namespace GearboxHeatPrediction
{
    public static class GearboxHeatPrediction
    {
        /// <summary>True once the module has been initialized.</summary>
        public static bool Initialized { get; private set; }

        public static void InitializeFree()
        {
            if (Initialized)
                return;
            Initialized = true;
        }
    }
}
