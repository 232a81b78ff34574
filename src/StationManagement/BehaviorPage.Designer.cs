namespace ValleTia.StationManagement
{
    partial class BehaviorPage
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBoxFiles;
        private System.Windows.Forms.CheckBox checkAutoSave;
        private System.Windows.Forms.Label labelAutoSaveInterval;
        private System.Windows.Forms.NumericUpDown numAutoSaveInterval;
        private System.Windows.Forms.CheckBox checkStationBackup;
        private System.Windows.Forms.Label labelStationBackups;
        private System.Windows.Forms.NumericUpDown numStationBackups;
        private System.Windows.Forms.CheckBox checkWarnGeometry;
        private System.Windows.Forms.CheckBox checkControllerBackup;
        private System.Windows.Forms.CheckBox checkAckDeleteTarget;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BehaviorPage));
            this.groupBoxFiles = new System.Windows.Forms.GroupBox();
            this.checkAutoSave = new System.Windows.Forms.CheckBox();
            this.labelAutoSaveInterval = new System.Windows.Forms.Label();
            this.numAutoSaveInterval = new System.Windows.Forms.NumericUpDown();
            this.checkStationBackup = new System.Windows.Forms.CheckBox();
            this.labelStationBackups = new System.Windows.Forms.Label();
            this.numStationBackups = new System.Windows.Forms.NumericUpDown();
            this.checkWarnGeometry = new System.Windows.Forms.CheckBox();
            this.checkControllerBackup = new System.Windows.Forms.CheckBox();
            this.checkAckDeleteTarget = new System.Windows.Forms.CheckBox();
            this.groupBoxFiles.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numAutoSaveInterval)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numStationBackups)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBoxFiles
            // 
            this.groupBoxFiles.Controls.Add(this.checkAutoSave);
            this.groupBoxFiles.Controls.Add(this.labelAutoSaveInterval);
            this.groupBoxFiles.Controls.Add(this.numAutoSaveInterval);
            this.groupBoxFiles.Controls.Add(this.checkStationBackup);
            this.groupBoxFiles.Controls.Add(this.labelStationBackups);
            this.groupBoxFiles.Controls.Add(this.numStationBackups);
            this.groupBoxFiles.Controls.Add(this.checkWarnGeometry);
            resources.ApplyResources(this.groupBoxFiles, "groupBoxFiles");
            this.groupBoxFiles.Location = new System.Drawing.Point(3, 3);
            this.groupBoxFiles.Size = new System.Drawing.Size(394, 150);
            this.groupBoxFiles.TabIndex = 0;
            this.groupBoxFiles.Name = "groupBoxFiles";
            this.groupBoxFiles.TabStop = false;
            // 
            // checkAutoSave
            // 
            resources.ApplyResources(this.checkAutoSave, "checkAutoSave");
            this.checkAutoSave.Location = new System.Drawing.Point(9, 19);
            this.checkAutoSave.Size = new System.Drawing.Size(370, 17);
            this.checkAutoSave.TabIndex = 1;
            this.checkAutoSave.Name = "checkAutoSave";
            this.checkAutoSave.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // labelAutoSaveInterval
            // 
            resources.ApplyResources(this.labelAutoSaveInterval, "labelAutoSaveInterval");
            this.labelAutoSaveInterval.Location = new System.Drawing.Point(25, 44);
            this.labelAutoSaveInterval.Size = new System.Drawing.Size(200, 17);
            this.labelAutoSaveInterval.TabIndex = 2;
            this.labelAutoSaveInterval.Name = "labelAutoSaveInterval";
            // 
            // numAutoSaveInterval
            // 
            resources.ApplyResources(this.numAutoSaveInterval, "numAutoSaveInterval");
            this.numAutoSaveInterval.Location = new System.Drawing.Point(231, 42);
            this.numAutoSaveInterval.Size = new System.Drawing.Size(60, 20);
            this.numAutoSaveInterval.TabIndex = 3;
            this.numAutoSaveInterval.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numAutoSaveInterval.Maximum = new decimal(new int[] { 1440, 0, 0, 0 });
            this.numAutoSaveInterval.Name = "numAutoSaveInterval";
            this.numAutoSaveInterval.ValueChanged += new System.EventHandler(this.control_Changed);
            // 
            // checkStationBackup
            // 
            resources.ApplyResources(this.checkStationBackup, "checkStationBackup");
            this.checkStationBackup.Location = new System.Drawing.Point(9, 70);
            this.checkStationBackup.Size = new System.Drawing.Size(370, 17);
            this.checkStationBackup.TabIndex = 4;
            this.checkStationBackup.Name = "checkStationBackup";
            this.checkStationBackup.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // labelStationBackups
            // 
            resources.ApplyResources(this.labelStationBackups, "labelStationBackups");
            this.labelStationBackups.Location = new System.Drawing.Point(25, 95);
            this.labelStationBackups.Size = new System.Drawing.Size(200, 17);
            this.labelStationBackups.TabIndex = 5;
            this.labelStationBackups.Name = "labelStationBackups";
            // 
            // numStationBackups
            // 
            resources.ApplyResources(this.numStationBackups, "numStationBackups");
            this.numStationBackups.Location = new System.Drawing.Point(231, 93);
            this.numStationBackups.Size = new System.Drawing.Size(60, 20);
            this.numStationBackups.TabIndex = 6;
            this.numStationBackups.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numStationBackups.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
            this.numStationBackups.Name = "numStationBackups";
            this.numStationBackups.ValueChanged += new System.EventHandler(this.control_Changed);
            // 
            // checkWarnGeometry
            // 
            resources.ApplyResources(this.checkWarnGeometry, "checkWarnGeometry");
            this.checkWarnGeometry.Location = new System.Drawing.Point(9, 121);
            this.checkWarnGeometry.Size = new System.Drawing.Size(370, 17);
            this.checkWarnGeometry.TabIndex = 7;
            this.checkWarnGeometry.Name = "checkWarnGeometry";
            this.checkWarnGeometry.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // checkControllerBackup
            // 
            resources.ApplyResources(this.checkControllerBackup, "checkControllerBackup");
            this.checkControllerBackup.Location = new System.Drawing.Point(12, 163);
            this.checkControllerBackup.Size = new System.Drawing.Size(385, 17);
            this.checkControllerBackup.TabIndex = 8;
            this.checkControllerBackup.Name = "checkControllerBackup";
            this.checkControllerBackup.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // checkAckDeleteTarget
            // 
            resources.ApplyResources(this.checkAckDeleteTarget, "checkAckDeleteTarget");
            this.checkAckDeleteTarget.Location = new System.Drawing.Point(12, 186);
            this.checkAckDeleteTarget.Size = new System.Drawing.Size(385, 17);
            this.checkAckDeleteTarget.TabIndex = 9;
            this.checkAckDeleteTarget.Name = "checkAckDeleteTarget";
            this.checkAckDeleteTarget.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // BehaviorPage
            // 
            resources.ApplyResources(this, "$this");
            this.Size = new System.Drawing.Size(400, 210);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxFiles);
            this.Controls.Add(this.checkControllerBackup);
            this.Controls.Add(this.checkAckDeleteTarget);
            this.Name = "BehaviorPage";
            this.groupBoxFiles.ResumeLayout(false);
            this.groupBoxFiles.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numAutoSaveInterval)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numStationBackups)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
