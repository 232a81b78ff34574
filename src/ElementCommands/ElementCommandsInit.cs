using System;

namespace ValleTia.ElementCommands
{
    /// <summary>
    /// Start of the RAPID element commands. The free level wires no commands of its own: the
    /// element commands run from the browsers' clipboard and drag-drop handling.
    /// </summary>
    public static class ElementCommandsInit
    {
        public static void InitializeFree()
        {
        }
    }
}
