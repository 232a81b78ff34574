using System;

namespace ValleTia.Wizards
{
    /// <summary>
    /// Raised after the wizard has shown another page; TabIndex is its index in WizardPages.
    /// </summary>
    public class PageChangedEventArgs : EventArgs
    {
        public PageChangedEventArgs(int tabIndex)
        {
            TabIndex = tabIndex;
        }

        public int TabIndex { get; private set; }
    }
}
