/*
 * Options page with six check boxes, each bound to a boolean RobotStudio option for the pendant
 * window, controller logging or the operator window. Reset loads the stored values and SetDefault
 * loads the defaults, while Apply writes the boxes back to the options. Any check box change marks
 * the page modified through control_Changed, and only Apply and Reset clear that flag. The page
 * returns itself as its PageControl.
 */
using ABB.Robotics.RobotStudio;
namespace ValleTia.StationManagement
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public class VirtualControllerPage : System.Windows.Forms.UserControl, ABB.Robotics.RobotStudio.Environment.IOptionsPage
    {
        /// <summary>
        /// Loading the values through Reset at construction leaves the page unmodified, even though
        /// setting the boxes raised CheckedChanged.
        /// </summary>
        public VirtualControllerPage()
        {
            InitializeComponent();
            Reset();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Set by any check box change and cleared by Apply and Reset; exposed through Modified.
        /// </summary>
        private bool m_modified;
        private System.Windows.Forms.CheckBox checkBoxOnTop;
        private System.Windows.Forms.CheckBox checkBoxTransperancy;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox checkBoxConsole;
        private System.Windows.Forms.CheckBox checkBoxFile;
        private System.Windows.Forms.CheckBox checkBoxOperatorWindow;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.CheckBox checkBoxBringToFront;
        private System.ComponentModel.Container components = null;

        #region Component Designer generated code

        /// <summary>
        /// All six check boxes call control_Changed on CheckedChanged; their texts and layout come
        /// from the class resources.
        /// </summary>
        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VirtualControllerPage));
            this.checkBoxOnTop = new System.Windows.Forms.CheckBox();
            this.checkBoxTransperancy = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.checkBoxConsole = new System.Windows.Forms.CheckBox();
            this.checkBoxFile = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.checkBoxOperatorWindow = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.checkBoxBringToFront = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // checkBoxOnTop
            // 
            resources.ApplyResources(this.checkBoxOnTop, "checkBoxOnTop");
            this.checkBoxOnTop.Name = "checkBoxOnTop";
            this.checkBoxOnTop.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // checkBoxTransperancy
            // 
            resources.ApplyResources(this.checkBoxTransperancy, "checkBoxTransperancy");
            this.checkBoxTransperancy.Name = "checkBoxTransperancy";
            this.checkBoxTransperancy.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.checkBoxOnTop);
            this.groupBox1.Controls.Add(this.checkBoxTransperancy);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.checkBoxConsole);
            this.groupBox2.Controls.Add(this.checkBoxFile);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // checkBoxConsole
            // 
            resources.ApplyResources(this.checkBoxConsole, "checkBoxConsole");
            this.checkBoxConsole.Name = "checkBoxConsole";
            this.checkBoxConsole.UseVisualStyleBackColor = true;
            this.checkBoxConsole.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // checkBoxFile
            // 
            resources.ApplyResources(this.checkBoxFile, "checkBoxFile");
            this.checkBoxFile.Name = "checkBoxFile";
            this.checkBoxFile.UseVisualStyleBackColor = true;
            this.checkBoxFile.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // checkBoxOperatorWindow
            // 
            resources.ApplyResources(this.checkBoxOperatorWindow, "checkBoxOperatorWindow");
            this.checkBoxOperatorWindow.Name = "checkBoxOperatorWindow";
            this.checkBoxOperatorWindow.UseVisualStyleBackColor = true;
            this.checkBoxOperatorWindow.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // groupBox3
            // 
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Controls.Add(this.checkBoxBringToFront);
            this.groupBox3.Controls.Add(this.checkBoxOperatorWindow);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // checkBoxBringToFront
            // 
            resources.ApplyResources(this.checkBoxBringToFront, "checkBoxBringToFront");
            this.checkBoxBringToFront.Name = "checkBoxBringToFront";
            this.checkBoxBringToFront.UseVisualStyleBackColor = true;
            this.checkBoxBringToFront.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // VirtualControllerPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "VirtualControllerPage";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private void control_Changed(object sender, System.EventArgs e)
        {
            Modified = true;
        }

        #region IOptionsPage Members

        public bool Modified
        {
            get { return m_modified; }
            set
            {
                m_modified = value;
            }
        }

        /// <summary>
        /// Writes each check box to its own option, then clears Modified.
        /// </summary>
        public void Apply()
        {
            Options.SetValue("RobotStudio", "VFP.AlwaysOnTop", checkBoxOnTop.Checked);
            Options.SetValue("RobotStudio", "VFP.EnableTransperancy", checkBoxTransperancy.Checked);
            Options.SetValue("RobotStudio", "Controller.LogToFile", checkBoxFile.Checked);
            Options.SetValue("RobotStudio", "Controller.LogToConsole", checkBoxConsole.Checked);
            Options.SetValue("RobotStudio", "Rapid.ShowOperatorWindow", checkBoxOperatorWindow.Checked );
            Options.SetValue("RobotStudio", "OperatorWindow.BringToFront", checkBoxBringToFront.Checked);
            Modified = false;
        }

        public void Reset()
        {
            checkBoxOnTop.Checked = (bool)Options.GetValue("RobotStudio", "VFP.AlwaysOnTop");
            checkBoxTransperancy.Checked = (bool)Options.GetValue("RobotStudio", "VFP.EnableTransperancy");
            checkBoxFile.Checked = (bool)Options.GetValue("RobotStudio", "Controller.LogToFile");
            checkBoxConsole.Checked = (bool)Options.GetValue("RobotStudio", "Controller.LogToConsole");
            checkBoxOperatorWindow.Checked = (bool)Options.GetValue("RobotStudio", "Rapid.ShowOperatorWindow");
            checkBoxBringToFront.Checked = (bool)Options.GetValue("RobotStudio", "OperatorWindow.BringToFront");
            // This must come after the assignments: setting Checked to a new value raises
            // CheckedChanged, which sets Modified to true.
            Modified = false;
        }

        /// <summary>
        /// Unlike Reset, this leaves Modified as the CheckedChanged events set it, so any default
        /// that differs from the current box marks the page modified.
        /// </summary>
        public void SetDefault()
        {
            checkBoxOnTop.Checked = (bool)Options.GetDefaultValue("RobotStudio", "VFP.AlwaysOnTop");
            checkBoxTransperancy.Checked = (bool)Options.GetDefaultValue("RobotStudio", "VFP.EnableTransperancy");
            checkBoxFile.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Controller.LogToFile");
            checkBoxConsole.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Controller.LogToConsole");
            checkBoxOperatorWindow.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Rapid.ShowOperatorWindow");
            checkBoxBringToFront.Checked = (bool)Options.GetDefaultValue("RobotStudio", "OperatorWindow.BringToFront");
        }

        public bool HasErrors()
        {
            // Every combination of check boxes is accepted, so the page never reports errors.
            return false;
        }

        public string Id
        {
            get
            {
                return "VirtualController";
            }
        }

        public string Caption
        {
            get
            {
                return OptionStrings.VirtualControllerPage;
            }
        }

        public string Description
        {
            get
            {
                // Description returns the same string as Caption.
                return OptionStrings.VirtualControllerPage;
            }
        }

        public string GroupCaption
        {
            get
            {
                return OptionStrings.PAGE_ROBOTICS;
            }
        }

        public System.Windows.Forms.Control PageControl
        {
            get
            {
                return this;
            }
        }
        #endregion
    }
}
