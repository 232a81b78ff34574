/*
 * Options panel for 2D formats, bound to an Export2dSettings object that GetSettings returns. It
 * also declares a converter that maps Viewpoint values to their integer values and back, for
 * bindings driven by an index.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.GraphicConverters.Support2d;

namespace ValleTia.StationManagement.GraphicConverter
{
	/// <summary>
	/// Interaction logic for Options2dControl.xaml
	/// </summary>
	public partial class Options2dControl : UserControl, IOptionsControl
	{
		public Options2dControl()
		{
			this.InitializeComponent();
			this.DataContext = new Export2dSettings();
		}

		public void AdjustSettings(ABB.Robotics.RobotStudio.ProjectObject prjObject)
		{
		}

		public GraphicExportSettings GetSettings()
		{
			return this.DataContext as GraphicExportSettings;
		}

		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{

		}
	}

	[System.Windows.Data.ValueConversion(typeof(Viewpoint), typeof(int))]
	public class ViewpointToIndexConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// When bound to a selection index, the list entries must follow the numeric order of
			// the enum.
			return (int)(Viewpoint)value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return (Viewpoint)(int)value;
		}
	}
}
