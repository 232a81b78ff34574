using System;

namespace ValleTia.Wizards
{
    /// <summary>
    /// Raised before the wizard leaves a page; clearing AllowPageChange keeps it on the page.
    /// </summary>
    public class WizardEventArgs : EventArgs
    {
        public WizardEventArgs(int currentTabIndex)
        {
            CurrentTabIndex = currentTabIndex;
            AllowPageChange = true;
        }

        public int CurrentTabIndex { get; private set; }

        public bool AllowPageChange { get; set; }
    }
}
