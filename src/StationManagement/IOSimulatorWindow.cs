/*
 * Provides the "ControllerIOSimulator" command that opens a docked I/O simulator window for the
 * current controller or station. Init hooks the button: it is enabled only while the active
 * project is a Station, and running it picks a target and shows that target in a simulator window.
 * Windows are reused when one already shows the target or shows nothing yet. Each window closes
 * itself when the active project changes.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.Controller;

namespace ValleTia.StationManagement
{
	public class IOSimulatorWindow : ToolWindow
	{
		public override string HelpId
		{
			get { return "IOSimulatorWindow"; }
		}

		/// <summary>
		/// Shared across all instances and incremented before use, so the first window id is
		/// "IOSimulatorWindow1", the second "IOSimulatorWindow2", and so on.
		/// </summary>
		private static  int windowCount = 0;

		public IOSimulatorWindow()
			: base("IOSimulatorWindow" + (++windowCount), "I/O Simulator")
		{
			Control = new IOSimulator();
			Project.ActiveProjectChanged += Project_ActiveProjectChanged;
			this.Closed += IOSimulatorWindow_Closed;
		}
		
		/// <summary>
		/// Must run before the button has any behaviour, since the handlers are attached here.
		/// </summary>
		public static void Init()
		{
			CommandBarButton ioSimulatorButton = CommandBarButton.FromID("ControllerIOSimulator");
			ioSimulatorButton.UpdateCommandUI += cmd_UpdateCommandUI;
			ioSimulatorButton.ExecuteCommand += cmd_ExecuteCommand;
		}

		static void cmd_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			// enable commands only if a station is open
			e.Enabled = (Project.ActiveProject as Station) != null;
		}

		static void cmd_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
		{
			Station station = Station.ActiveStation;
			if (station == null)
				return;

			// Target order: a selected Station, else the selected controller, else the active
			// station. A controller in RcsOnlyMode is also replaced by the station.
			ProjectObject ctrl = Selection.SelectedObjects.SingleSelectedObject as Station;
			if (ctrl == null)
				ctrl = VcUtils.GetSelectedController();
			if(ctrl is RsIrc5Controller && (ctrl as RsIrc5Controller).SystemState == SystemState.RcsOnlyMode)
				ctrl = station;
			if (ctrl == null)
				ctrl = station;

			// -------------------------------
			// Code to use for having one instance showing the status of the selected controller
			// -------------------------------
			IOSimulatorWindow wnd = UIEnvironment.Windows.OfType<IOSimulatorWindow>()
				.Where(w => ((w.Control as IOSimulator).Controller == ctrl) || ((w.Control as IOSimulator).Controller == null))
				.FirstOrDefault();
			// wnd is null only when no open simulator window shows ctrl or is still unassigned, so
			// a new one is docked on the right.
			if (wnd == null)
			{
				wnd = new IOSimulatorWindow();
				UIEnvironment.Windows.AddDockedOrTabbed(wnd, DockStyle.Right);
			}
			wnd.AutoHide = false;
			wnd.Visible = true;
			wnd.VisibleLocked = true;
			wnd.SetSystem(ctrl);
			Window.ActiveWindow = wnd;
		}

		void IOSimulatorWindow_Closed(object sender, EventArgs e)
		{
			// Detaching from the static event keeps the closed window from being referenced and
			// closed again on later project changes.
			Project.ActiveProjectChanged -= Project_ActiveProjectChanged;
			this.Closed -= IOSimulatorWindow_Closed;
		}

		void Project_ActiveProjectChanged(object sender, EventArgs e)
		{
			this.Close();
		}

		void SetSystem(ProjectObject system)
		{
			(Control as IOSimulator).SetController(system);
		}
	}
}
