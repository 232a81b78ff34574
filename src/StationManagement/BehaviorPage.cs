/*
 * Edits a fixed set of RobotStudio options. The constructor builds the controls and loads the
 * stored values. Every control's change event then refreshes which number boxes are enabled and
 * marks the page modified. LoadValues takes a lookup function, so Reset fills the controls from
 * the stored options and SetDefault fills them from their defaults. Apply writes all seven values
 * back under one category and clears Modified.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;

namespace ValleTia.StationManagement
{
    /// <summary>
    /// Options page for autosave, station and controller backups and confirmation dialogs.
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class BehaviorPage : UserControl, ABB.Robotics.RobotStudio.Environment.IOptionsPage
    {
        /// <summary>
        /// Option category for every key read in LoadValues and written in Apply.
        /// </summary>
        private const string Category = "RobotStudio";
        private bool m_modified;

        public BehaviorPage()
        {
            InitializeComponent();
            Reset();
        }

        /// <summary>
        /// Also fires when LoadValues sets a control, so loading values marks the page modified
        /// just like a user edit does.
        /// </summary>
        private void control_Changed(object sender, EventArgs e)
        {
            UpdateControls();
            Modified = true;
        }

        private void UpdateControls()
        {
            numAutoSaveInterval.Enabled = checkAutoSave.Checked;
            numStationBackups.Enabled = checkStationBackup.Checked;
        }

        /// <summary>
        /// Clamps into the box's range instead of letting Value throw: a stored interval of 2000
        /// shows as 1440, and 0 shows as 1.
        /// </summary>
        private static void SetNumber(NumericUpDown num, object value)
        {
            decimal d = Convert.ToDecimal(value);
            num.Value = Math.Max(num.Minimum, Math.Min(num.Maximum, d));
        }

        private void LoadValues(Func<string, object> get)
        {
            // Unboxing throws if the stored value is not a bool.
            checkAutoSave.Checked = (bool)get("Files.AutoSaveEnabled");
            SetNumber(numAutoSaveInterval, get("Files.AutoSaveInterval"));
            checkStationBackup.Checked = (bool)get("Files.AutoStationBackup");
            SetNumber(numStationBackups, get("Files.NumberOfStationBackups"));
            checkWarnGeometry.Checked = (bool)get("Files.ShowWarningStationLoadGeometry");
            checkControllerBackup.Checked = (bool)get("Controller.AutoBackup");
            checkAckDeleteTarget.Checked = (bool)get("Clipboard.AckDeleteTargetDialog");
            // Called directly because CheckedChanged only fires when a box actually changes, so a
            // box that keeps its state would otherwise leave its number box's enabled state out of
            // step.
            UpdateControls();
        }

        #region IOptionsPage Members

        public bool Modified
        {
            get { return m_modified; }
            set { m_modified = value; }
        }

        public void Apply()
        {
            Options.SetValue(Category, "Files.AutoSaveEnabled", checkAutoSave.Checked);
            // The boxes hold decimals, while the option is stored as an int.
            Options.SetValue(Category, "Files.AutoSaveInterval", (int)numAutoSaveInterval.Value);
            Options.SetValue(Category, "Files.AutoStationBackup", checkStationBackup.Checked);
            Options.SetValue(Category, "Files.NumberOfStationBackups", (int)numStationBackups.Value);
            Options.SetValue(Category, "Files.ShowWarningStationLoadGeometry", checkWarnGeometry.Checked);
            Options.SetValue(Category, "Controller.AutoBackup", checkControllerBackup.Checked);
            Options.SetValue(Category, "Clipboard.AckDeleteTargetDialog", checkAckDeleteTarget.Checked);
            Modified = false;
        }

        public void Reset()
        {
            LoadValues(key => Options.GetValue(Category, key));
            // Cleared after loading, because setting the controls in LoadValues raised it through
            // control_Changed.
            Modified = false;
        }

        /// <summary>
        /// Leaves Modified set, so the defaults are stored by the next Apply.
        /// </summary>
        public void SetDefault()
        {
            LoadValues(key => Options.GetDefaultValue(Category, key));
        }

        public bool HasErrors()
        {
            // No check is needed here, since SetNumber and the boxes' own ranges keep the numbers
            // inside their limits.
            return false;
        }

        public string Id
        {
            get { return "Behavior"; }
        }

        public string Caption
        {
            get { return OptionStrings.BehaviorPage; }
        }

        public string Description
        {
            get { return OptionStrings.BehaviorPage; }
        }

        public string GroupCaption
        {
            get { return OptionStrings.PAGE_GENERAL; }
        }

        public Control PageControl
        {
            get { return this; }
        }

        #endregion
    }
}
