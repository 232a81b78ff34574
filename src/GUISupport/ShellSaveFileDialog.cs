/*
 * Save variant of the file dialog; the dialog it creates asks before overwriting an existing file.
 */
using System.Windows.Forms;

namespace ValleTia.GUISupport
{
    public class ShellSaveFileDialog : ShellFileDialog
    {
        protected override FileDialog CreateDialog()
        {
            return new SaveFileDialog { OverwritePrompt = true };
        }
    }
}
