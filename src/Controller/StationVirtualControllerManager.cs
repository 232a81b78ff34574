using System;

namespace ValleTia.Controller
{
    /// <summary>
    /// Start of the station's virtual controller handling. The free level adds nothing to the
    /// controllers the host itself starts and stops with the station.
    /// </summary>
    public static class StationVirtualControllerManager
    {
        public static void Init()
        {
        }
    }
}
