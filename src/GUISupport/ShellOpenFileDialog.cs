using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ValleTia.GUISupport
{
    public class ShellOpenFileDialog : ShellFileDialog
    {
        public bool MultiSelect { get; set; }

        /// <summary>
        /// Raised when a file has been chosen, before ShowDialog returns.
        /// </summary>
        public event EventHandler FileNameChanged;

        /// <summary>
        /// The files chosen so far.
        /// </summary>
        public IEnumerable<string> GetCurrentSelection()
        {
            return FileNames;
        }

        protected override FileDialog CreateDialog()
        {
            return new OpenFileDialog { Multiselect = MultiSelect, CheckFileExists = true };
        }

        protected override void OnFileNameChanged()
        {
            if (FileNameChanged != null)
                FileNameChanged(this, EventArgs.Empty);
        }
    }
}
