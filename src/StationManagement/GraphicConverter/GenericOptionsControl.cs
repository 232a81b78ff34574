/*
 * Options panel that edits a settings object supplied by its factory. GetSettings returns that
 * same instance, changed by the bindings, and AdjustSettings does nothing.
 */
using System.Windows.Controls;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.StationManagement.GraphicConverter
{
	public partial class GenericOptionsControl : UserControl, IOptionsControl
	{
		private GenericGraphicExportSettings _settings;
		public GenericOptionsControl(GenericGraphicExportSettings settings)
		{
			this.InitializeComponent();
			_settings = settings;
			this.DataContext = settings;
		}

		public void AdjustSettings(ABB.Robotics.RobotStudio.ProjectObject prjObject)
		{
		}

		public ABB.Robotics.RobotStudio.Stations.GraphicExportSettings GetSettings()
		{
			return _settings;
		}
	}
}
