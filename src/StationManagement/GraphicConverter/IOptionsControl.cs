using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.StationManagement.GraphicConverter
{
	/// <summary>
	/// Options panel for one export format. Implementations must derive from UserControl, because
	/// ExportPane adds them to its panel as UserControl.
	/// Options panel that supplies graphic export settings and adapts them to the object being
	/// exported.
	/// </summary>
	public interface IOptionsControl
	{
		GraphicExportSettings GetSettings();
		void AdjustSettings(ProjectObject prjObject);
	}
}
