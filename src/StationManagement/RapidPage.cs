/*
 * Presents a RobotStudio options page that edits six stored settings: five flags shown as check
 * boxes and a distance value for the auto-path maximum gap. The constructor builds the controls
 * and then calls Reset, which reads each setting from Options into its control. Any user edit goes
 * through control_Changed and sets Modified. Apply writes every control back under the same keys
 * and clears Modified, while SetDefault loads the default values into the controls.
 */
using System;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;

namespace ValleTia.StationManagement
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public class RapidPage : System.Windows.Forms.UserControl, IOptionsPage
    {
        /// <summary>
        /// Backing field for Modified; it is cleared by Reset and Apply and set by every control
        /// change in between.
        /// </summary>
        private bool m_modified;
        private CheckBox checkBoxShowDialogWarningGlobalWobj;
        private CheckBox checkShowSyncDialogAfterLoad;
        private CheckBox checkBoxSetToolAsActive;
        private CheckBox checkBoxSetWobjAsActive;
        private CheckBox checkBoxNotificationDefaultDataUsage;
        private GroupBox groupBox2;
        /// <summary>
        /// Edits Geometry.AutoPath.MaxGap as a Distance quantity, with the range set to 0 through 1
        /// in InitializeComponent.
        /// </summary>
        private ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox numericTextBox1;
        private System.ComponentModel.Container components = null;

        public RapidPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because Reset dereferences the control fields it
            // creates.
            Reset();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #region Implementation of IOptionsPage

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RapidPage));
            this.checkBoxShowDialogWarningGlobalWobj = new System.Windows.Forms.CheckBox();
            this.checkShowSyncDialogAfterLoad = new System.Windows.Forms.CheckBox();
            this.checkBoxSetToolAsActive = new System.Windows.Forms.CheckBox();
            this.checkBoxSetWobjAsActive = new System.Windows.Forms.CheckBox();
            this.checkBoxNotificationDefaultDataUsage = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.numericTextBox1 = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // checkBoxShowDialogWarningGlobalWobj
            // 
            resources.ApplyResources(this.checkBoxShowDialogWarningGlobalWobj, "checkBoxShowDialogWarningGlobalWobj");
            this.checkBoxShowDialogWarningGlobalWobj.Name = "checkBoxShowDialogWarningGlobalWobj";
            this.checkBoxShowDialogWarningGlobalWobj.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // checkShowSyncDialogAfterLoad
            // 
            resources.ApplyResources(this.checkShowSyncDialogAfterLoad, "checkShowSyncDialogAfterLoad");
            this.checkShowSyncDialogAfterLoad.Name = "checkShowSyncDialogAfterLoad";
            this.checkShowSyncDialogAfterLoad.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // checkBoxSetToolAsActive
            // 
            resources.ApplyResources(this.checkBoxSetToolAsActive, "checkBoxSetToolAsActive");
            this.checkBoxSetToolAsActive.Name = "checkBoxSetToolAsActive";
            this.checkBoxSetToolAsActive.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // checkBoxSetWobjAsActive
            // 
            resources.ApplyResources(this.checkBoxSetWobjAsActive, "checkBoxSetWobjAsActive");
            this.checkBoxSetWobjAsActive.Name = "checkBoxSetWobjAsActive";
            this.checkBoxSetWobjAsActive.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // checkBoxNotificationDefaultDataUsage
            // 
            resources.ApplyResources(this.checkBoxNotificationDefaultDataUsage, "checkBoxNotificationDefaultDataUsage");
            this.checkBoxNotificationDefaultDataUsage.Name = "checkBoxNotificationDefaultDataUsage";
            this.checkBoxNotificationDefaultDataUsage.UseVisualStyleBackColor = true;
            this.checkBoxNotificationDefaultDataUsage.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.numericTextBox1);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // numericTextBox1
            // 
            this.numericTextBox1.ErrorProviderControl = null;
            resources.ApplyResources(this.numericTextBox1, "numericTextBox1");
            this.numericTextBox1.MaxValue = 1;
            this.numericTextBox1.MinValue = 0;
            this.numericTextBox1.Name = "numericTextBox1";
            this.numericTextBox1.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Distance;
            this.numericTextBox1.ReadOnly = false;
            this.numericTextBox1.ShowLabel = true;
            this.numericTextBox1.StepSize = 1;
            this.numericTextBox1.UserEdited = false;
            this.numericTextBox1.Value = 0;
            this.numericTextBox1.ValueChanged += new System.EventHandler(this.control_Changed);
            // 
            // RapidPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.checkBoxNotificationDefaultDataUsage);
            this.Controls.Add(this.checkBoxSetWobjAsActive);
            this.Controls.Add(this.checkBoxSetToolAsActive);
            this.Controls.Add(this.checkShowSyncDialogAfterLoad);
            this.Controls.Add(this.checkBoxShowDialogWarningGlobalWobj);
            this.Name = "RapidPage";
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Shared handler for the CheckedChanged event of all five check boxes and the ValueChanged
        /// event of the numeric box, so any edit marks the page dirty.
        /// </summary>
        private void control_Changed(object sender, EventArgs e)
        {
            Modified = true;
        }

        /// <summary>
        /// Gets or sets a bool indicating whether modified
        /// </summary>
        public bool Modified
        {
            get { return m_modified; }
            set { m_modified = value; }
        }
        /// <summary>
        /// Method called to Apply the settings
        /// </summary>
        public void Apply()
        {
            Options.SetValue("RobotStudio", "Rapid.ShowWarningGlobalWorkobject", checkBoxShowDialogWarningGlobalWobj.Checked);
            Options.SetValue("RobotStudio", "Rapid.NotificationDefaultDataUsage", checkBoxNotificationDefaultDataUsage.Checked);
            Options.SetValue("RobotStudio", "Program.ShowSyncDialogAfterLoad", checkShowSyncDialogAfterLoad.Checked);
            Options.SetValue("RobotStudio", "CreateToolDataTool.SetToolAsActive", checkBoxSetToolAsActive.Checked);
            Options.SetValue("RobotStudio", "CreateWorkObjectTool.SetWorkobjectAsActive", checkBoxSetWobjAsActive.Checked);
            // Stores the box's Value; Reset and SetDefault cast this setting back to double.
            Options.SetValue("RobotStudio", "Geometry.AutoPath.MaxGap", numericTextBox1.Value);
            // Cleared only after all six writes, so the page reports no pending changes.
            Modified = false;
        }
        /// <summary>
        /// Method called to re-load the controls from the stored settings
        /// </summary>
        public void Reset()
        {
            // The casts unbox the stored objects, so a setting that is missing or of another type
            // throws here instead of leaving the control unchanged.
            checkBoxShowDialogWarningGlobalWobj.Checked = (bool)Options.GetValue("RobotStudio", "Rapid.ShowWarningGlobalWorkobject");
            checkShowSyncDialogAfterLoad.Checked = (bool)Options.GetValue("RobotStudio", "Program.ShowSyncDialogAfterLoad");
            checkBoxSetToolAsActive.Checked = (bool)Options.GetValue("RobotStudio", "CreateToolDataTool.SetToolAsActive");
            checkBoxSetWobjAsActive.Checked = (bool)Options.GetValue("RobotStudio", "CreateWorkObjectTool.SetWorkobjectAsActive");
            checkBoxNotificationDefaultDataUsage.Checked = (bool)Options.GetValue("RobotStudio", "Rapid.NotificationDefaultDataUsage");
            numericTextBox1.Value = (double)Options.GetValue("RobotStudio", "Geometry.AutoPath.MaxGap");
            // Kept last because the assignments above can raise control_Changed and set Modified;
            // for example, a box that loads as checked when it was unchecked fires CheckedChanged.
            Modified = false;
        }

        /// <summary>
        /// Unlike Reset, leaves Modified as the control events set it, so defaults that differ from
        /// the shown values mark the page dirty until Apply.
        /// </summary>
        public void SetDefault()
        {
            checkBoxShowDialogWarningGlobalWobj.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Rapid.ShowWarningGlobalWorkobject");
            checkShowSyncDialogAfterLoad.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Program.ShowSyncDialogAfterLoad");
            checkBoxSetToolAsActive.Checked = (bool)Options.GetDefaultValue("RobotStudio", "CreateToolDataTool.SetToolAsActive");
            checkBoxSetWobjAsActive.Checked = (bool)Options.GetDefaultValue("RobotStudio", "CreateWorkObjectTool.SetWorkobjectAsActive");
            checkBoxNotificationDefaultDataUsage.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Rapid.NotificationDefaultDataUsage");
            numericTextBox1.Value = (double)Options.GetDefaultValue("RobotStudio", "Geometry.AutoPath.MaxGap");
        }
        /// <summary>
        /// Method to check if page has errors
        /// </summary>
        /// <returns></returns>
        public bool HasErrors()
        {
            // Always reports no errors; the numeric box's range is the only limit set on input.
            return false;
        }
        /// <summary>
        /// The ID of the Options page
        /// </summary>
        public string Id
        {
            get
            {
                // Fixed key that names this page; it is separate from the localized Caption.
                return "Rapid";
            }
        }
        /// <summary>
        /// The Caption displayed in the treeview in the dialog
        /// </summary>
        public string Caption
        {
            get { return OptionStrings.RapidPage; }
        }
        /// <summary>
        /// The description displayed on top of the options window for this page
        /// </summary>
        public string Description
        {
            // Reuses the caption string as the description.
            get { return OptionStrings.RapidPage; }
        }
        /// <summary>
        /// The Group Caption where the page can be placed in the option page tree
        /// </summary>
        public string GroupCaption
        {
            get { return OptionStrings.PAGE_ROBOTICS; }
        }
        /// <summary>
        /// The usercontrol you create for the page...
        /// </summary>
        public System.Windows.Forms.Control PageControl
        {
            get
            {
                // The page is its own control, so the host shows this instance directly.
                return this;
            }
        }
        #endregion
    }
}
