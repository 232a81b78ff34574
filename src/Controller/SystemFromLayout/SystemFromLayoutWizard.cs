using System;

namespace ValleTia.Controller.SystemFromLayout
{
    /// <summary>
    /// State of the controller-system creation from a layout.
    /// </summary>
    public static class SystemFromLayoutWizard
    {
        /// <summary>
        /// True while a system is being created; the station's mechanisms must stay as they are.
        /// </summary>
        public static bool Working { get; set; }
    }
}
