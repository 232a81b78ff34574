/*
 * Drives the screen recorder through its command buttons and checks the files it writes. The
 * constructor registers the recorder once per process, points its file name and folder at a
 * per-test Videos folder through the option store, and reloads the options. Dispose stops any
 * recording that a failed test left running. Each test starts a recording, pumps the message loop
 * so frames get captured, stops it, and then parses the result with ReadFrames. Video rebuilds the
 * expected path from the file name, the month and day, and a numbering suffix.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ValleTia.StationManagement;
using Xunit;

namespace ValleTia.Tests
{
    /// <summary>The screen recorder commands, behind the licence: ScreenRecorderGUI.Register is called first.</summary>
    public class RecorderTests : OptionsTestBase
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this static flag limits Register to the
        /// first constructor run in the process.
        /// </summary>
        static bool s_registered;
        /// <summary>
        /// Month and day without zero padding, joined by a hyphen, as Video uses them in the
        /// expected file names; the value is taken when the instance is built.
        /// </summary>
        readonly string _day = DateTime.Now.Month + "-" + DateTime.Now.Day;

        public RecorderTests()
        {
            if (!s_registered)
            {
                ScreenRecorderGUI.Register();
                s_registered = true;
            }
            // Both options are written before InitOptions so that the recorder picks up the test's
            // name and folder. CreateDirectory also creates the folder when it is missing and
            // returns it, which gives its full path.
            Set("Recorder.FileName", "Clip");
            Set("Recorder.FileLocation", Directory.CreateDirectory(Path.Combine(Folder, "Videos")).FullName);
            ScreenRecorderGUI.InitOptions();
        }

        public override void Dispose()
        {
            // Stopping only when not already stopped leaves a finished recording alone and ends
            // one that an assertion interrupted, before the base class cleans up.
            if (ScreenRecorder.State != RecorderState.Stopped)
                ScreenRecorder.Stop();
            base.Dispose();
        }

        static CommandBarButton Command(string id)
        {
            return CommandBarButton.FromID(id);
        }

        /// <summary>
        /// Runs queued window messages for the given time, sleeping 5 ms between rounds instead of
        /// spinning. How many frames get captured depends on timing, so tests compare counts with
        /// the recorder or the tick count rather than a fixed number.
        /// </summary>
        static void Pump(int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            }
        }

        static int LogCount()
        {
            return Logger.Messages.Length;
        }

        /// <summary>
        /// Skips the messages that existed at the given count, so assertions see only what was
        /// logged after LogCount was taken.
        /// </summary>
        static string[] LogSince(int count)
        {
            return Logger.Messages.Skip(count).Select(m => m.Text).ToArray();
        }

        /// <summary>The frames of a recording: the header line, then each frame's PNG picture.</summary>
        static Bitmap[] ReadFrames(string file, out string header)
        {
            byte[] data = File.ReadAllBytes(file);
            int pos = 0;
            // Reads from pos to the next newline as ASCII and moves pos past it; when no newline
            // is left, IndexOf gives -1 and GetString throws.
            Func<string> line = () =>
            {
                int end = Array.IndexOf(data, (byte)'\n', pos);
                string text = Encoding.ASCII.GetString(data, pos, end - pos);
                pos = end + 1;
                return text;
            };
            header = line();
            var frames = new System.Collections.Generic.List<Bitmap>();
            while (pos < data.Length)
            {
                // The fourth space-separated field is the frame's byte length. A value of 1234
                // makes the next 1234 bytes one PNG picture, and pos then lands on the following
                // frame line.
                string[] parts = line().Split(' ');
                int length = int.Parse(parts[3]);
                frames.Add(new Bitmap(new MemoryStream(data, pos, length)));
                pos += length;
            }
            return frames.ToArray();
        }

        /// <summary>
        /// For suffix "_1" and extension "wmv" this gives Videos\Clip
        /// &lt;month&gt;-&lt;day&gt;_1.wmv under the test folder.
        /// </summary>
        string Video(string suffix, string extension)
        {
            return Path.Combine(Folder, "Videos", "Clip " + _day + suffix + "." + extension);
        }

        [Fact]
        public void RecordApplicationWritesPicturesOfMainWindow()
        {
            // The log count is taken before starting so the message naming the saved file is
            // searched for only among later messages.
            int log = LogCount();
            Command("FileCaptureAppStart").Execute();
            Assert.Equal(RecorderState.Running, ScreenRecorder.State);
            // Playback stays disabled while a recording runs and becomes available once a file
            // exists.
            Assert.False(Command("FileCapturePlay").QueryState().Enabled);
            Pump(400);
            Command("FileCaptureStop").Execute();

            Assert.Equal(RecorderState.Stopped, ScreenRecorder.State);
            string file = Video("", "mp4");
            Bitmap[] frames = ReadFrames(file, out string header);
            Assert.StartsWith("frames format=MP4 codec=H264", header);
            Assert.True(frames.Length > 0);
            // The file must hold every frame the recorder counted, and an application recording is
            // sized to the main window's client area.
            Assert.Equal(ScreenRecorder.TotalFrames, frames.Length);
            Assert.Equal(UIEnvironment.MainWindow.ClientSize, frames[0].Size);
            Assert.Contains(LogSince(log), t => t.Contains(file));
            // Recording must not rewrite the configured folder.
            Assert.Equal(Path.Combine(Folder, "Videos"), Get("Recorder.FileLocation"));
            Assert.True(Command("FileCapturePlay").QueryState().Enabled);
        }

        [Fact]
        public void RecordActiveViewHidesViewButtonsAndTips()
        {
            var view = new GraphicControl { Size = new Size(300, 200) };
            var window = new DocumentWindow("RecorderTestView", "View") { Control = view };
            UIEnvironment.Windows.Add(window);
            try
            {
                // The active document window decides which view FileCaptureDocStart records.
                DocumentWindow.ActiveDocumentWindow = window;
                UIEnvironment.ShowScreenTips = true;
                Command("FileCaptureDocStart").Execute();
                Assert.Equal(RecorderState.Running, ScreenRecorder.State);
                // While recording, the view's buttons and the screen tips are switched off;
                // stopping must switch both back on.
                Assert.False(view.ShowButtons);
                Assert.False(UIEnvironment.ShowScreenTips);
                Pump(300);
                Command("FileCaptureStop").Execute();

                Assert.True(view.ShowButtons);
                Assert.True(UIEnvironment.ShowScreenTips);
                // Frames of a view recording match the view's client size, not the main window's.
                Assert.Equal(view.ClientSize, ReadFrames(Video("", "mp4"), out _)[0].Size);
            }
            finally
            {
                // Closing in finally keeps a failed assertion from leaving the test window open
                // for later tests.
                window.Close();
            }
        }

        [Fact]
        public void RecordSimulationAddsOneFramePerTickAndStopsWithIt()
        {
            var view = new GraphicControl { Size = new Size(200, 100) };
            GraphicControl.ActiveGraphicControl = view;
            Project.ActiveProject = new Station();
            int ticks = 0;
            EventHandler count = (s, e) => ticks++;
            int log = LogCount();
            try
            {
                // The test expects a resolution of 40 to give 25 frames per second (25 = 1000 /
                // 40), one frame per simulation step.
                Simulator.Resolution = 40;
                Command("FileCaptureSimulation").Execute();
                // FileCaptureSimulation arms the recording, and its button shows as checked until
                // the simulation stops.
                Assert.True(Command("FileCaptureSimulation").QueryState().Checked);
                Assert.Equal(25, ScreenRecorder.FrameRate);
                // The counter is attached after arming, so ticks counts the same steps the
                // recorder sees.
                Simulator.Tick += count;
                Simulator.Start();
                Pump(500);
                Simulator.Stop();

                // Stopping the simulation also stops the recording and unchecks its button.
                Assert.Equal(RecorderState.Stopped, ScreenRecorder.State);
                Assert.False(Command("FileCaptureSimulation").QueryState().Checked);
                Assert.True(ticks > 0);
                // One frame per tick: the file holds exactly as many pictures as ticks were
                // raised.
                Assert.Equal(ticks, ReadFrames(Video("", "mp4"), out _).Length);
                // No frame was dropped, so no dropped-frames warning is logged.
                Assert.Equal(0, ScreenRecorder.DroppedFrames);
                Assert.DoesNotContain(LogSince(log), t => t.Contains("Dropped frames"));

                // A later recording of the application runs at the configured frame rate again.
                Command("FileCaptureAppStart").Execute();
                Assert.Equal(Get("Recorder.FrameRate"), ScreenRecorder.FrameRate);
                Command("FileCaptureStop").Execute();
            }
            finally
            {
                Simulator.Tick -= count;
                Simulator.Stop();
                Simulator.Resolution = Convert.ToDouble(Get("Simulator.Resolution"));
                Project.ActiveProject = null;
            }
        }

        [Fact]
        public void StopWithoutFramesLeavesNoFile()
        {
            var view = new GraphicControl();
            GraphicControl.ActiveGraphicControl = view;
            Project.ActiveProject = new Station();
            try
            {
                // Arming and stopping without a single tick records no frame, so no file is
                // written and playback stays disabled.
                Command("FileCaptureSimulation").Execute();
                Command("FileCaptureStop").Execute();
                Assert.False(File.Exists(Video("", "mp4")));
                Assert.False(Command("FileCapturePlay").QueryState().Enabled);
            }
            finally
            {
                Project.ActiveProject = null;
            }
        }

        [Fact]
        public void ApplicationRecordingRestoresScreenTips()
        {
            var view = new GraphicControl();
            var window = new DocumentWindow("RecorderTestView2", "View") { Control = view };
            UIEnvironment.Windows.Add(window);
            try
            {
                // A view recording first saves "tips on"; the application recording must restore its own value.
                DocumentWindow.ActiveDocumentWindow = window;
                UIEnvironment.ShowScreenTips = true;
                Command("FileCaptureDocStart").Execute();
                Command("FileCaptureStop").Execute();
                UIEnvironment.ShowScreenTips = false;
                Command("FileCaptureAppStart").Execute();
                Command("FileCaptureStop").Execute();
                Assert.False(UIEnvironment.ShowScreenTips);
            }
            finally
            {
                window.Close();
                // Tips are turned back on for the tests that follow.
                UIEnvironment.ShowScreenTips = true;
            }
        }

        [Fact]
        public void FileNamesAreNumberedWithinADay()
        {
            // Three recordings on one day: the first keeps the bare name and the next two get _1
            // and _2.
            for (int i = 0; i < 3; i++)
            {
                Command("FileCaptureAppStart").Execute();
                // One frame is added by hand so each stop writes a file; a recording with no
                // frames leaves none.
                ScreenRecorder.AddFrame();
                Command("FileCaptureStop").Execute();
            }
            Assert.True(File.Exists(Video("", "mp4")));
            Assert.True(File.Exists(Video("_1", "mp4")));
            Assert.True(File.Exists(Video("_2", "mp4")));
        }

        [Fact]
        public void LegacyAviSettingRecordsWmv3()
        {
            // Legacy settings are mapped when read: AVI with MJPG comes back as the Wmv format
            // with the WMV3 codec.
            Set("Recorder.Compression", "MJPG");
            Set("Recorder.FileFormat", "Avi");
            Assert.Equal(ScreenRecorderFileFormat.Wmv, ScreenRecorder.FileFormat);
            Assert.Equal("WMV3", ScreenRecorder.Compression);

            Command("FileCaptureAppStart").Execute();
            ScreenRecorder.AddFrame();
            Command("FileCaptureStop").Execute();
            // Only the header matters here, since it names the format and codec the file was
            // written with.
            ReadFrames(Video("", "wmv"), out string header);
            Assert.StartsWith("frames format=Wmv codec=WMV3", header);
        }

        [Fact]
        public void RecorderOptionsCommandOpensRecorderPage()
        {
            // The page is added for this test only and removed in finally, because StartupTests
            // checks the exact list of options pages.
            UIEnvironment.ApplicationMenu.OptionsPages.Add(typeof(RecorderPage));
            try
            {
                // The last argument opens the options dialog; the callback sets 30 fps and WMV on
                // the RecorderPage controls, and OK is given as the button to press.
                InDialog("RecorderPage", page =>
                {
                    Find<NumericUpDown>(page, "numericUpDownFPS").Value = 30;
                    Find<ComboBox>(page, "comboBoxFileFormat").SelectedItem = "WMV";
                }, new[] { "OK" }, () => Command("OptionsScreenRecorder").Execute());
            }
            finally
            {
                UIEnvironment.ApplicationMenu.OptionsPages.Remove(typeof(RecorderPage));
            }
            // Choosing WMV stores the long format name in the options and selects the WMV3 codec.
            Assert.Equal(30, ScreenRecorder.FrameRate);
            Assert.Equal("Windows_Media_Format", Get("Recorder.FileFormat"));
            Assert.Equal("WMV3", ScreenRecorder.Compression);

            // The stored format name gives the file its extension.
            Command("FileCaptureAppStart").Execute();
            ScreenRecorder.AddFrame();
            Command("FileCaptureStop").Execute();
            Assert.True(File.Exists(Video("", "wmv")));
        }
    }
}
