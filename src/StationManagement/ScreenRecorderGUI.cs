/*
 * Wires six command bar buttons to handlers that start, stop and play screen recordings and open
 * the recorder options page, and keeps the ScreenRecorder settings in step with the
 * RobotStudio.Recorder option section. A recording starts from one of three commands: the whole
 * main window, the active graphics document, or a simulation. Each start command saves UI state
 * into the static fields before calling ScreenRecorder.Start. StopRecording is the one path that
 * stops the recorder, restores that state, remembers the output folder and logs the result.
 * Simulation recordings get their frames from Simulator.Tick and end when the simulation stops,
 * and Register must run first because it attaches every handler and applies the initial options.
 */
using System;
using System.IO;
using System.Diagnostics;
using ValleTia.StudioAppFramework;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio.Environment;

namespace ValleTia.StationManagement
{
    public static class ScreenRecorderGUI
    {
        /// <summary>
        /// Path of the file being recorded or last recorded; Play opens it, and the encoder-failure
        /// handler empties it after deleting the file.
        /// </summary>
        static string currentFile;
        /// <summary>
        /// Value of the graphic control's ShowButtons before a recording hid the buttons, put back
        /// by StopRecording.
        /// </summary>
        static bool showButtons;
        /// <summary>
        /// Value of UIEnvironment.ShowScreenTips saved by each start command and restored by
        /// StopRecording.
        /// </summary>
        static bool showScreenTips;
        /// <summary>
        /// Graphic control whose buttons were hidden for the current recording; null when there is
        /// none, which tells StopRecording to skip restoring buttons.
        /// </summary>
        static GraphicControl graphicControl = null;
        /// <summary>
        /// True while a simulation recording is active; it gates Simulator_Tick and
        /// Simulator_StateChanged and is cleared by StopRecording.
        /// </summary>
        static bool m_recordSimulation;
        /// <summary>
        /// Size of the active graphic control, rounded down to multiples of four when a simulation
        /// recording starts.
        /// </summary>
        static System.Drawing.Size m_recordSimulationSize;

        #region -- Register methods --
        
        /// <summary>
        /// Call this once: every handler is attached with +=, so a second call would attach each
        /// one again. InitOptions runs after the SectionChanged subscription, so ScreenRecorder
        /// holds its settings before the UpdateCommandUI handlers test Compression.
        /// </summary>
        public static void Register()
        {
            CommandBarButton appStartButton = CommandBarButton.FromID("FileCaptureAppStart");
            appStartButton.UpdateCommandUI += new UpdateCommandUIEventHandler(appStart_UpdateCommandUI);
            appStartButton.ExecuteCommand += new ExecuteCommandEventHandler(appStart_ExecuteCommand);

            CommandBarButton docStartButton = CommandBarButton.FromID("FileCaptureDocStart");
            docStartButton.UpdateCommandUI += new UpdateCommandUIEventHandler(docStart_UpdateCommandUI);
            docStartButton.ExecuteCommand += new ExecuteCommandEventHandler(docStart_ExecuteCommand);

            CommandBarButton stopButton = CommandBarButton.FromID("FileCaptureStop");
            stopButton.UpdateCommandUI += new UpdateCommandUIEventHandler(stop_UpdateCommandUI);
            stopButton.ExecuteCommand += new ExecuteCommandEventHandler(stop_ExecuteCommand);

            CommandBarButton playButton = CommandBarButton.FromID("FileCapturePlay");
            playButton.UpdateCommandUI += new UpdateCommandUIEventHandler(play_UpdateCommandUI);
            playButton.ExecuteCommand += new ExecuteCommandEventHandler(play_ExecuteCommand);

            CommandBarButton recordSimulationButton = CommandBarButton.FromID("FileCaptureSimulation");
            recordSimulationButton.UpdateCommandUI += new UpdateCommandUIEventHandler(recSim_UpdateCommandUI);
            recordSimulationButton.ExecuteCommand += new ExecuteCommandEventHandler(recSim_ExecuteCommand);

            CommandBarButton settingsButton = CommandBarButton.FromID("OptionsScreenRecorder");
            settingsButton.UpdateCommandUI += new UpdateCommandUIEventHandler(settings_UpdateCommandUI);
            settingsButton.ExecuteCommand += new ExecuteCommandEventHandler(settings_ExecuteCommand);

            ABB.Robotics.RobotStudio.Options.SectionChanged += new SectionChangedEventHandler(Options_SectionChanged);
            InitOptions();

            ScreenRecorder.EncoderException += new ABB.Robotics.RobotStudio.ExceptionEventHandler(ScreenRecorder_EncoderException);
            Simulator.StateChanged += new EventHandler(Simulator_StateChanged);
            Simulator.Tick += new EventHandler(Simulator_Tick);
        }

