// Host stand-in: the combo box listing the installed controller software versions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Systems;

namespace RobotStudio.UI.Controller
{

    /// <summary>A drop-down list of the controller software versions found in the media pool.</summary>
    public class SelectRobotWareComboBox : ComboBox
    {
        public SelectRobotWareComboBox()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            SelectedIndexChanged += (s, e) => SelectionChanged?.Invoke(this, EventArgs.Empty);
            try
            {
                foreach (RobotWareInfo rw in RobotWareHelper.GetRobotWaresAsync().Result.OrderBy(r => r.Version))
                    Items.Add(rw);
            }
            catch (Exception)
            {
                // An unreadable media pool leaves the list empty.
            }
        }

        public event EventHandler SelectionChanged;

        public RobotWareInfo SelectedRobotWare
        {
            get { return SelectedItem as RobotWareInfo; }
            set
            {
                if (value != null && !Items.Contains(value))
                {
                    RobotWareInfo same = Items.OfType<RobotWareInfo>().FirstOrDefault(r => r.Path == value.Path && r.Version == value.Version);
                    if (same == null)
                        Items.Add(value);
                    else
                        value = same;
                }
                SelectedItem = value;
            }
        }

        /// <summary>Selects the lowest listed controller software compatible with the version; none when nothing fits.</summary>
        public void SelectCompatibleMedia(RobMediaVersion version)
        {
            SelectedRobotWare = RobotWareHelper.SelectCompatibleRobotWare(Items.OfType<RobotWareInfo>(), version);
            if (SelectedRobotWare == null)
                SelectedIndex = -1;
        }
    }
}
