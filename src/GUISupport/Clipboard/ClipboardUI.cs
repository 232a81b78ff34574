using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Environment;

namespace ValleTia.GUISupport.Clipboard
{
    /// <summary>
    /// Questions asked while pasting.
    /// </summary>
    public static class ClipboardUI
    {
        /// <summary>
        /// Yes: the object keeps its position relative to its parent, so it moves with the new
        /// parent. No: it keeps its place in the world.
        /// </summary>
        public static DialogResult DialogRepositionObject(string name)
        {
            return Ask(string.Format("Do you want to keep the position of '{0}' relative to its new parent?\n\nYes moves it along with the new parent; No keeps its current place.", name));
        }

        /// <summary>
        /// The same question once for all objects of a paste.
        /// </summary>
        public static DialogResult DialogRepositionObjects()
        {
            return Ask("Do you want to keep the positions of the pasted objects relative to their new parent?\n\nYes moves them along with the new parent; No keeps their current places.");
        }

        private static DialogResult Ask(string text)
        {
            return MessageBox.Show(UIEnvironment.MainWindow, text, AppConfiguration.ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }
    }
}