        /// <summary>
        /// On an encoder failure the partial output is deleted, and any error from File.Delete is
        /// ignored. currentFile is then emptied, so Play's File.Exists check disables that button.
        /// </summary>
        static void ScreenRecorder_EncoderException(object sender, ExceptionEventArgs e)
        {
            ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(Resources.RecorderFailed, e.Exception);
            try
            {
                File.Delete(currentFile);
            }
            catch
            {
            }
            currentFile = string.Empty;
        }

        /// <summary>
        /// Ends a simulation recording once the simulator reports Stopping, using the same
        /// StopRecording path as the Stop button; other state changes, and recordings that are not
        /// simulation recordings, are ignored.
        /// </summary>
        static void Simulator_StateChanged(object sender, EventArgs e)
        {
            if (!m_recordSimulation)
                return;
            if (Simulator.State == SimulationState.Stopping)
            {
                if (ScreenRecorder.State != RecorderState.Stopped && m_recordSimulation)
                    StopRecording();
            }
        }

        /// <summary>
        /// Adds one frame per simulator tick, so a simulation recording's frames follow simulation
        /// steps. A tick adds nothing while the recorder is in any state other than Running.
        /// </summary>
        static void Simulator_Tick(object sender, EventArgs e)
        {
            if (!m_recordSimulation)
                return;
            if (ScreenRecorder.State != RecorderState.Running)
                return;
            ScreenRecorder.AddFrame();
        }

        /// <summary>
        /// A change to the recorder options first stops any recording in progress. Only then are
        /// the new frame rate, size and format values applied.
        /// </summary>
        static void Options_SectionChanged(object sender, SectionChangedEventArgs e)
        {
            if (e.Section == "RobotStudio.Recorder")
            {
                if (ScreenRecorder.State != RecorderState.Stopped)
                    StopRecording();
                InitOptions();
            }
        }

        /// <summary>
        /// Copies the Recorder options onto the static ScreenRecorder properties; it runs at
        /// registration and again on each change to that options section.
        /// </summary>
        public static void InitOptions()
        {
            ABB.Robotics.RobotStudio.ScreenRecorder.FrameRate = (int)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Recorder.FrameRate");

            //if resolution limit is turned on fetch resolution, otherwise turn off
            if ((bool)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Recorder.LimitResolution"))
            {
                ABB.Robotics.RobotStudio.ScreenRecorder.MaxWidth = (int)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Recorder.MaxWidth");
                ABB.Robotics.RobotStudio.ScreenRecorder.MaxHeight = (int)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Recorder.MaxHeight");
            }
            else
            {
                ABB.Robotics.RobotStudio.ScreenRecorder.MaxWidth = 0;
                ABB.Robotics.RobotStudio.ScreenRecorder.MaxHeight = 0;
            }

            string format = (string)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Recorder.FileFormat");
            // An empty stored format falls back to Wmv and is written back, so the option holds a
            // parseable value from then on.
            if (string.IsNullOrEmpty(format))
            {
                format = "Wmv";
                ABB.Robotics.RobotStudio.Options.SetValue("RobotStudio", "Recorder.FileFormat", format);
            }

            // Enum.Parse throws ArgumentException when the stored text names no
            // ScreenRecorderFileFormat member.
            ABB.Robotics.RobotStudio.ScreenRecorder.FileFormat = (ABB.Robotics.RobotStudio.ScreenRecorderFileFormat)Enum.Parse(typeof(ABB.Robotics.RobotStudio.ScreenRecorderFileFormat), format);
            ABB.Robotics.RobotStudio.ScreenRecorder.Compression = (string)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Recorder.Compression");
            if (ScreenRecorder.FileFormat == ScreenRecorderFileFormat.Avi)
            {
                // AVI no longer supported, select WMV
                ScreenRecorder.FileFormat = ScreenRecorderFileFormat.Wmv;
                ScreenRecorder.Compression = "WMV3"; // Force WMV3 codec
            }

            ABB.Robotics.RobotStudio.ScreenRecorder.StartTime = (double)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Recorder.StartTime");
            ABB.Robotics.RobotStudio.ScreenRecorder.StopTime = (double)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Recorder.StopTime");
            ABB.Robotics.RobotStudio.ScreenRecorder.IncludeMouseCursor = (bool)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Recorder.IncludeMouseCursor");

            // An empty compression string is filled with WMV3 only for Wmv; for any other format
            // it stays empty, and the value is written back in both cases. The start buttons
            // require a non-empty Compression, so an empty value leaves them disabled.
            if (string.IsNullOrEmpty(ScreenRecorder.Compression))
            {
                if(ScreenRecorder.FileFormat == ScreenRecorderFileFormat.Wmv)
                    ScreenRecorder.Compression = "WMV3";
                Options.SetValue("RobotStudio", "Recorder.Compression", ScreenRecorder.Compression);
            }
        }
        #endregion

        #region -- UIEvents methods --
        
        #region -- Simulation recording --

        /// <summary>
        /// Simulation recording is offered only when the recorder is enabled and stopped, a codec
        /// is set and a project is open; the check mark shows whether a simulation recording is
        /// active.
        /// </summary>
        static void recSim_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = ScreenRecorder.Enabled && !string.IsNullOrEmpty(ScreenRecorder.Compression) && ScreenRecorder.State == RecorderState.Stopped && Project.ActiveProject != null;
            e.Checked = m_recordSimulation;
        }

