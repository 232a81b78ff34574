/*
 * Export options panel for COLLADA, bound to a ColladaSettings object that GetSettings returns.
 */
using System.Windows.Controls;
using RobotStudio.Services.GraphicConverters.Collada;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;

namespace ValleTia.StationManagement.GraphicConverter
{
	/// <summary>
	/// Interaction logic for ColladaOptionsControl.xaml
	/// </summary>
	public partial class ColladaOptionsControl : UserControl, IOptionsControl
	{
		public ColladaOptionsControl()
		{
			this.InitializeComponent();
			this.DataContext = new ColladaSettings();
		}

		public GraphicExportSettings GetSettings()
		{
			return this.DataContext as GraphicExportSettings;
		}


		public void AdjustSettings(ProjectObject prjObject)
		{
			IGfxObject gfxObject = prjObject as IGfxObject;
			// Objects that are not graphic keep the checkbox enabled; hidden graphic objects
			// disable it.
			this.CheckBox_1.IsEnabled =
				(gfxObject == null) || GfxProperties.GetVisible(gfxObject, false);

			// A hidden object is exported only if invisible objects are included, so that option
			// is forced on.
			if (!this.CheckBox_1.IsEnabled)
			{
				(this.DataContext as ColladaSettings).IncludeInvisible = true;
			}
		}
	}
}
