/*
 * Dialog page that creates an empty station when applied. It reports itself applicable only while
 * station operations are unlocked. It raises CanApplyChanged whenever that lock state changes,
 * subscribing in the constructor and unsubscribing in Dispose.
 */
using ABB.Robotics.RobotStudio;
using ValleTia.GUISupport;
using ValleTia.StationManagement.FileCommands;
using RobotStudio.API.Internal;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ValleTia.FileCommands
{
	public class EmptyStationPage : UserControl, IDialogPage, IDialogPageBase
	{
		private Container components = null;

		public string Caption
		{
			get
			{
				return FileCommandsRes.EMPTY_STATION;
			}
		}

		public Bitmap Icon
		{
			get
			{
				return Images.EmptyStation;
			}
		}

		public bool CanApply
		{
			get
			{
				return !StationOperation.Locked;
			}
		}

		public EmptyStationPage()
		{
			this.InitializeComponent();
			StationOperation.LockedChanged += new Action(this.StationOperation_LockedChanged);
		}

		private void StationOperation_LockedChanged()
		{
			// With no subscriber there is nothing to notify, and this check avoids invoking a null
			// delegate.
			if (this.CanApplyChanged == null)
				return;
			this.CanApplyChanged(this, EventArgs.Empty);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
				this.components.Dispose();
			base.Dispose(disposing);
			// Detaches the page from the static LockedChanged event, which would otherwise keep
			// the disposed page reachable and keep calling it.
			StationOperation.LockedChanged -= new Action(this.StationOperation_LockedChanged);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(EmptyStationPage));
			this.SuspendLayout();
			this.Name = "EmptyStationPage";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
		}

		public bool Apply()
		{
			ABB.Robotics.RobotStudio.Project.UndoContext.BeginUndoStep();
			try
			{
				if (FileCommandServices.CreateStation())
					ABB.Robotics.RobotStudio.Logger.AddMessage(new ABB.Robotics.RobotStudio.LogMessage(FileCommandsRes.CREATE_STATION_SUCCESS, LogMessageSeverity.Information));
			}
			catch (Exception ex)
			{
				// Creation errors are logged here rather than passed to the dialog.
				ABB.Robotics.RobotStudio.Logger.AddMessage(new ExceptionLogMessage(FileCommandsRes.CREATE_STATION_FAILED, ex));
			}
			finally
			{
				ABB.Robotics.RobotStudio.Project.UndoContext.CancelUndoStep(CancelUndoStepType.CancelAll);
				ABB.Robotics.RobotStudio.Project.UndoContext.EndUndoStep();
			}
			// Returns true whether creation succeeded, returned false or threw, so failures show
			// up only in the log.
			return true;
		}

		public event EventHandler CanApplyChanged;

		public event EventHandler Activated;
	}
}
