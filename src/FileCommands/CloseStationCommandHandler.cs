/*
 * Takes over the FileClose command. The UI-update handler enables the button and sets its caption
 * only while a station is open and station operations are unlocked. The execute handler closes the
 * station inside an undo step and logs success.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.StationManagement;
using ValleTia.StationManagement.FileCommands;
using RobotStudio.API.Internal;

namespace ValleTia.FileCommands
{
	public class CloseStationCommandHandler
	{
		public static void Register()
		{
			CommandBarButton.FromID("FileClose").UpdateCommandUI += new UpdateCommandUIEventHandler(CloseStationCommandHandler.CloseStationCommandHandler_UpdateCommandUI);
			CommandBarButton.FromID("FileClose").ExecuteCommand += new ExecuteCommandEventHandler(CloseStationCommandHandler.CloseStationCommandHandler_ExecuteCommand);
		}

		private static void CloseStationCommandHandler_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			if (Station.ActiveStation == null || StationOperation.Locked)
				return;
			// When the guard above returns early, Enabled keeps whatever value the event arrived
			// with. The caption is set only for the FileClose id.
			e.Enabled = true;
			if (e.Id != "FileClose")
				return;
			e.Caption = Resources.CloseStationCaption;
		}

		private static void CloseStationCommandHandler_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
		{
			Project.UndoContext.BeginUndoStep();
			try
			{
				if (Station.ActiveStation != null && !StationOperation.Locked && FileCommandServices.CloseStation())
					ABB.Robotics.RobotStudio.Logger.AddMessage(new LogMessage(FileCommandsRes.CLOSE_STATION_SUCCESS));
			}
			finally
			{
				// All changes recorded while closing are cancelled before the step ends, so
				// closing adds no undoable step, including when CloseStation throws.
				Project.UndoContext.CancelUndoStep(CancelUndoStepType.CancelAll);
				Project.UndoContext.EndUndoStep();
			}
		}
	}
}
