namespace ValleTia.StationManagement
{
  partial class StereoOptionsPage
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    #region Windows Form Designer generated code

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing )
    {
      if( disposing && ( components != null ) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.groupBoxRift = new System.Windows.Forms.GroupBox();
      this.labelHeadset = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.trackBarRiftQuality = new System.Windows.Forms.TrackBar();
      this.checkBoxRiftMirror = new System.Windows.Forms.CheckBox();
      this.groupBoxOverrides = new System.Windows.Forms.GroupBox();
      this.checkBoxDisableAA = new System.Windows.Forms.CheckBox();
      this.timerStatus = new System.Windows.Forms.Timer(this.components);
      this.timer1 = new System.Windows.Forms.Timer(this.components);
      this.groupBoxRift.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.trackBarRiftQuality)).BeginInit();
      this.groupBoxOverrides.SuspendLayout();
      this.SuspendLayout();
      // 
      // groupBoxRift
      // 
      this.groupBoxRift.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.groupBoxRift.Controls.Add(this.labelHeadset);
      this.groupBoxRift.Controls.Add(this.label1);
      this.groupBoxRift.Controls.Add(this.trackBarRiftQuality);
      this.groupBoxRift.Controls.Add(this.checkBoxRiftMirror);
      this.groupBoxRift.Location = new System.Drawing.Point(3, 3);
      this.groupBoxRift.Name = "groupBoxRift";
      this.groupBoxRift.Size = new System.Drawing.Size(303, 139);
      this.groupBoxRift.TabIndex = 0;
      this.groupBoxRift.TabStop = false;
      this.groupBoxRift.Text = "Oculus Rift";
      // 
      // labelHeadset
      // 
      this.labelHeadset.AutoSize = true;
      this.labelHeadset.Location = new System.Drawing.Point(9, 104);
      this.labelHeadset.Name = "labelHeadset";
      this.labelHeadset.Size = new System.Drawing.Size(113, 13);
      this.labelHeadset.TabIndex = 3;
      this.labelHeadset.Text = "Headset Available: {0}";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(6, 47);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(39, 13);
      this.label1.TabIndex = 2;
      this.label1.Text = "Quality";
      // 
      // trackBarRiftQuality
      // 
      this.trackBarRiftQuality.Location = new System.Drawing.Point(4, 63);
      this.trackBarRiftQuality.Maximum = 100;
      this.trackBarRiftQuality.Minimum = 50;
      this.trackBarRiftQuality.Name = "trackBarRiftQuality";
      this.trackBarRiftQuality.Size = new System.Drawing.Size(282, 45);
      this.trackBarRiftQuality.SmallChange = 5;
      this.trackBarRiftQuality.TabIndex = 1;
      this.trackBarRiftQuality.TickFrequency = 5;
      this.trackBarRiftQuality.Value = 50;
      this.trackBarRiftQuality.Scroll += new System.EventHandler(this.trackBarRiftQuality_Scroll);
      // 
      // checkBoxRiftMirror
      // 
      this.checkBoxRiftMirror.AutoSize = true;
      this.checkBoxRiftMirror.Location = new System.Drawing.Point(7, 20);
      this.checkBoxRiftMirror.Name = "checkBoxRiftMirror";
      this.checkBoxRiftMirror.Size = new System.Drawing.Size(87, 17);
      this.checkBoxRiftMirror.TabIndex = 0;
      this.checkBoxRiftMirror.Text = "Mirror Output";
      this.checkBoxRiftMirror.UseVisualStyleBackColor = true;
      this.checkBoxRiftMirror.CheckedChanged += new System.EventHandler(this.checkBoxRiftMirror_CheckedChanged);
      // 
      // groupBoxOverrides
      // 
      this.groupBoxOverrides.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.groupBoxOverrides.Controls.Add(this.checkBoxDisableAA);
      this.groupBoxOverrides.Location = new System.Drawing.Point(3, 148);
      this.groupBoxOverrides.Name = "groupBoxOverrides";
      this.groupBoxOverrides.Size = new System.Drawing.Size(302, 113);
      this.groupBoxOverrides.TabIndex = 1;
      this.groupBoxOverrides.TabStop = false;
      this.groupBoxOverrides.Text = "Override Settings";
      // 
      // checkBoxDisableAA
      // 
      this.checkBoxDisableAA.AutoSize = true;
      this.checkBoxDisableAA.Location = new System.Drawing.Point(6, 42);
      this.checkBoxDisableAA.Name = "checkBoxDisableAA";
      this.checkBoxDisableAA.Size = new System.Drawing.Size(121, 17);
      this.checkBoxDisableAA.TabIndex = 2;
      this.checkBoxDisableAA.Text = "Disable Anti-Aliasing";
      this.checkBoxDisableAA.UseVisualStyleBackColor = true;
      this.checkBoxDisableAA.CheckedChanged += new System.EventHandler(this.checkBoxDisableAA_CheckedChanged);
      // 
      // timerStatus
      // 
      this.timerStatus.Enabled = true;
      this.timerStatus.Interval = 500;
      this.timerStatus.Tick += new System.EventHandler(this.timerStatus_Tick);
      // 
      // StereoOptionsPage
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.groupBoxOverrides);
      this.Controls.Add(this.groupBoxRift);
      this.Name = "StereoOptionsPage";
      this.Size = new System.Drawing.Size(309, 269);
      this.groupBoxRift.ResumeLayout(false);
      this.groupBoxRift.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.trackBarRiftQuality)).EndInit();
      this.groupBoxOverrides.ResumeLayout(false);
      this.groupBoxOverrides.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.GroupBox groupBoxRift;
    private System.Windows.Forms.CheckBox checkBoxRiftMirror;
    private System.Windows.Forms.TrackBar trackBarRiftQuality;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.GroupBox groupBoxOverrides;
    private System.Windows.Forms.Label labelHeadset;
    private System.Windows.Forms.CheckBox checkBoxDisableAA;
    private System.Windows.Forms.Timer timerStatus;
    private System.Windows.Forms.Timer timer1;
  }
}
