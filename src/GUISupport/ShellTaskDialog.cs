/*
 * Shows message boxes owned by the RobotStudio main window and captioned with the application
 * name. The hideable variant remembers an answer in UserSettings. It turns the button set into
 * DialogResult values and hands them to MessageForm along with a "do not show again" box and a
 * result for dismissal. When the user ticks the box, the chosen answer is stored, and later calls
 * return it without showing anything.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Environment;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// Message boxes owned by the main window, captioned with the application name.
    /// </summary>
    public static class ShellTaskDialog
    {
        public static DialogResult ShowErrorMessage(string text)
        {
            return ShowMessage(text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static DialogResult ShowInfoMessage(string text)
        {
            return ShowMessage(text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static DialogResult ShowQuestionYesNo(string text)
        {
            return ShowMessage(text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        public static DialogResult ShowMessage(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(UIEnvironment.MainWindow, text, AppConfiguration.ApplicationName, buttons, icon);
        }

        /// <summary>
        /// A message the user can ask not to see again. The answer given then is stored under
        /// <paramref name="id"/> in the user settings and returned without asking from then on.
        /// </summary>
        public static DialogResult ShowHideableMessage(string text, string caption, MessageBoxButtons buttons, string id, MessageBoxIcon icon, bool hideByDefault, IWin32Window owner)
        {
            // Keys are prefixed, so the id "X" is stored as "HiddenMessage.X".
            string key = "HiddenMessage." + id;
            string stored = UserSettings.GetValue(key);
            DialogResult answer;
            // The stored text is parsed back by name. A value that names no DialogResult is
            // ignored, and the message is shown again.
            if (stored != null && System.Enum.TryParse(stored, out answer))
                return answer;

            List<KeyValuePair<string, object>> list = new List<KeyValuePair<string, object>>();
            // Each button's caption is its enum name, for example "Yes" or "No", and its value is
            // the result itself.
            foreach (DialogResult result in ButtonResults(buttons))
                list.Add(new KeyValuePair<string, object>(result.ToString(), result));
            // The result used when the form is dismissed. With a single button (OK) it is that
            // button, YesNo gives No, and OKCancel gives Cancel.
            DialogResult cancel = list.Count == 1 ? (DialogResult)list[0].Value : buttons == MessageBoxButtons.YesNo ? DialogResult.No : DialogResult.Cancel;

            using (MessageForm form = new MessageForm(text, caption, list, cancel, "Do not show this message again", hideByDefault))
            {
                form.ShowDialog(owner ?? UIEnvironment.MainWindow);
                answer = (DialogResult)form.Result;
                // Cancel is never remembered, so a cancelled message appears again even when the
                // box was ticked.
                if (form.IsChecked && answer != DialogResult.Cancel)
                    UserSettings.SetValue(key, answer.ToString());
                return answer;
            }
        }

        /// <summary>
        /// The default case covers OK and any other value, giving a single OK button.
        /// </summary>
        private static DialogResult[] ButtonResults(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    return new[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.YesNo:
                    return new[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.YesNoCancel:
                    return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.RetryCancel:
                    return new[] { DialogResult.Retry, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore:
                    return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                default:
                    return new[] { DialogResult.OK };
            }
        }
    }
}
