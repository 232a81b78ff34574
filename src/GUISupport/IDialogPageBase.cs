using System;
using System.Drawing;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// A control shown by DialogBox: its caption and icon, and whether OK may be pressed.
    /// </summary>
    public interface IDialogPageBase
    {
        string Caption { get; }

        Bitmap Icon { get; }

        bool CanApply { get; }

        /// <summary>
        /// Raised when CanApply may have changed.
        /// </summary>
        event EventHandler CanApplyChanged;

        /// <summary>
        /// Raised when the page wants to be applied at once (e.g. on a double-click).
        /// </summary>
        event EventHandler Activated;
    }
}