        static void recSim_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            m_recordSimulation = true; // OnTick/OnState will now add frames

            // Screen tips and the view's own buttons are hidden for the recording, and both
            // previous values go into the static fields for StopRecording.
            showScreenTips = UIEnvironment.ShowScreenTips;
            UIEnvironment.ShowScreenTips = false;

            graphicControl = GraphicControl.ActiveGraphicControl;
            showButtons = graphicControl.ShowButtons;
            graphicControl.ShowButtons = false;

            m_recordSimulationSize = graphicControl.Size;
            // Rounds each dimension down to a multiple of four; for example, 1023 x 770 becomes
            // 1020 x 768.
            m_recordSimulationSize.Width -= m_recordSimulationSize.Width %4;
            m_recordSimulationSize.Height -= m_recordSimulationSize.Height %4;

            // The frame rate comes from the simulator resolution through a truncating cast: a
            // Resolution of 40 gives 25, and 30 gives 33. The mouse cursor is left out whatever
            // the option says.
            ScreenRecorder.FrameRate = (int)(1000d / Simulator.Resolution);
            ScreenRecorder.IncludeMouseCursor = false;

            currentFile = CreateFileName();
            // The third argument is false here, while both window recordings pass true; this
            // recording's frames are added by Simulator_Tick.
            ScreenRecorder.Start(currentFile, graphicControl.Handle, false);
        }
        #endregion

        #region -- Options method --

