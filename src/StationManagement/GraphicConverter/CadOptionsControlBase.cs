/*
 * Gives export option panels a bindable ShowCadNotice visibility and a GetSettings hook.
 * AdjustSettings sets the visibility from the project object, and each set raises PropertyChanged
 * so anything bound to it updates. GetSettings returns null here, and subclasses override it to
 * return their own export settings.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace ValleTia.StationManagement.GraphicConverter
{
    public class CadOptionsControlBase : UserControl, IOptionsControl, INotifyPropertyChanged
    {
        private Visibility _showCadNotice;

        public CadOptionsControlBase()
        {
        }
        #region IOptionsControl Members

        public virtual void AdjustSettings(ProjectObject prjObject)
        {
            // Visible when the project object implements IHasGraphicComponents, and Collapsed for
            // any other object.
            ShowCadNotice = prjObject is IHasGraphicComponents ? Visibility.Visible : Visibility.Collapsed;
        }

        public virtual GraphicExportSettings GetSettings()
        {
            return null;
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region public properties

        public Visibility ShowCadNotice
        {
            get { return _showCadNotice; }
            set 
            {
                _showCadNotice = value;
                // PropertyChanged is raised on every set, even when the value is the same as
                // before.
                OnPropertyChanged();
            }
        }

        #endregion public properties

        #region private methods

        /// <summary>
        /// CallerMemberName fills prop with the calling member's name, so a call from the
        /// ShowCadNotice setter reports "ShowCadNotice".
        /// </summary>
        private void OnPropertyChanged([CallerMemberName]string prop = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));       
        }

        #endregion
        
    }
}
