/*
 * Provides the shared fixture for the file command tests and a first set of tests for opening,
 * closing and autosaving stations. Each test instance starts the program host, makes a unique temp
 * folder, points three appSettings of the running configuration at it, and drops cached user
 * settings. Dispose closes any station without a prompt, checks that every queued dialog answer
 * was used, and restores the settings and the folder. Helpers answer message boxes and file
 * dialogs by walking their control trees, look up resource texts so assertions follow the string
 * tables, and reach non-public members by reflection.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using ValleTia.FileCommands;
using Xunit;

namespace ValleTia.Tests
{
    /// <summary>
    /// Shared set-up of the file command tests: the program started, the user folders, settings
    /// and installed libraries redirected into a temp folder, and no station left open.
    /// </summary>
    public abstract class FileCommandsTestBase : IDisposable
    {
        /// <summary>
        /// These keys are pointed into the temp folder for each test and restored from
        /// _savedSettings on Dispose.
        /// </summary>
        static readonly string[] RedirectedSettings = { "UserDirectory", "UserSettingsDirectory", "LibraryDirectory" };
        /// <summary>
        /// Original value of each redirected key, null when it was unset. SetSetting with null then
        /// leaves the key unset again.
        /// </summary>
        readonly Dictionary<string, string> _savedSettings = new Dictionary<string, string>();
        protected readonly string Dir;

        protected FileCommandsTestBase()
        {
            TestHost.Start();
            // The GUID keeps each test's files apart, even when folders from earlier runs remain.
            Dir = Path.Combine(Path.GetTempPath(), "vt-files-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            foreach (string key in RedirectedSettings)
            {
                _savedSettings[key] = ConfigurationManager.AppSettings[key];
                SetSetting(key, Path.Combine(Dir, key));
            }
            // Cleared after the redirection so user settings are next read from the new folder.
            ResetUserSettings();
            Solution.ActiveSolutionFolder = null;
            Logger.Clear();
        }

        public virtual void Dispose()
        {
            try
            {
                if (Station.ActiveStation != null)
                    Station.ActiveStation.IsDirty = false;
                FileCommandServices.CloseStation();
                Selection.SelectedObjects.Clear();
                Solution.ActiveSolutionFolder = null;
                // Fails the test when a queued answer was never used, meaning a dialog the test
                // expected did not appear.
                TestHost.AssertAllAnswered();
            }
            finally
            {
                // Runs in finally so settings are restored even when closing or the answer check
                // throws.
                foreach (var pair in _savedSettings)
                    SetSetting(pair.Key, pair.Value);
                ResetUserSettings();
                // Only IOException is ignored, such as a file still in use. The folder then stays
                // in the temp directory.
                try { Directory.Delete(Dir, true); } catch (IOException) { }
            }
        }

        /// <summary>Sets an appSetting of the running program (the loaded configuration, not its file).</summary>
        static void SetSetting(string key, string value)
        {
            // Reading a key first makes ConfigurationManager load its configuration, so the
            // private configSystem and cfg fields read below are set.
            string unused = ConfigurationManager.AppSettings[key];
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var config = (Configuration)system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
            // Removing first leaves a single value for the key, and null leaves it absent.
            config.AppSettings.Settings.Remove(key);
            if (value != null)
                config.AppSettings.Settings.Add(key, value);
        }

        /// <summary>The user settings are read again from the (redirected) settings folder.</summary>
        static void ResetUserSettings()
        {
            Type t = typeof(FileCommandServices).Assembly.GetType("ValleTia.GUISupport.UserSettings");
            t.GetField("s_values", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        protected static string[] RecentList()
        {
            // Reads the most-recently-used list stored under Project, newest entry first as the
            // tests expect.
            return ValleTia.GUISupport.AppConfiguration.GetMRUList("Project");
        }

        /// <summary>Saves a station holding one part (with one body) and returns its file; nothing stays open.</summary>
        protected string MakeStation(string name, string folder = null, Action<Station> fill = null)
        {
            // Defaults to the test folder. Any missing folder is created.
            folder = folder ?? Dir;
            Directory.CreateDirectory(folder);
            var stn = new Station { Name = name };
            var part = new Part { Name = "Box" };
            // The body gives the part geometry, which open tests check through HasGeometry.
            part.Bodies.Add(new Body { Name = "Body1" });
            stn.GraphicComponents.Add(part);
            fill?.Invoke(stn);
            string file = Path.Combine(folder, name + ".rsstn");
            stn.SaveAs(file);
            stn.Close();
            return file;
        }

        /// <summary>Saves a library of one part under <paramref name="file"/>.</summary>
        protected static string MakeLibrary(string file, string partName = "LibPart")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var part = new Part { Name = partName };
            part.Bodies.Add(new Body { Name = "B" });
            // The part's definition becomes a library, which is saved under file with the given
            // part name.
            GraphicComponentLibrary lib = part.MoveDefinitionToLibrary();
            lib.SaveAs(file);
            return file;
        }

        protected static void Execute(string id)
        {
            // Runs the command behind the button with this ID. Answers to any dialogs it shows
            // must be queued before calling this.
            CommandBarButton.FromID(id).Execute();
        }

        protected static void Select(ProjectObject obj)
        {
            // Clearing first makes obj the only selected object.
            Selection.SelectedObjects.Clear();
            Selection.SelectedObjects.Add(obj);
        }

        protected static IEnumerable<Control> All(Control c)
        {
            // Depth first: each control comes before its descendants. The control passed in is not
            // itself yielded.
            foreach (Control child in c.Controls)
            {
                yield return child;
                foreach (Control d in All(child))
                    yield return d;
            }
        }

        /// <summary>The controls a file dialog shows below its own ones (ShellFileDialog's extra controls).</summary>
        protected static IEnumerable<Control> Extra(Form f)
        {
            // Finds the single dialogControls container and returns everything below it. Single
            // throws if there is none or more than one.
            return All(All(f).Single(c => c.Name == "dialogControls"));
        }

        /// <summary>The message a dialog shows (a message box's text or the labels of a form).</summary>
        protected static string TextOf(Form f)
        {
            // The private field is tried first. When the form's type has no such field, label
            // texts are joined with a newline in control-tree order.
            FieldInfo fi = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            if (fi != null)
                return (string)fi.GetValue(f);
            return string.Join("\n", All(f).OfType<Label>().Select(l => l.Text));
        }

        protected static void Click(Form f, string text)
        {
            // Ampersands are stripped so a button with a mnemonic such as &OK matches OK. The
            // first match wins.
            All(f).OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();
        }

        /// <summary>Answers the next message box: records its text, then closes it with the result.</summary>
        protected static void AnswerMessage(DialogResult result, List<string> texts)
        {
            TestHost.Answer(f =>
            {
                texts.Add(TextOf(f));
                // Setting DialogResult on a modal form closes it with that result.
                f.DialogResult = result;
            });
        }

        /// <summary>
        /// Answers the next file dialog: records the file name it proposes, lets <paramref name="extra"/>
        /// set the extra controls, then enters <paramref name="path"/> and confirms.
        /// </summary>
        protected static void AnswerFileDialog(string path, List<string> proposed = null, Action<Form> extra = null)
        {
            TestHost.Answer(f =>
            {
                // The file name box is the first drop-down-style combo box. Its text before
                // editing is the name the dialog proposed.
                ComboBox name = All(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                proposed?.Add(name.Text);
                if (extra != null)
                {
                    // The extra controls join the dialog once it is idle.
                    var wait = System.Diagnostics.Stopwatch.StartNew();
                    // Waits at most three seconds while pumping messages. extra runs even if the
                    // container never appeared, and Extra then throws.
                    while (!All(f).Any(c => c.Name == "dialogControls") && wait.ElapsedMilliseconds < 3000)
                        Application.DoEvents();
                    extra(f);
                }
                name.Text = path;
                // Clicked after this answer returns, so a question the click raises can be answered too.
                Button confirm = All(f).OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save");
                f.BeginInvoke(new Action(confirm.PerformClick));
            });
        }

        protected static void SetOption(string category, string key, object value)
        {
            Options.SetValue(category, key, value);
        }

        static readonly System.Resources.ResourceManager FileRes = new System.Resources.ResourceManager(
            "ValleTia.StationManagement.FileCommands.FileCommandsRes", typeof(FileCommandServices).Assembly);
        static readonly System.Resources.ResourceManager StationResources = new System.Resources.ResourceManager(
            "ValleTia.StationManagement.Resources", typeof(FileCommandServices).Assembly);

        /// <summary>A text of the file commands' string table.</summary>
        protected static string Res(string key)
        {
            // Throws for an unknown key, so a misspelt key fails the test instead of comparing
            // against null.
            return FileRes.GetString(key) ?? throw new KeyNotFoundException(key);
        }

        protected static string StationRes(string key)
        {
            return StationResources.GetString(key) ?? throw new KeyNotFoundException(key);
        }

        protected static string[] LogTexts()
        {
            return Logger.Messages.Select(m => m.Text).ToArray();
        }

        protected static object CallInternal(Type type, string method, params object[] args)
        {
            // Finds only non-public static methods. A wrong name makes GetMethod return null and
            // Invoke throw.
            return type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }
    }

    public class FileCommandsTests : FileCommandsTestBase
    {
        [Fact]
        public void OpenCommandOpensChosenStationShowsItsNameAndAddsItToRecentList()
        {
            // A file with the station extension but plain-text content must be refused with the
            // not-a-station message and leave no station open.
            string notStation = Path.Combine(Dir, "Notes.rsstn");
            File.WriteAllText(notStation, "not a station");
            var texts = new List<string>();
            AnswerFileDialog(notStation);
            AnswerMessage(DialogResult.OK, texts);

            Execute("FileOpen");

            Assert.Equal(new[] { Res("OPEN_STATION_ERROR_NOT_STATION_FILE") }, texts);
            Assert.Null(Station.ActiveStation);
            string file = MakeStation("Cell");
            AnswerFileDialog(file);

            Execute("FileOpen");

            Assert.Equal("Cell", Station.ActiveStation.Name);
            Assert.Equal(file, Station.ActiveStation.FileName);
            Assert.True(Station.ActiveStation.GraphicComponents.OfType<Part>().Single().HasGeometry);
            // Start is called again to reach the main form. Its title is expected to begin with
            // the station name.
            Assert.StartsWith("Cell", TestHost.Start().Text);
            Assert.Equal(file, RecentList().First());
        }

        [Fact]
        public void OpenWithLoadGeometryClearedLoadsPartsWithoutGeometry()
        {
            string file = MakeStation("NoGeo");
            // Unticking the LoadGeometry box among the extra controls opens the part without
            // geometry.
            AnswerFileDialog(file, null, f => Extra(f).OfType<CheckBox>().Single(c => c.Text == ValleTia.GUISupport.Strings.LoadGeometry).Checked = false);

            Execute("FileOpen");

            Assert.Equal("NoGeo", Station.ActiveStation.Name);
            Assert.False(Station.ActiveStation.GraphicComponents.OfType<Part>().Single().HasGeometry);
        }

        [Fact]
        public void OpenSolutionOpensItsOnlyStationAndRefusesOneWithout()
        {
            string empty = Path.Combine(Dir, "Empty");
            // A solution created with no station makes OpenSolution show one message and open
            // nothing.
            Solution.Create(empty, "Empty");
            var texts = new List<string>();
            AnswerMessage(DialogResult.OK, texts);

            FileCommandServices.OpenSolution(Path.Combine(empty, "Empty.rssln"), true);

            Assert.Null(Station.ActiveStation);
            Assert.Equal(new[] { StationRes("SolutionContainsNoStation") }, texts);

            string sln = Solution.Create(Path.Combine(Dir, "One"), "One");
            string stationFile = MakeStation("Only", Path.Combine(Dir, "One", "Stations"));
            // Reset after Solution.Create so the check below shows that OpenSolution set the
            // folder itself.
            Solution.ActiveSolutionFolder = null;

            FileCommandServices.OpenSolution(sln, true);

            Assert.Equal(stationFile, Station.ActiveStation.FileName);
            Assert.Equal(Path.Combine(Dir, "One"), Solution.ActiveSolutionFolder);
        }

        [Fact]
        public void CloseAsksToSaveDirtyStationCancelKeepsItNoClosesIt()
        {
            FileCommandServices.OpenStation(MakeStation("Dirty"), true);
            Station stn = Station.ActiveStation;
            stn.IsDirty = true;
            var texts = new List<string>();
            // Cancel on the dirty question keeps the same station object. The second attempt's No
            // closes it unsaved, and both attempts show the same question.
            AnswerMessage(DialogResult.Cancel, texts);

            Execute("FileClose");

            Assert.Same(stn, Station.ActiveStation);
            AnswerMessage(DialogResult.No, texts);

            Execute("FileClose");

            Assert.Null(Station.ActiveStation);
            Assert.Equal(2, texts.Count);
            Assert.All(texts, t => Assert.Equal(Res("CLOSE_WHILE_STATION_IS_DIRTY_MESSAGE"), t));
            Assert.Contains(Res("CLOSE_STATION_SUCCESS"), LogTexts());
        }

        [Fact]
        public void AutosaveWritesActiveStationOnIdleOnceIntervalHasPassed()
        {
            string file = MakeStation("Auto");
            FileCommandServices.OpenStation(file, true);
            Station.ActiveStation.GraphicComponents.Add(new Part { Name = "Added" });
            string autoSave = Project.GetAutoSaveFileName(file);
            try
            {
                // An interval of 0 counts as passed at once, so a single idle event triggers the
                // autosave.
                SetOption("RobotStudio", "Files.AutoSaveInterval", 0);
                SetOption("RobotStudio", "Files.AutoSaveEnabled", true);

                // RaiseIdle is non-public and is called by reflection to stand for the application
                // going idle.
                CallInternal(typeof(UIEnvironment), "RaiseIdle");

                Assert.True(File.Exists(autoSave));
                Assert.Contains("Added", File.ReadAllText(autoSave));
                Assert.Contains(Res("AUTOSAVE_COMPLETE"), LogTexts());
            }
            finally
            {
                // Both options are restored so autosave does not fire in later tests.
                SetOption("RobotStudio", "Files.AutoSaveEnabled", false);
                SetOption("RobotStudio", "Files.AutoSaveInterval", Options.GetDefaultValue("RobotStudio", "Files.AutoSaveInterval"));
            }
        }

        [Fact]
        public void NewerAutosaveDataIsOfferedOnOpenAndLoadedWhenAccepted()
        {
            string file = MakeStation("Crashed");
            string autoSave = Project.GetAutoSaveFileName(file);
            // A second station with the same name and an extra Unsaved part is built elsewhere and
            // moved to the autosave name. The station file is dated five minutes back so the
            // autosave is the newer one.
            MakeStation("Crashed", Path.Combine(Dir, "later"), s => s.GraphicComponents.Add(new Part { Name = "Unsaved" }));
            File.Move(Path.Combine(Dir, "later", "Crashed.rsstn"), autoSave);
            File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(-5));
            var texts = new List<string>();
            AnswerMessage(DialogResult.Yes, texts);

            FileCommandServices.OpenStation(file, true);

            Assert.Equal(new[] { Res("AUTOSAVE_LOAD") }, texts);
            Assert.Contains(Station.ActiveStation.GraphicComponents, c => c.Name == "Unsaved");
            // Accepted autosave data is not yet saved to the station file, so the station stays
            // dirty under its original file name.
            Assert.True(Station.ActiveStation.IsDirty);
            Assert.Equal(file, Station.ActiveStation.FileName);
        }

        [Fact]
        public void StationLockedByAnotherUserAsksAndOpensReadOnlyOnlyWhenConfirmed()
        {
            string file = MakeStation("Shared");
            // A .lock file beside the station marks it as held by another user. Cancel refuses the
            // open, OK opens it read-only, and the question names the station file.
            File.WriteAllText(file + ".lock", "someone@elsewhere:1");
            var texts = new List<string>();
            AnswerMessage(DialogResult.Cancel, texts);

            FileCommandServices.OpenStation(file, true);

            Assert.Null(Station.ActiveStation);
            AnswerMessage(DialogResult.OK, texts);

            FileCommandServices.OpenStation(file, true);

            Assert.True(Station.ActiveStation.ReadOnly);
            Assert.Equal(2, texts.Count);
            Assert.Contains("Shared.rsstn", texts[0]);
        }
    }
}
