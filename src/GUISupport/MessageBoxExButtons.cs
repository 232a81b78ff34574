using System;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// Buttons of MessageBoxEx; a combination says which are shown, a single value which one was
    /// pressed.
    /// </summary>
    [Flags]
    public enum MessageBoxExButtons
    {
        Ok = 1,
        Cancel = 2,
        Skip = 4,
        CancelOkSkip = Cancel | Ok | Skip
    }
}
