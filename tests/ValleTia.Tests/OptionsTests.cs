using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ValleTia.StationManagement;
using Xunit;

namespace ValleTia.Tests
{
    /// <summary>
    /// Keeps the Options user file of each test in its own temp folder, and drives option pages
    /// through the host's Options dialog as a user would.
    /// </summary>
    public abstract class OptionsTestBase : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "vt-options-" + Guid.NewGuid().ToString("N"));
        readonly string _oldUserFile;

        protected OptionsTestBase()
        {
            TestHost.Start();
            Directory.CreateDirectory(Folder);
            _oldUserFile = Options.UserFile;
            Options.UserFile = Path.Combine(Folder, "Options.user.xml");
        }

        public virtual void Dispose()
        {
            TestHost.AssertAllAnswered();
            Options.UserFile = _oldUserFile;
            Directory.Delete(Folder, true);
        }

        protected static object Get(string key)
        {
            return Options.GetValue("RobotStudio", key);
        }

        protected static void Set(string key, object value)
        {
            Options.SetValue("RobotStudio", key, value);
        }

        /// <summary>The program restarts: the store forgets what it holds and reads the user file again.</summary>
        protected static void Restart()
        {
            Options.UserFile = Options.UserFile;
        }

        protected static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>A new page of the named class, as the Options dialog makes it.</summary>
        protected static Control NewPage(string typeName)
        {
            return (Control)Activator.CreateInstance(typeof(StationManager).Assembly.GetType("ValleTia.StationManagement." + typeName, true));
        }

        /// <summary>
        /// Opens the Options dialog at the page of that class, lets <paramref name="edit"/> work on the
        /// page shown, then presses the buttons; a dialog still open after that is cancelled.
        /// </summary>
        protected static void InDialog(string typeName, Action<Control> edit, params string[] buttons)
        {
            string id;
            using (Control probe = NewPage(typeName))
                id = ((IOptionsPage)probe).Id;
            bool edited = false;
            TestHost.Answer(dialog =>
            {
                Control page = All(dialog).Single(c => c.GetType().Name == typeName && c.Visible);
                edit(page);
                edited = true;
                // Pressed after this answer returns, so a message box the buttons open can be answered too.
                dialog.BeginInvoke((Action)(() =>
                {
                    foreach (string text in buttons)
                        All(dialog).OfType<Button>().First(b => b.Text == text).PerformClick();
                    if (dialog.Visible)
                        dialog.DialogResult = DialogResult.Cancel;
                }));
            });
            UIEnvironment.ApplicationMenu.LaunchOptionsPage(id);
            Assert.True(edited, "the Options dialog did not show " + typeName);
        }

        protected static System.Collections.Generic.IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c))
                    yield return d;
            }
        }

        /// <summary>Changes a page in the dialog and presses OK; the value is stored, survives a restart and a new page shows it.</summary>
        protected static void RoundTrip(string typeName, Action<Control> change, string key, object expected, Func<Control, object> shown)
        {
            Assert.NotEqual(expected, Get(key));
            InDialog(typeName, change, "OK");
            Assert.Equal(expected, Get(key));
            Restart();
            Assert.Equal(expected, Get(key));
            using (Control page = NewPage(typeName))
                Assert.Equal(expected, shown(page));
        }
    }

    public class OptionsTests : OptionsTestBase
    {
        [Fact]
        public void AppearancePageStoresFontFromDataFolder()
        {
            Options.RestartRequired = false;
            RoundTrip("AppearancePage", p =>
                {
                    Find<ComboBox>(p, "comboFont").SelectedItem = "Courier New";
                    TestHost.Answer(DialogResult.OK); // "takes effect after a restart"
                },
                "Graphics.DefaultFont", "Courier New", p => Find<ComboBox>(p, "comboFont").SelectedItem);
            Assert.True(Options.RestartRequired);
        }

        [Fact]
        public void PerformancePageStoresDetailLevel()
        {
            RoundTrip("PerformancePage", p => Find<RadioButton>(p, "radioCoarse").Checked = true,
                "Graphics.DetailLevel", (int)GraphicDetailLevel.Coarse, p => Find<RadioButton>(p, "radioCoarse").Checked ? (int)GraphicDetailLevel.Coarse : -1);
        }

        [Fact]
        public void BehaviorPageStoresAutosaveInterval()
        {
            RoundTrip("BehaviorPage", p => Find<NumericUpDown>(p, "numAutoSaveInterval").Value = 25,
                "Files.AutoSaveInterval", 25, p => (int)Find<NumericUpDown>(p, "numAutoSaveInterval").Value);
        }

        [Fact]
        public void VirtualControllerPageStoresAlwaysOnTop()
        {
            RoundTrip("VirtualControllerPage", p => Find<CheckBox>(p, "checkBoxOnTop").Checked = true,
                "VFP.AlwaysOnTop", true, p => Find<CheckBox>(p, "checkBoxOnTop").Checked);
        }

        [Fact]
        public void AccuracyPageReachesSimulator()
        {
            try
            {
                RoundTrip("AccuracyPage", p => Find<TrackBar>(p, "trackBarStep").Value = 3,
                    "Simulator.Resolution", 48.0, p => (double)(12 * (Find<TrackBar>(p, "trackBarStep").Value + 1)));
                Assert.Equal(48.0, Simulator.Resolution);
            }
            finally
            {
                Set("Simulator.Resolution", Options.GetDefaultValue("RobotStudio", "Simulator.Resolution"));
            }
        }

        [Fact]
        public void DefaultsButtonStoresDefaults()
        {
            Set("Files.AutoSaveInterval", 30);
            Set("Controller.AutoBackup", false);
            InDialog("BehaviorPage", p => { }, "Defaults", "OK");
            Assert.Equal(10, Get("Files.AutoSaveInterval"));
            Assert.Equal(true, Get("Controller.AutoBackup"));
        }

        [Fact]
        public void PageWithErrorsIsNotApplied()
        {
            InDialog("AppearancePage", p =>
            {
                Find<CheckBox>(p, "checkFloor").Checked = !(bool)Get("Graphics.ShowFloor");
                Find<TextBox>(p, "numGridSpace").Text = "abc";
                TestHost.Answer(DialogResult.OK);
            }, "OK");
            Assert.Equal(false, Get("Graphics.ShowFloor"));
        }
    }
}
