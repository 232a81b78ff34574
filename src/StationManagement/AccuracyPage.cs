/*
 * Lets the user edit three simulator options: the time step, the speed factor and the full-speed
 * flag. Reset and SetDefault load stored or default values into two track bars and a check box.
 * The change handlers update the labels and raise Modified, and Apply writes the controls back and
 * clears Modified. The time step is kept as an index into _resolutions and the speed as tenths.
 */
namespace ValleTia.StationManagement
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;


	[DesignTimeVisible(false)]
	public class AccuracyPage : UserControl, ABB.Robotics.RobotStudio.Environment.IOptionsPage
	{
		/// <summary>
		/// Raised by the control change handlers and cleared by Apply and Reset.
		/// </summary>
		private bool m_modified = false;

		public AccuracyPage()
		{
			InitializeComponent();

			this.trackBarStep.Minimum = 0;
			// Field initializers run before the constructor body, so _resolutions is already
			// filled here. Its eight entries give a slider range of 0 to 7.
			this.trackBarStep.Maximum = _resolutions.Length - 1;
			
			Reset();
		}

		#region IOptionsPage Members

		public bool Modified
		{
			get { return m_modified; }
			set { m_modified = value; }
		}
			
		public void Apply()
		{
			ABB.Robotics.RobotStudio.Options.SetValue("RobotStudio","Simulator.Resolution",this._resolutions[this.trackBarStep.Value]);
			// Slider values 1 to 20 are written as speed factors 0.1 to 2.0.
			ABB.Robotics.RobotStudio.Options.SetValue("RobotStudio","Simulator.Speed",this.trackBarSpeed.Value*0.1);
			ABB.Robotics.RobotStudio.Options.SetValue("RobotStudio","Simulator.FullSpeed",this.checkBoxFullSpeed.Checked);

			Modified = false;
		}

		public void Reset()
		{
			// Every entry is a multiple of 12 ms, so dividing by 12 and subtracting one gives the
			// index. For example, 36 gives 3 - 1 = 2, and 40 truncates to 3 and also gives 2.
			int index = (int)(Convert.ToDouble(ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio","Simulator.Resolution"))/12.0)-1;

			// Out-of-range values are clamped. For example, 0 ms gives -1, which becomes 0, and
			// 120 ms gives 9, which becomes 7.
			if(index < 0)
			{
				index = 0;
			}
			else if(index > this.trackBarStep.Maximum)
			{
				index = this.trackBarStep.Maximum;
			}

			this.trackBarStep.Value = index;
			// A stored 1.5 becomes slider value 15. TrackBar.Value throws if the result falls
			// outside 1 to 20.
			this.trackBarSpeed.Value = Convert.ToInt32((double)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio","Simulator.Speed")*10);
			
			this.checkBoxFullSpeed.Checked = (bool)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio","Simulator.FullSpeed");

			// Setting the controls fires their handlers, which raise Modified, so it is cleared
			// last.
			Modified = false;
		}

		/// <summary>
		/// Uses the same index and scale rules as Reset but does not clear Modified, so any change
		/// the defaults cause counts as an edit.
		/// </summary>
		public void SetDefault()
		{
			int index = (int)(Convert.ToDouble(ABB.Robotics.RobotStudio.Options.GetDefaultValue("RobotStudio","Simulator.Resolution"))/12.0)-1;
			
			if(index < 0)
			{
				index = 0;
			}
			else if(index > this.trackBarStep.Maximum)
			{
				index = this.trackBarStep.Maximum;
			}

			this.trackBarStep.Value = index;
			this.trackBarSpeed.Value = Convert.ToInt32((double)ABB.Robotics.RobotStudio.Options.GetDefaultValue("RobotStudio","Simulator.Speed")*10);
			
			this.checkBoxFullSpeed.Checked = (bool)ABB.Robotics.RobotStudio.Options.GetDefaultValue("RobotStudio","Simulator.FullSpeed");
		}
		public bool HasErrors()
		{
			return false;
		}

		#endregion

		private double[] _resolutions = {12,24,36,48,60,72,84,96};
		
		private void trackBarSpeed_ValueChanged(object sender, System.EventArgs e)
		{
			this.labelSpeed.Text = (10*this.trackBarSpeed.Value).ToString() + "%";
			Modified = true;
		}

		private void trackBarStep_ValueChanged(object sender, System.EventArgs e)
		{
			this.labelStep.Text = this._resolutions[this.trackBarStep.Value].ToString() + " ms";
			Modified = true;

		}

		private void checkRecord_CheckedChanged(object sender, System.EventArgs e)
		{
			Modified = true;
		}

		private void checkBoxFullSpeed_CheckedChanged(object sender, System.EventArgs e)
		{
			// Disables manual speed while full speed is checked. Apply still writes the slider's
			// speed.
			this.trackBarSpeed.Enabled = this.labelSpeed.Enabled = !checkBoxFullSpeed.Checked;
			Modified = true;
		}

		private void checkBoxAsync_CheckedChanged(object sender, System.EventArgs e)
		{
			Modified = true;
		}

		#region IOptionsPage Members for property Id

		public string Id
		{
			get { return "SimulationAccuracy"; }
		}

		#endregion

		#region IOptionsPage Members for property Caption

		public string Caption
		{
			get { return OptionStrings.AccuracyPage; }
		}

		#endregion
		
		#region IOptionsPage Members for property Description

		public string Description
		{
			get { return OptionStrings.AccuracyPage; }
		}

		#endregion

		#region IOptionsPage Members for property GroupCaption

		public string GroupCaption
		{
			get { return OptionStrings.PAGE_SIMULATION; }
		}

		#endregion

		#region IOptionsPage Members for property Control

		public Control PageControl
		{
			get { return this; }
		}

		#endregion

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AccuracyPage));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.checkBoxFullSpeed = new System.Windows.Forms.CheckBox();
			this.trackBarSpeed = new System.Windows.Forms.TrackBar();
			this.labelSpeed = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.labelStep = new System.Windows.Forms.Label();
			this.trackBarStep = new System.Windows.Forms.TrackBar();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed)).BeginInit();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackBarStep)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this.checkBoxFullSpeed);
			this.groupBox1.Controls.Add(this.trackBarSpeed);
			this.groupBox1.Controls.Add(this.labelSpeed);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// checkBoxFullSpeed
			// 
			resources.ApplyResources(this.checkBoxFullSpeed, "checkBoxFullSpeed");
			this.checkBoxFullSpeed.Name = "checkBoxFullSpeed";
			this.checkBoxFullSpeed.UseVisualStyleBackColor = true;
			this.checkBoxFullSpeed.CheckedChanged += new System.EventHandler(this.checkBoxFullSpeed_CheckedChanged);
			// 
			// trackBarSpeed
			// 
			resources.ApplyResources(this.trackBarSpeed, "trackBarSpeed");
			this.trackBarSpeed.Maximum = 20;
			this.trackBarSpeed.Minimum = 1;
			this.trackBarSpeed.Name = "trackBarSpeed";
			this.trackBarSpeed.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
			this.trackBarSpeed.Value = 10;
			this.trackBarSpeed.ValueChanged += new System.EventHandler(this.trackBarSpeed_ValueChanged);
			// 
			// labelSpeed
			// 
			resources.ApplyResources(this.labelSpeed, "labelSpeed");
			this.labelSpeed.Name = "labelSpeed";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// groupBox2
			// 
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Controls.Add(this.labelStep);
			this.groupBox2.Controls.Add(this.trackBarStep);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// labelStep
			// 
			resources.ApplyResources(this.labelStep, "labelStep");
			this.labelStep.Name = "labelStep";
			// 
			// trackBarStep
			// 
			resources.ApplyResources(this.trackBarStep, "trackBarStep");
			this.trackBarStep.Maximum = 7;
			this.trackBarStep.Name = "trackBarStep";
			this.trackBarStep.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
			this.trackBarStep.Value = 1;
			this.trackBarStep.ValueChanged += new System.EventHandler(this.trackBarStep_ValueChanged);
			// 
			// AccuracyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Name = "AccuracyPage";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackBarSpeed)).EndInit();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackBarStep)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region Private fields
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TrackBar trackBarSpeed;
		private System.Windows.Forms.Label labelSpeed;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label labelStep;
		private System.Windows.Forms.TrackBar trackBarStep;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox checkBoxFullSpeed;
		private System.ComponentModel.IContainer components;
		#endregion
	}
}
