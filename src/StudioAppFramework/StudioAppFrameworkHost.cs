using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Environment;

namespace ValleTia.StudioAppFramework
{
    /// <summary>
    /// Access to the parts of the main window frame itself.
    /// </summary>
    public static class StudioAppFrameworkHost
    {
        private const string FullScreenButtonName = "FullScreenButton";

        /// <summary>
        /// Shows or hides the main window's full-screen button: a control or tool strip item
        /// named "FullScreenButton".
        /// </summary>
        public static void ShowFullScreenButton(bool show)
        {
            Form main = UIEnvironment.MainWindow as Form;
            if (main != null)
                SetVisible(main, show);
        }

        private static void SetVisible(Control parent, bool show)
        {
            foreach (Control control in parent.Controls)
            {
                if (control.Name == FullScreenButtonName)
                    control.Visible = show;
                ToolStrip strip = control as ToolStrip;
                if (strip != null)
                {
                    foreach (ToolStripItem item in strip.Items.Find(FullScreenButtonName, true))
                        item.Visible = show;
                }
                SetVisible(control, show);
            }
        }
    }
}
