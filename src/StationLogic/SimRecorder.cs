using System;

namespace ValleTia.StationLogic
{
    /// <summary>
    /// Shared state of the simulation recorder.
    /// </summary>
    public static class SimRecorder
    {
        private static bool _allowClear = true;

        /// <summary>
        /// While false, recorded simulation data must be kept (for example while a viewer is built
        /// from it).
        /// </summary>
        public static bool AllowClear
        {
            get { return _allowClear; }
            set { _allowClear = value; }
        }
    }
}