        static void settings_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = true;
        }

        /// <summary>
        /// Opens the options dialog on the page whose id is ScreenRecorder.
        /// </summary>
        static void settings_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            UIEnvironment.ApplicationMenu.LaunchOptionsPage("ScreenRecorder");
        }
        #endregion

        #region -- File menu buttons --

        /// <summary>
        /// Whole-window recording needs only an enabled, stopped recorder and a non-empty codec.
        /// </summary>
        static void appStart_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = ScreenRecorder.Enabled && !string.IsNullOrEmpty(ScreenRecorder.Compression) &&
                ScreenRecorder.State == RecorderState.Stopped;
        }

        /// <summary>
        /// Screen tips are saved but not hidden here, so StopRecording puts back the same value.
        /// Cursor and frame rate are read again from the options because a simulation recording
        /// overwrites both on the static recorder.
        /// </summary>
        static void appStart_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            showScreenTips = UIEnvironment.ShowScreenTips;
            currentFile = CreateFileName();
            ScreenRecorder.IncludeMouseCursor = (bool)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Recorder.IncludeMouseCursor");
            ScreenRecorder.FrameRate = (int)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Recorder.FrameRate");
            ScreenRecorder.Start(currentFile, UIEnvironment.MainWindow.Handle, true);
        }

        /// <summary>
        /// Document recording also requires the active document window to host a GraphicControl.
        /// </summary>
        static void docStart_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            e.Enabled = ScreenRecorder.Enabled && !string.IsNullOrEmpty(ScreenRecorder.Compression) &&
                ScreenRecorder.State == RecorderState.Stopped &&
                DocumentWindow.ActiveDocumentWindow != null &&
                DocumentWindow.ActiveDocumentWindow.Control is GraphicControl;
        }

        static void docStart_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            // Hides screen tips, the view's buttons and the full-screen button during the
            // recording. StopRecording shows the buttons and the full-screen button again only
            // when graphicControl is set.
            showScreenTips = UIEnvironment.ShowScreenTips;
            UIEnvironment.ShowScreenTips = false; 

            DocumentWindow w = DocumentWindow.ActiveDocumentWindow;
            if (w.Control is GraphicControl)
            {
                graphicControl = (GraphicControl)w.Control;
                showButtons = graphicControl.ShowButtons;
                graphicControl.ShowButtons = false;
                StudioAppFrameworkHost.ShowFullScreenButton(false);
            }

            currentFile = CreateFileName();
            ScreenRecorder.IncludeMouseCursor = (bool)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Recorder.IncludeMouseCursor");
            ScreenRecorder.FrameRate = (int)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Recorder.FrameRate");
            // Only the document's control is recorded, through its handle, not the whole main
            // window.
            ScreenRecorder.Start(currentFile, w.Control.Handle, true);
		}
       
        /// <summary>
        /// Builds the name from the FileName option plus the month and day, with no zero padding.
        /// For a name of Clip this gives Clip M-D.wmv, then Clip M-D_1.wmv, Clip M-D_2.wmv and so
        /// on, until no file with that name exists. The extension is mp4 for MP4 and wmv for any
        /// other format, and the FileLocation folder is created if it is missing.
        /// </summary>
        static string CreateFileName()
        {
            string format = ScreenRecorder.FileFormat == ScreenRecorderFileFormat.MP4 ? "mp4" : "wmv";
            string folder = (string)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Recorder.FileLocation");

            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            string name = (string)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Recorder.FileName");
            string day = DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString();
            string file = Path.Combine(folder, name + " " + day + "." + format);
            for (int i = 1; File.Exists(file); i++)
                file = Path.Combine(folder, name + " " + day + "_" + i.ToString() + "." + format);

            return file;
        }

        static void stop_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            // Stop is enabled in every recorder state except Stopped.
            e.Enabled = ScreenRecorder.State != RecorderState.Stopped;
        }

        static void stop_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            StopRecording();
        }

        /// <summary>
        /// Shared stop path for the Stop button, an options change and a stopping simulation. The
        /// recorder is stopped first, then the hidden buttons and screen tips are restored, the
        /// file's folder is saved as the next FileLocation, and the outcome is logged.
        /// </summary>
        static void StopRecording()
        {
            ScreenRecorder.Stop();
            if (graphicControl != null)
            {
                graphicControl.ShowButtons = showButtons;
                graphicControl = null;
                StudioAppFrameworkHost.ShowFullScreenButton(true);
            }
            // Every start saves showScreenTips, so this restores the value from before recording.
            UIEnvironment.ShowScreenTips = showScreenTips;

            // Cleared here so later simulator ticks and state changes no longer touch the
            // recorder.
            m_recordSimulation = false;
            ABB.Robotics.RobotStudio.Options.SetValue("RobotStudio", "Recorder.FileLocation", Path.GetDirectoryName(currentFile));
            
            if (ScreenRecorder.TotalFrames > 0)
            {
                // A local copy is captured because currentFile is static and is replaced by the
                // next recording, while the log message can still be clicked later.
                string path = currentFile;
                LogMessage msg = new LogMessage(string.Format(Resources.RecorderCreated, currentFile));
                msg.MessageActivated += delegate(object s, LogMessageActivatedEventArgs e)
                {
                    // Opens Windows Explorer with the new file selected.
                    Process.Start("explorer.exe", string.Format("/select,\"{0}\"", path));
                    e.Handled = true;
                };

                Logger.AddMessage(msg);


                // Integer percentage of dropped frames: 30 dropped out of 100 gives 30, which is
                // above 25 and adds the lower-frame-rate hint. 1 out of 300 gives 0, yet a message
                // is still logged because DroppedFrames is above zero.
                long dropped = ScreenRecorder.TotalFrames > 0 ? 100 * ScreenRecorder.DroppedFrames / ScreenRecorder.TotalFrames : 0;
                string droppedMsgStr = string.Format(Resources.RecorderDroppedFrames, dropped);
                if (dropped > 25)
                    droppedMsgStr += " " + Resources.RecorderLowerFrameRate;
                if (ScreenRecorder.DroppedFrames > 0)
                    Logger.AddMessage(droppedMsgStr);

                Trace.WriteLine("ScreenRecorder total frames: " + ScreenRecorder.TotalFrames);
                Trace.WriteLine("ScreenRecorder dropped frames: " + ScreenRecorder.DroppedFrames);
                Trace.WriteLine("ScreenRecorder time: " + ScreenRecorder.CurrentTime);

            }
            else
            {	Logger.AddMessage(Resources.RecorderNoFrames);
                // With no frames recorded, the file is removed if it exists, and any delete error
                // is swallowed.
                try
                {
                    // delete the unused movie file
                    if (File.Exists(currentFile))
                        File.Delete(currentFile);
                }
                catch
                {
                }
            }
        }

        static void play_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            // Play needs a stopped recorder and an existing last file; after an encoder failure
            // currentFile is empty, so this stays disabled.
            e.Enabled = ScreenRecorder.State == RecorderState.Stopped && File.Exists(currentFile);
        }

        static void play_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            try
            {
                // Passes the file to the shell, which opens it in the application associated with
                // its extension; any exception is caught and logged.
                Process.Start(currentFile);
            }
            catch (Exception ex)
            {
                ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex, false);
            }
        }
        #endregion
        #endregion
    }
}
