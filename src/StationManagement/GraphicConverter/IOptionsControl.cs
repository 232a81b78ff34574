using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.StationManagement.GraphicConverter
{
	/// <summary>
	/// Options panel for one export format. Implementations must derive from UserControl, because
	/// ExportPane adds them to its panel as UserControl.
	/// </summary>
	public interface IOptionsControl
	{
		GraphicExportSettings GetSettings();
		void AdjustSettings(ABB.Robotics.RobotStudio.ProjectObject prjObject);
	}
}
