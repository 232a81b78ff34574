/*
 * Keeps one status strip, holding a stretching text label and a progress bar, at the bottom of the
 * RobotStudio main window, and caches it in static fields. SetupProgressBar creates or finds the
 * strip through EnsureStrip and shows it. RemoveProgressBar only clears the text and hides the
 * strip, so the next setup reuses it. If the cached strip has been disposed, it is looked up again
 * by name or rebuilt.
 */
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Environment;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// A progress bar with a text in a status strip at the bottom of the main window.
    /// </summary>
    public static class ProgressPane
    {
        private const string StripName = "ProgressPane";

        private static StatusStrip s_strip;
        private static ToolStripStatusLabel s_label;
        private static ToolStripProgressBar s_bar;

        /// <summary>
        /// Shows the bar with the text; a marquee bar when the end is unknown.
        /// </summary>
        public static void SetupProgressBar(string text, bool marquee)
        {
            // Nothing is shown when the main window is not a WinForms Form.
            if (!EnsureStrip())
                return;
            s_label.Text = text;
            s_bar.Style = marquee ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
            // Each run starts the bar at zero.
            s_bar.Value = 0;
            s_strip.Visible = true;
            // Paints the strip at once, for callers that block the UI thread right after this
            // call.
            s_strip.Update();
        }

        public static void RemoveProgressBar()
        {
            // With no strip yet, or a disposed one, nothing was shown, so there is nothing to
            // hide.
            if (s_strip == null || s_strip.IsDisposed)
                return;
            s_label.Text = string.Empty;
            s_strip.Visible = false;
        }

        private static bool EnsureStrip()
        {
            if (s_strip != null && !s_strip.IsDisposed)
                return true;

            Form main = UIEnvironment.MainWindow as Form;
            if (main == null)
                return false;

            // Reuses a strip with this name that is already on the form, so a second strip is not
            // added.
            s_strip = main.Controls.OfType<StatusStrip>().FirstOrDefault(c => c.Name == StripName);
            if (s_strip == null)
            {
                s_strip = new StatusStrip { Name = StripName, Dock = DockStyle.Bottom, Visible = false };
                s_label = new ToolStripStatusLabel { Spring = true, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
                s_bar = new ToolStripProgressBar { MarqueeAnimationSpeed = 30 };
                s_strip.Items.Add(s_label);
                s_strip.Items.Add(s_bar);
                main.Controls.Add(s_strip);
            }
            else
            {
                // An existing strip is expected to hold a label and a bar; First throws if either
                // is missing.
                s_label = s_strip.Items.OfType<ToolStripStatusLabel>().First();
                s_bar = s_strip.Items.OfType<ToolStripProgressBar>().First();
            }
            return true;
        }
    }
}
