using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// A message box with the buttons of MessageBoxExButtons.
    /// </summary>
    public static class MessageBoxEx
    {
        /// <summary>
        /// Shows the buttons set in <paramref name="buttons"/> and returns the one pressed;
        /// closing the box counts as Cancel.
        /// </summary>
        public static MessageBoxExButtons Show(IWin32Window owner, string text, string caption, MessageBoxExButtons buttons, Icon icon)
        {
            List<KeyValuePair<string, object>> list = new List<KeyValuePair<string, object>>();
            AddButton(list, buttons, MessageBoxExButtons.Ok, "OK");
            AddButton(list, buttons, MessageBoxExButtons.Skip, "&Skip");
            AddButton(list, buttons, MessageBoxExButtons.Cancel, "Cancel");

            using (MessageForm form = new MessageForm(text, caption, list, MessageBoxExButtons.Cancel, null, false))
            {
                if (icon != null)
                    form.Icon = icon;
                form.ShowDialog(owner);
                return (MessageBoxExButtons)form.Result;
            }
        }

        private static void AddButton(List<KeyValuePair<string, object>> list, MessageBoxExButtons buttons, MessageBoxExButtons button, string text)
        {
            if ((buttons & button) != 0)
                list.Add(new KeyValuePair<string, object>(text, button));
        }
    }
}
