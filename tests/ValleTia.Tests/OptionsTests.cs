/*
 * Tests the Options pages by running each one through the host's Options dialog and checking the
 * option store afterwards. OptionsTestBase sends the store's user file to a fresh temp folder for
 * each test and puts the old path back when the test is disposed. InDialog registers an answer
 * that finds the page by class name, runs the edit and then clicks the named buttons. A watchdog
 * timer cancels modal forms that nobody closes, so a hung dialog fails the test instead of
 * blocking it. RoundTrip chains that dialog run with checks on the stored value, on the value
 * after Restart and on what a freshly reset page shows. LicensedOptionsTests registers extra page
 * types with the application menu for each test and removes them again on dispose.
 */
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
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each test instance gets its own
        /// folder. Dispose deletes it recursively.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "vt-options-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read in the constructor before the store is pointed at the temp folder, so Dispose can
        /// restore the path the host had.
        /// </summary>
        readonly string _oldUserFile;

        protected OptionsTestBase()
        {
            TestHost.Start();
            // Created before the user file path inside it is handed to the store, so the store can
            // write Options.user.xml there.
            Directory.CreateDirectory(Folder);
            _oldUserFile = Options.UserFile;
            Options.UserFile = Path.Combine(Folder, "Options.user.xml");
            // Cleared here so a test that checks RestartRequired sees only what its own dialog
            // set.
            Options.RestartRequired = false;
        }

        public virtual void Dispose()
        {
            // Fails the test when an answer queued with TestHost.Answer was never used by a
            // dialog.
            TestHost.AssertAllAnswered();
            Options.UserFile = _oldUserFile;
            // Recursive delete, which removes the per-test user file as well.
            Directory.Delete(Folder, true);
        }

        protected static object Get(string key)
        {
            // Every key these tests use lives in the "RobotStudio" section.
            return Options.GetValue("RobotStudio", key);
        }

        protected static void Set(string key, object value)
        {
            Options.SetValue("RobotStudio", key, value);
        }

        /// <summary>The program restarts: the store forgets what it holds and reads the user file again.</summary>
        protected static void Restart()
        {
            // RoundTrip depends on this reload to prove a value reached the user file on disk and
            // did not just sit in memory.
            Options.UserFile = Options.UserFile;
        }

        protected static T Find<T>(Control parent, string name) where T : Control
        {
            // Find searches all descendants. Single throws when the name is missing or appears
            // twice, so a renamed control fails loudly.
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>A new page of the named class, as the Options dialog makes it.</summary>
        protected static Control NewPage(string typeName)
        {
            // Passing true for throwOnError makes an unknown class name throw instead of returning
            // null. Reset then loads the stored values into the page's controls.
            var page = (Control)Activator.CreateInstance(typeof(StationManager).Assembly.GetType("ValleTia.StationManagement." + typeName, true));
            ((IOptionsPage)page).Reset();
            return page;
        }

        /// <summary>
        /// Opens the Options dialog at the page of that class, lets <paramref name="edit"/> work on the
        /// page shown, then presses the buttons; a dialog still open after that is cancelled.
        /// </summary>
        protected static void InDialog(string typeName, Action<Control> edit, params string[] buttons)
        {
            string id;
            // A throwaway page is built only to read its Id, which LaunchOptionsPage needs. The
            // using block disposes it straight away.
            using (Control probe = NewPage(typeName))
                id = ((IOptionsPage)probe).Id;
            InDialog(typeName, edit, buttons, () => UIEnvironment.ApplicationMenu.LaunchOptionsPage(id));
        }

        /// <summary>As above; <paramref name="open"/> opens the dialog (a command, a menu item).</summary>
        protected static void InDialog(string typeName, Action<Control> edit, string[] buttons, Action open)
        {
            // Both locals are written by the answer lambda and read only after open returns.
            Exception failed = null;
            bool edited = false;
            TestHost.Answer(dialog =>
            {
                try
                {
                    // Only the visible instance counts, because the dialog shows one page at a
                    // time. Single throws when no page or several pages match, and the catch below
                    // records that.
                    Control page = All(dialog).Single(c => c.GetType().Name == typeName && c.Visible);
                    edit(page);
                    edited = true;
                }
                catch (Exception ex)
                {
                    // The dialog is cancelled without pressing any button, so nothing from a
                    // failed edit is applied. The exception is rethrown, wrapped, once open
                    // returns.
                    failed = ex;
                    dialog.DialogResult = DialogResult.Cancel;
                    return;
                }
                // Pressed after this answer returns, so a message box the buttons open can be answered too.
                dialog.BeginInvoke((Action)(() =>
                {
                    // Buttons are matched by their text and clicked in the order given, for
                    // example "Defaults" and then "OK".
                    foreach (string text in buttons)
                        All(dialog).OfType<Button>().First(b => b.Text == text).PerformClick();
                    // A dialog can stay open when OK is refused, such as on a page with errors.
                    // Cancelling it lets open return.
                    if (dialog.Visible)
                        dialog.DialogResult = DialogResult.Cancel;
                }));
            });
            // A dialog nobody answers is cancelled after a while, and the test fails.
            bool timedOut = false;
            // This is the Windows Forms timer, so Tick runs on the UI thread through the modal
            // dialog's message loop. 15000 ms is 15 seconds.
            var watchdog = new Timer { Interval = 15000 };
            watchdog.Tick += (s, e) =>
            {
                timedOut = true;
                // Latest-opened modal forms are cancelled first. ToList takes a snapshot because
                // closing forms changes Application.OpenForms.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).Reverse().ToList())
                    f.DialogResult = DialogResult.Cancel;
            };
            watchdog.Start();
            try
            {
                open();
            }
            finally
            {
                // Disposed whether or not open throws, so it cannot fire during a later test.
                watchdog.Dispose();
            }
            // Checked first: a timeout explains any missing edit. An edit failure comes next, and
            // after that whether the page was shown at all.
            Assert.False(timedOut, "a dialog was left unanswered");
            if (failed != null)
                throw new Exception("Editing " + typeName + " in the Options dialog failed", failed);
            Assert.True(edited, "the Options dialog did not show " + typeName);
        }

        /// <summary>
        /// Yields every descendant, depth first, each parent before its children.
        /// </summary>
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
            // The expected value must differ from the stored one, otherwise the round trip would
            // prove nothing.
            Assert.NotEqual(expected, Get(key));
            InDialog(typeName, change, "OK");
            Assert.Equal(expected, Get(key));
            // After the reload the value can only come from the user file.
            Restart();
            Assert.Equal(expected, Get(key));
            // A new page is reset from the store, so shown reads the value through the page's own
            // controls.
            using (Control page = NewPage(typeName))
                Assert.Equal(expected, shown(page));
        }
    }

    public class OptionsTests : OptionsTestBase
    {
        [Fact]
        public void AppearancePageStoresFontFromDataFolder()
        {
            RoundTrip("AppearancePage", p =>
                {
                    // The second line queues the OK for the message box that pressing OK brings
                    // up.
                    Find<ComboBox>(p, "comboFont").SelectedItem = "Courier New";
                    TestHost.Answer(DialogResult.OK); // "takes effect after a restart"
                },
                "Graphics.DefaultFont", "Courier New", p => Find<ComboBox>(p, "comboFont").SelectedItem);
            // The font change sets this flag. It is cleared again so the later Dispose starts the
            // next test clean.
            Assert.True(Options.RestartRequired);
            Options.RestartRequired = false;
        }

        [Fact]
        public void PerformancePageStoresDetailLevel()
        {
            // shown maps the radio state to the enum's int so it can be compared with the boxed
            // expected value. -1 never matches.
            RoundTrip("PerformancePage", p => Find<RadioButton>(p, "radioCoarse").Checked = true,
                "Graphics.DetailLevel", (int)GraphicDetailLevel.Coarse, p => Find<RadioButton>(p, "radioCoarse").Checked ? (int)GraphicDetailLevel.Coarse : -1);
        }

        [Fact]
        public void BehaviorPageStoresAutosaveInterval()
        {
            // NumericUpDown.Value is a decimal. It is cast to int because Assert.Equal on objects
            // would not treat a boxed decimal 25 as equal to a boxed int 25.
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
                // The shown value is derived from the track bar position: position 3 gives 12 * (3
                // + 1) = 48. It is cast to double to match the boxed 48.0.
                RoundTrip("AccuracyPage", p => Find<TrackBar>(p, "trackBarStep").Value = 3,
                    "Simulator.Resolution", 48.0, p => (double)(12 * (Find<TrackBar>(p, "trackBarStep").Value + 1)));
                // Besides the store, the simulator's own resolution must follow the option.
                Assert.Equal(48.0, Simulator.Resolution);
            }
            finally
            {
                // Runs even when an assertion fails, and writes the default resolution back to the
                // store.
                Set("Simulator.Resolution", Options.GetDefaultValue("RobotStudio", "Simulator.Resolution"));
            }
        }

        [Fact]
        public void DefaultsButtonStoresDefaults()
        {
            // Both values are moved away from their defaults first, so pressing "Defaults" has
            // something to change.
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
                // Flips the floor option so the page holds a change. The invalid grid text then
                // gives the page an error, and the answer closes the resulting message box.
                Find<CheckBox>(p, "checkFloor").Checked = !(bool)Get("Graphics.ShowFloor");
                Find<TextBox>(p, "numGridSpace").Text = "abc";
                TestHost.Answer(DialogResult.OK);
            }, "OK");
            // The store still holds false, so the flipped floor value was never applied.
            Assert.Equal(false, Get("Graphics.ShowFloor"));
        }
    }

    /// <summary>The pages behind the licence (InitOptionsFull is hidden): the test adds them as it would.</summary>
    public class LicensedOptionsTests : OptionsTestBase
    {
        /// <summary>
        /// Each of these types is added to the application menu's Options pages in the constructor
        /// and removed in Dispose.
        /// </summary>
        static readonly Type[] Pages =
        {
            typeof(GeometryPage), typeof(MechanismPage), typeof(RapidPage), typeof(RecorderPage),
            typeof(ScreenShotPage), typeof(StereoOptionsPage), typeof(SynchronizationPage),
        };

        public LicensedOptionsTests()
        {
            // The file pages refuse folders that do not exist.
            Set("ScreenShot.FileLocation", Folder);
            Set("Recorder.FileLocation", Folder);
            foreach (Type t in Pages)
                UIEnvironment.ApplicationMenu.OptionsPages.Add(t);
        }

        public override void Dispose()
        {
            // Removed before base.Dispose so the page list is clean before the user file is
            // restored.
            foreach (Type t in Pages)
                UIEnvironment.ApplicationMenu.OptionsPages.Remove(t);
            base.Dispose();
        }

        [Fact]
        public void GeometryPageKeepsOneDetailLevel()
        {
            // All three boxes are unchecked in turn, but the page keeps the last one checked,
            // Coarse in this case.
            RoundTrip("GeometryPage", p =>
            {
                foreach (string box in new[] { "checkBoxFine", "checkBoxMedium", "checkBoxCoarse" })
                    Find<CheckBox>(p, box).Checked = false;
                Assert.True(Find<CheckBox>(p, "checkBoxCoarse").Checked);
            }, "Geometry.DetailFine.Enabled", false, p => Find<CheckBox>(p, "checkBoxFine").Checked);
            Assert.Equal(false, Get("Geometry.DetailMedium.Enabled"));
            Assert.Equal(true, Get("Geometry.DetailCoarse.Enabled"));

            // "Defaults" re-enables the fine level that the first dialog turned off.
            InDialog("GeometryPage", p => { }, "Defaults", "OK");
            Assert.Equal(true, Get("Geometry.DetailFine.Enabled"));
        }

        [Fact]
        public void MechanismPageRefusesSameOrOppositeAxis()
        {
            InDialog("MechanismPage", p =>
            {
                // The index pair 1 and 4 is one the page refuses, as HasErrors shows. The answer
                // closes the message box that OK brings up.
                Find<ComboBox>(p, "comboBoxVecApproach").SelectedIndex = 1;
                Find<ComboBox>(p, "comboBoxVecTravel").SelectedIndex = 4;
                Assert.True(((IOptionsPage)p).HasErrors());
                TestHost.Answer(DialogResult.OK); // "has errors"
            }, "OK");
            // The approach vector stays at 2 because the refused page was not applied.
            Assert.Equal(2, Get("Mechanism.ApproachVector"));

            RoundTrip("MechanismPage", p =>
            {
                // Keeping approach at 1 with travel at 5 is accepted. After OK both values are
                // stored.
                Find<ComboBox>(p, "comboBoxVecApproach").SelectedIndex = 1;
                Find<ComboBox>(p, "comboBoxVecTravel").SelectedIndex = 5;
            }, "Mechanism.TravelVector", 5, p => Find<ComboBox>(p, "comboBoxVecTravel").SelectedIndex);
            Assert.Equal(1, Get("Mechanism.ApproachVector"));
        }

        [Fact]
        public void RapidPageStoresSetToolAsActive()
        {
            // RoundTrip's first check means the stored value is not false at the start.
            RoundTrip("RapidPage", p => Find<CheckBox>(p, "checkBoxSetToolAsActive").Checked = false,
                "CreateToolDataTool.SetToolAsActive", false, p => Find<CheckBox>(p, "checkBoxSetToolAsActive").Checked);
        }

        [Fact]
        public void RecorderPageStoresFrameRateAndChecksFolderAndName()
        {
            RoundTrip("RecorderPage", p => Find<NumericUpDown>(p, "numericUpDownFPS").Value = 30,
                "Recorder.FrameRate", 30, p => (int)Find<NumericUpDown>(p, "numericUpDownFPS").Value);

            using (Control p = NewPage("RecorderPage"))
            {
                // A new page starts without errors because the location is the existing per-test
                // folder.
                Assert.False(((IOptionsPage)p).HasErrors());
                Find<TextBox>(p, "textBoxLocation").Text = Path.Combine(Folder, "missing");
                Assert.True(((IOptionsPage)p).HasErrors());
                Find<TextBox>(p, "textBoxLocation").Text = Folder;
                // The folder is valid again, so the error now comes from the "/" in the file name.
                Find<TextBox>(p, "textBoxName").Text = "a/b";
                Assert.True(((IOptionsPage)p).HasErrors());
            }
        }

        [Fact]
        public void ScreenShotPageKeepsOneOutputAndChecksFolder()
        {
            RoundTrip("ScreenShotPage", p =>
            {
                // Unchecking the only output is undone at once. Once the file output is on, the
                // clipboard can be turned off.
                Find<CheckBox>(p, "checkBoxClipboard").Checked = false;
                Assert.True(Find<CheckBox>(p, "checkBoxClipboard").Checked);
                Find<CheckBox>(p, "checkBoxFile").Checked = true;
                Find<CheckBox>(p, "checkBoxClipboard").Checked = false;
            }, "ScreenShot.SaveFile", true, p => Find<CheckBox>(p, "checkBoxFile").Checked);
            Assert.Equal(false, Get("ScreenShot.Clipboard"));

            using (Control p = NewPage("ScreenShotPage"))
            {
                Find<TextBox>(p, "textBoxLocation").Text = Path.Combine(Folder, "missing");
                Assert.True(((IOptionsPage)p).HasErrors());
            }
        }

        [Fact]
        public void ScreenShotPageResetShowsStoredOutputs()
        {
            Set("ScreenShot.Clipboard", true);
            Set("ScreenShot.SaveFile", false);
            using (Control p = NewPage("ScreenShotPage"))
            {
                // The store changes after the page was built, so only a second Reset makes the
                // boxes follow it.
                Set("ScreenShot.Clipboard", false);
                Set("ScreenShot.SaveFile", true);
                ((IOptionsPage)p).Reset();
                Assert.False(Find<CheckBox>(p, "checkBoxClipboard").Checked);
                Assert.True(Find<CheckBox>(p, "checkBoxFile").Checked);

                ((IOptionsPage)p).SetDefault();
                Assert.True(Find<CheckBox>(p, "checkBoxClipboard").Checked);
                Assert.False(Find<CheckBox>(p, "checkBoxFile").Checked);
            }
        }

        [Fact]
        public void StereoPageDefaultsAreApplied()
        {
            RoundTrip("StereoOptionsPage", p => Find<CheckBox>(p, "checkBoxRiftMirror").Checked = false,
                "Graphics.Rift.Mirror", false, p => Find<CheckBox>(p, "checkBoxRiftMirror").Checked);

            // Quality is moved away from its default, which "Defaults" brings back to 100.
            Set("Graphics.Rift.Quality", 60);
            InDialog("StereoOptionsPage", p => { }, "Defaults", "OK");
            Assert.Equal(100, Get("Graphics.Rift.Quality"));
            Assert.Equal(true, Get("Graphics.Rift.Mirror"));
        }

        [Fact]
        public void SynchronizationPageChecksModuleNames()
        {
            RoundTrip("SynchronizationPage", p => Find<TextBox>(p, "textBoxPathLocation").Text = "PathModule",
                "SyncDataPath.ModuleName", "PathModule", p => Find<TextBox>(p, "textBoxPathLocation").Text);

            InDialog("SynchronizationPage", p =>
            {
                // A module name that starts with a digit makes the page report errors. After OK
                // the store keeps "Module1".
                Find<TextBox>(p, "textBoxTargetsLocation").Text = "1Targets";
                Assert.True(((IOptionsPage)p).HasErrors());
                TestHost.Answer(DialogResult.OK); // "has errors"
            }, "OK");
            Assert.Equal("Module1", Get("SyncDataTarget.ModuleName"));
        }
    }
}
