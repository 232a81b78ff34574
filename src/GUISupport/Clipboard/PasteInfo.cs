using System.Windows.Forms;

namespace ValleTia.GUISupport.Clipboard
{
    /// <summary>
    /// How a paste is done: a copy or a move, from the clipboard or by drag and drop; and the
    /// reposition answer given once for all objects of the paste.
    /// </summary>
    public class PasteInfo
    {
        public PasteInfo(bool copy)
            : this(copy, false)
        {
        }

        public PasteInfo(bool copy, bool fromClipboard)
        {
            Copy = copy;
            FromClipboard = fromClipboard;
            RepositionAnswer = DialogResult.None;
        }

        public bool Copy { get; private set; }

        public bool FromClipboard { get; private set; }

        public DialogResult RepositionAnswer { get; set; }
    }
}
