/*
 * Builds a fixed, auto-sizing message dialog from a text, an ordered list of caption/value button
 * pairs and an optional check box; callers such as MessageBoxEx read Result and IsChecked after
 * ShowDialog returns.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// A message box with any set of buttons and an optional check box. Result holds the value
    /// of the button pressed, or the cancel value when the form is closed otherwise.
    /// </summary>
    internal class MessageForm : Form
    {
        private readonly CheckBox _checkBox;

        public MessageForm(string text, string caption, IList<KeyValuePair<string, object>> buttons, object cancelValue, string checkBoxText, bool isChecked)
        {
            Text = string.IsNullOrEmpty(caption) ? AppConfiguration.ApplicationName : caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Preset so closing the form by its title bar leaves the cancel value.
            Result = cancelValue;

            FlowLayoutPanel buttonPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                AutoSize = true,
                Padding = new Padding(6)
            };
            // The panel flows right to left, so adding from last to first shows the buttons left
            // to right in list order: OK, &Skip, Cancel appear as OK Skip Cancel.
            for (int i = buttons.Count - 1; i >= 0; i--)
            {
                // Declared inside the loop so each click handler captures its own button's value.
                object value = buttons[i].Value;
                // The mnemonic ampersand is dropped from the name: "&Skip" becomes buttonSkip.
                Button button = new Button { Text = buttons[i].Key, AutoSize = true, Name = "button" + buttons[i].Key.Replace("&", "") };
                button.Click += (s, e) =>
                {
                    Result = value;
                    DialogResult = DialogResult.OK;
                };
                buttonPanel.Controls.Add(button);
                // The first listed button answers Enter.
                if (i == 0)
                    AcceptButton = button;
            }

            if (checkBoxText != null)
            {
                _checkBox = new CheckBox { Text = checkBoxText, Checked = isChecked, AutoSize = true, Dock = DockStyle.Bottom, Padding = new Padding(12, 0, 0, 0) };
                Controls.Add(_checkBox);
            }
            // Added after the check box, the button panel docks at the bottom edge with the check
            // box just above it.
            Controls.Add(buttonPanel);

            Label label = new Label
            {
                Text = text,
                AutoSize = true,
                MaximumSize = new Size(480, 0),
                Padding = new Padding(12),
                Dock = DockStyle.Top
            };
            Controls.Add(label);
        }

        public object Result { get; private set; }

        public bool IsChecked
        {
            // False when no check box was requested.
            get { return _checkBox != null && _checkBox.Checked; }
        }
    }
}
