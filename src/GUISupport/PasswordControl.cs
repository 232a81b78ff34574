/*
 * A password page for DialogBox: each edit raises CanApplyChanged so the dialog re-checks OK,
 * Enter with valid input raises Activated to apply at once, and the caller reads Password after
 * OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// A dialog page asking for a password, optionally typed twice. OK needs a non-empty
    /// password (and the same one twice).
    /// </summary>
    public class PasswordControl : UserControl, IDialogPage
    {
        private readonly TextBox _password;
        private readonly TextBox _confirm;

        public PasswordControl(string prompt, bool confirm)
        {
            // Height 110 leaves room for the confirm label and box; 64 fits the prompt and one
            // box.
            Size = new Size(320, confirm ? 110 : 64);
            Label label = new Label { Text = prompt, Location = new Point(8, 8), Size = new Size(304, 20), AutoEllipsis = true };
            _password = new TextBox { UseSystemPasswordChar = true, Location = new Point(8, 32), Width = 304, Name = "textBoxPassword" };
            _password.TextChanged += (s, e) => OnCanApplyChanged();
            Controls.Add(label);
            Controls.Add(_password);
            if (confirm)
            {
                _confirm = new TextBox { UseSystemPasswordChar = true, Location = new Point(8, 72), Width = 304, Name = "textBoxConfirm" };
                _confirm.TextChanged += (s, e) => OnCanApplyChanged();
                Controls.Add(new Label { Text = "Confirm:", Location = new Point(8, 56), AutoSize = true });
                Controls.Add(_confirm);
            }
        }

        public string Password
        {
            get { return _password.Text; }
        }

        public string Caption
        {
            get { return AppConfiguration.ApplicationName; }
        }

        public Bitmap Icon
        {
            get { return null; }
        }

        public bool CanApply
        {
            // The comparison is exact and case-sensitive: "abc" and "abc" pass; "abc" and "Abc",
            // or an empty first box, fail.
            get { return _password.Text.Length > 0 && (_confirm == null || _confirm.Text == _password.Text); }
        }

        public event EventHandler CanApplyChanged;

        public event EventHandler Activated;

        public bool Apply()
        {
            // Has no side effects; it only repeats the CanApply check, so OK closes the dialog
            // exactly when the input is valid.
            return CanApply;
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Enter is consumed only when the input is valid and Activated has a subscriber;
            // otherwise the default dialog key handling runs.
            if (keyData == Keys.Enter && CanApply && Activated != null)
            {
                Activated(this, EventArgs.Empty);
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        private void OnCanApplyChanged()
        {
            // Skipped when no handler is subscribed.
            if (CanApplyChanged != null)
                CanApplyChanged(this, EventArgs.Empty);
        }
    }
}
