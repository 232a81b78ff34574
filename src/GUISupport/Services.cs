using System.Reflection;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Environment;

namespace ValleTia.GUISupport
{
    public static class Services
    {
        /// <summary>
        /// Lets the user pick a colour for the button, shown as its BackColor. True when a colour
        /// was chosen.
        /// </summary>
        public static bool ShowColorDialog(Button button, bool fullOpen)
        {
            using (ColorDialog dlg = new ColorDialog())
            {
                dlg.Color = button.BackColor;
                dlg.FullOpen = fullOpen;
                if (dlg.ShowDialog(button.FindForm() ?? (IWin32Window)UIEnvironment.MainWindow) != DialogResult.OK)
                    return false;
                button.BackColor = dlg.Color;
                return true;
            }
        }

        /// <summary>
        /// Turns double buffering of the control's painting on or off.
        /// </summary>
        public static void SetDoubleBuffer(Control control, bool enable)
        {
            PropertyInfo property = typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
            property.SetValue(control, enable, null);
        }
    }
}
