/*
 * Autosaves the active project during UI idle time once the configured interval has passed.
 * Initialize subscribes to option changes, reads the current settings and hooks the idle event.
 * Later changes to the "RobotStudio.Files" options section refresh the cached flag and interval.
 * Each idle tick compares the time since the last save with that interval. It skips the save when
 * there is no saved project file, a simulation is running or changing state, or an undo step is
 * open.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.StationManagement.FileCommands;
using System;
using System.Windows.Forms;

namespace ValleTia.FileCommands
{
	public class AutosaveHelper
	{
		internal static bool m_bAutosaveEnabled = false;
		internal static int m_nInterval = 0;
		private static DateTime m_lastTime = DateTime.Now;

		public static void Initialize()
		{
			Options.SectionChanged += new SectionChangedEventHandler(Options_SectionChanged);
			AutosaveHelper.GetOptions();
			UIEnvironment.Idle += new EventHandler(AutosaveHelper.UIEnvironment_Idle);
		}

		private static void Options_SectionChanged(object sender, SectionChangedEventArgs e)
		{
			if (e.Section == "RobotStudio.Files")
			{
				AutosaveHelper.GetOptions();
			}
		}

		private static void GetOptions()
		{
			AutosaveHelper.m_bAutosaveEnabled = (bool)Options.GetValue("RobotStudio", "Files.AutoSaveEnabled");
			AutosaveHelper.m_nInterval = Convert.ToInt32(Options.GetValue("RobotStudio", "Files.AutoSaveInterval"));
		}

		private static void UIEnvironment_Idle(object sender, EventArgs e)
		{
			if (!AutosaveHelper.m_bAutosaveEnabled)
				return;
			DateTime now = DateTime.Now;
			// With an interval of 5, a tick 4.9 minutes after the last save returns, while one at
			// 5.0 continues. An interval of 0 or less lets every idle tick past this check.
			if ((now - AutosaveHelper.m_lastTime).TotalMinutes < AutosaveHelper.m_nInterval)
				return;
			try
			{
				if (Project.ActiveProject == null)
					return;
				if (Project.ActiveProject.FileInfo == null)
					return;
				if (!Project.ActiveProject.FileInfo.Exists)
					return;
			}
			catch (Exception ex)
			{
				return;
			}
			switch (Simulator.State)
			{
				case SimulationState.Running:
				case SimulationState.Starting:
				case SimulationState.Stopping:
				    return;
			}
			if (Project.UndoContext.IsInUndoStep)
				return;
			Cursor current = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			UIEnvironment.StatusBar.Text = FileCommandsRes.AUTOSAVING;
			Win32.RedrawWindow(UIEnvironment.MainWindow.Handle, IntPtr.Zero, IntPtr.Zero, 384);
			if (Project.ActiveProject.AutoSave())
				ABB.Robotics.RobotStudio.Logger.AddMessage(new LogMessage(FileCommandsRes.AUTOSAVE_COMPLETE));
			UIEnvironment.StatusBar.Text = "";
			Cursor.Current = current;
			// The timestamp moves only after a save attempt, so skipped ticks keep retrying on
			// later idle events. It moves whether or not AutoSave returned true.
			AutosaveHelper.m_lastTime = now;
		}
	}
}
