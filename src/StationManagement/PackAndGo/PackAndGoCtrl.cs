/*
 * Dialog page that packs the active station into an .rspag file at a chosen path, with an optional
 * password. Every input handler calls CheckInput, which recomputes _canApply and raises
 * CanApplyChanged so the hosting dialog can re-query CanApply. Apply asks before overwriting,
 * disables the page, hides the backstage view and calls the PackAndGo API, while OnProgress writes
 * each progress message to the log.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Diagnostics;
using ValleTia.GUISupport;
using RobotStudio.API.Internal;


namespace ValleTia.StationManagement.PackAndGo
{
    public class PackAndGoCtrl : UserControl, IDialogPage
    {
        /// <summary>
        /// Set by CheckInput and cleared at the start of Apply's work.
        /// </summary>
        bool _canApply;
        private System.ComponentModel.IContainer components;

        public PackAndGoCtrl()
        {
            InitializeComponent();
            // The default destination is the station's file path with its extension swapped. For
            // example, C:\work\cell.rsstn becomes C:\work\cell.rspag. Setting Text fires
            // TextChanged, so CheckInput runs once here.
            textBoxDestination.Text = Path.ChangeExtension(Station.ActiveStation.FileInfo.FullName, ".rspag");
        }

        #region Events

        public event EventHandler CanApplyChanged;
        public event EventHandler Activated;

        #endregion Events

        #region Event Handlers

        void textBoxDestination_TextChanged(object sender, EventArgs e)
        {
            CheckInput();
        }

        void buttonBrowseDestination_Click(object sender, EventArgs e)
        {
            ShellSaveFileDialog dlg = new ShellSaveFileDialog();
            string filename;
            string dir;
            // If the typed text cannot be parsed as a path, Path throws ArgumentException, and the
            // dialog then starts with an empty name in the user project folder.
            try
            {
                filename = Path.GetFileName(textBoxDestination.Text);
                dir = Path.GetDirectoryName(textBoxDestination.Text);
            }
            catch (ArgumentException)
            {
                filename = string.Empty;
                dir = AppConfiguration.GetDocumentFolder(FolderType.UserProject, true);
            }
            dlg.AddPlaces(new string[] { AppConfiguration.GetDocumentFolder(FolderType.UserProject, false), AppConfiguration.UserProjectDirectory });
            dlg.DefaultFileName = filename;
            dlg.InitialDirectory = dir;
            dlg.DefaultExt = "rspag";
            dlg.SetFilter(Resources.PACKNGO_FILTER);
            // Text changes only on OK, and the new text triggers CheckInput through TextChanged.
            if (dlg.ShowDialog(this) == DialogResult.OK)
                textBoxDestination.Text = dlg.FileName;
        }

        void checkBoxShowPassword_CheckedChanged(object sender, EventArgs e)
        {
            // '\0' shows the password in plain text; '*' masks it.
            textBoxPassword.PasswordChar = checkBoxShowPassword.Checked ? '\0' : '*';
        }

        void checkBoxPassword_CheckedChanged(object sender, EventArgs e)
        {
            // Enables the whole password row together. Input is rechecked because whether a
            // password is required depends on this box.
            flowLayoutPanel1.Enabled = textBoxPassword.Enabled = checkBoxPassword.Checked;
            CheckInput();
        }

        void textBoxPassword_TextChanged(object sender, EventArgs e)
        {
            CheckInput();
        }


        #endregion Event Handlers

        #region Private methods

        /// <summary>
        /// Apply is allowed only when the destination is non-empty and a valid file path, and, if
        /// the password box is checked, the password is non-empty. An empty destination disables
        /// Apply with no error icon, while an invalid one shows "Invalid path". The event is raised
        /// on every call, even when the result has not changed.
        /// </summary>
        void CheckInput()
        {
            this.errorProvider1.Clear();
            _canApply = true;
            if (string.IsNullOrEmpty(textBoxDestination.Text))
            {
                _canApply = false;
            }
            else if (!FileServices.IsValidFilePath(textBoxDestination.Text, true))
            {
                _canApply = false;
                errorProvider1.SetError(textBoxDestination, "Invalid path");
            }

            if (checkBoxPassword.Checked && string.IsNullOrEmpty(textBoxPassword.Text))
            {
                _canApply = false;
            }

            if (CanApplyChanged != null)
                CanApplyChanged(this, EventArgs.Empty);
        }

        public bool Apply()
        {
            // Answering No to the overwrite prompt returns false and leaves the page unchanged.
            if (File.Exists(textBoxDestination.Text) && MessageBox.Show(Resources.PACKNGO_MSG_EXISTS, string.Empty, MessageBoxButtons.YesNo) == DialogResult.No)
                return false;

            // DoEvents lets the disabled page, wait cursor and hidden backstage repaint before the
            // pack call starts.
            this.Enabled = false;
            _canApply = false;
            this.Cursor = Cursors.WaitCursor;
            UIEnvironment.BackstageVisible = false;
            Application.DoEvents();

            try
            {
                // The password is passed only when its box is checked, otherwise null. Any
                // exception is logged, and Apply still returns true.
                ApiServices.PackAndGo.PackAndGo(Station.ActiveStation, textBoxDestination.Text, checkBoxPassword.Checked ? textBoxPassword.Text : null, default(PackAndGoLibraryCopyOptions), false, true, true, OnProgress);
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
            }

            return true;
        }

        void OnProgress(string txt)
        {
            // Newlines are replaced with spaces so each progress report is one log line, and
            // DoEvents lets queued UI messages run between reports.
            Logger.AddMessage(Resources.PackAndGo + ": " + txt.Replace(Environment.NewLine, " "));
            Application.DoEvents();
        }

        #endregion Private methods

        #region IDialogPage Members

        public string Caption
        {
            get { return Resources.PackAndGo; }
        }

        public Bitmap Icon
        {
            // The page shows no icon.
            get { return null; }
        }

        public bool CanApply
        {
            get { return _canApply; }
        }

        #endregion IDialogPage Members

        /// <summary>
        /// Disposes the components container, which owns errorProvider1.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The password label, text box and show-password check box sit in flowLayoutPanel1, so
        /// enabling that panel toggles them as one row.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PackAndGoCtrl));
            this.label1 = new System.Windows.Forms.Label();
            this.checkBoxShowPassword = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.checkBoxPassword = new System.Windows.Forms.CheckBox();
            this.textBoxDestination = new System.Windows.Forms.TextBox();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.buttonBrowseDestination = new System.Windows.Forms.Button();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // checkBoxShowPassword
            // 
            resources.ApplyResources(this.checkBoxShowPassword, "checkBoxShowPassword");
            this.checkBoxShowPassword.Name = "checkBoxShowPassword";
            this.checkBoxShowPassword.UseVisualStyleBackColor = true;
            this.checkBoxShowPassword.CheckedChanged += new System.EventHandler(this.checkBoxShowPassword_CheckedChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // checkBoxPassword
            // 
            resources.ApplyResources(this.checkBoxPassword, "checkBoxPassword");
            this.checkBoxPassword.Name = "checkBoxPassword";
            this.checkBoxPassword.UseVisualStyleBackColor = true;
            this.checkBoxPassword.CheckedChanged += new System.EventHandler(this.checkBoxPassword_CheckedChanged);
            // 
            // textBoxDestination
            // 
            resources.ApplyResources(this.textBoxDestination, "textBoxDestination");
            this.textBoxDestination.Name = "textBoxDestination";
            this.textBoxDestination.TextChanged += new System.EventHandler(this.textBoxDestination_TextChanged);
            // 
            // textBoxPassword
            // 
            resources.ApplyResources(this.textBoxPassword, "textBoxPassword");
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.TextChanged += new System.EventHandler(this.textBoxPassword_TextChanged);
            // 
            // buttonBrowseDestination
            // 
            resources.ApplyResources(this.buttonBrowseDestination, "buttonBrowseDestination");
            this.buttonBrowseDestination.Name = "buttonBrowseDestination";
            this.buttonBrowseDestination.UseVisualStyleBackColor = true;
            this.buttonBrowseDestination.Click += new System.EventHandler(this.buttonBrowseDestination_Click);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.label4);
            this.flowLayoutPanel1.Controls.Add(this.textBoxPassword);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxShowPassword);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // PackAndGoCtrl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.buttonBrowseDestination);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.checkBoxPassword);
            this.Controls.Add(this.textBoxDestination);
            this.Controls.Add(this.label1);
            this.Name = "PackAndGoCtrl";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Label label1;
        private CheckBox checkBoxShowPassword;
        private Label label2;
        private Label label4;
        private CheckBox checkBoxPassword;
        private TextBox textBoxDestination;
        private TextBox textBoxPassword;
        private Button buttonBrowseDestination;
        private ErrorProvider errorProvider1;
        private FlowLayoutPanel flowLayoutPanel1;
    }
}
