
namespace ValleTia.StationManagement.GraphicConverter
{
    /// <summary>
    /// Interaction logic for CadOptionsControl.xaml
    /// </summary>
    public partial class CadOptionsControl : CadOptionsControlBase
    {
        /// <summary>
        /// Inherits GetSettings, which returns null. Only the base notice visibility applies here.
        /// </summary>
        public CadOptionsControl()
        {
            InitializeComponent();
        }
    }
}
