using System;

namespace ValleTia.Controller
{
    /// <summary>
    /// Start of the controller commands. The free level wires no controller command of its own.
    /// </summary>
    public static class ControllerCommandHandler
    {
        public static void InitializeFree()
        {
        }
    }
}
