/*
 * Completes the last space-separated word of the text from AutoFillItems each time the user edits
 * it, then lets a few keys accept or drop the completion. OnTextUpdate writes the completion and
 * selects the added tail, IsInputKey keeps Tab inside the control while a completion is pending,
 * and OnKeyDown ends the pending state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// A combo box that completes the word being typed from AutoFillItems. The completed part is
    /// selected, and AutoFillPending is true, until the user accepts it (Tab, Enter, Right, End)
    /// or types on.
    /// </summary>
    public class AutoFillComboBox : ComboBox
    {
        private readonly List<string> _autoFillItems = new List<string>();
        private bool _filling;

        public List<string> AutoFillItems
        {
            get { return _autoFillItems; }
        }

        public bool AutoFillPending { get; private set; }

        protected override void OnTextUpdate(EventArgs e)
        {
            base.OnTextUpdate(e);
            AutoFillPending = false;
            // A completion is only offered when the caret is at the end of the text, so edits in
            // the middle never rewrite what follows; _filling skips any update that arrives while
            // the control writes its own completion.
            if (_filling || SelectionStart != Text.Length)
                return;

            string text = Text;
            // Example: "move ro" gives start 5 and word "ro"; with the item "robot" the text
            // becomes "move robot", with SelectionStart 7 and SelectionLength 3 selecting "bot".
            int start = text.LastIndexOf(' ') + 1;
            string word = text.Substring(start);
            if (word.Length == 0)
                return;

            // An item must be strictly longer than the word, so an exact match offers nothing; the
            // first match in list order wins, and the typed letters keep the user's casing.
            string match = _autoFillItems.FirstOrDefault(i => i.Length > word.Length && i.StartsWith(word, StringComparison.OrdinalIgnoreCase));
            if (match == null)
                return;

            _filling = true;
            try
            {
                Text = text.Substring(0, start) + word + match.Substring(word.Length);
                SelectionStart = text.Length;
                SelectionLength = Text.Length - text.Length;
                AutoFillPending = true;
            }
            finally
            {
                _filling = false;
            }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // While a completion is pending, Tab is claimed as an input key so that OnKeyDown sees
            // it.
            return (AutoFillPending && keyData == Keys.Tab) || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (AutoFillPending)
            {
                switch (e.KeyCode)
                {
                    case Keys.Tab:
                    case Keys.Enter:
                    case Keys.Right:
                    case Keys.End:
                        SelectionStart = Text.Length;
                        SelectionLength = 0;
                        AutoFillPending = false;
                        // Only Tab is marked handled, so that it does not also move focus.
                        e.Handled = e.KeyCode == Keys.Tab;
                        break;
                    case Keys.Back:
                    case Keys.Delete:
                    case Keys.Escape:
                        // These keys only drop the pending flag; the selected completion is left
                        // to the key's normal handling.
                        AutoFillPending = false;
                        break;
                }
            }
            base.OnKeyDown(e);
        }
    }
}
