using System.Windows.Controls;

namespace ValleTia.StationManagement.GraphicConverter
{
    /// <summary>
    /// Interaction logic for CadNotice.xaml
    /// </summary>
    public partial class CadNotice : UserControl
    {
        /// <summary>
        /// The code-behind only loads the XAML; the control has no logic of its own.
        /// </summary>
        public CadNotice()
        {
            InitializeComponent();
        }
    }
}
