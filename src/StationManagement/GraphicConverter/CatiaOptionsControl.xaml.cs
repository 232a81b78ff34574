/*
 * Options panel that lists CatiaVersion values in a combo box and returns the selected one as
 * CatiaSettings.
 */
using System;
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;

namespace ValleTia.StationManagement.GraphicConverter
{
    /// <summary>
    /// Interaction logic for CatiaOptionsControl.xaml
    /// </summary>
    public partial class CatiaOptionsControl : CadOptionsControlBase
    {
        public CatiaOptionsControl()
        {
            InitializeComponent();
            // Distinct drops enum members that share a value, and Reverse puts the highest-sorted
            // value first, so index 0 selects that value by default.
            comboVersion.Items.AddRange( typeof(CatiaVersion).GetEnumValues().Cast<CatiaVersion>().Distinct().Reverse().ToArray() );
            comboVersion.SelectedIndex = 0;
        }

        public override GraphicExportSettings GetSettings()
        {
            return new CatiaSettings() { Version = (CatiaVersion)comboVersion.SelectedItem };
        }


    }
}
