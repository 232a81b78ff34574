/*
 * Export options panel for ACIS files that offers a version choice and turns it into AcisSettings.
 */
using System;
using System.Linq;
using RobotStudio.API.Internal;

namespace ValleTia.StationManagement.GraphicConverter
{
	/// <summary>
	/// Interaction logic for AcisOptionsControl.xaml
	/// </summary>
	public partial class ACISOptionsControl : CadOptionsControlBase
	{
		public ACISOptionsControl() : base()
		{
			this.InitializeComponent();

			//Fill the version
			this.comboVersion.Items.AddRange(Enum.GetValues(typeof(AcisVersion)).Cast<AcisVersion>().Distinct().Reverse());
			// Values are deduplicated and reversed, so index 0 is the last declared version.
			this.comboVersion.SelectedIndex = 0;
		}

		public override ABB.Robotics.RobotStudio.Stations.GraphicExportSettings GetSettings()
		{
			return new AcisSettings()
			{
				Version = (AcisVersion)comboVersion.SelectedItem
			};
		}
	}
}
