/*
 * Edits the Mechanism options under the RobotStudio key: an approach vector and a travel vector,
 * each picked from a six-item combo box, plus the JumpCheckConfig check box. The combo selections
 * are saved as their indexes, so the item order in the resources must match the stored values.
 * Every control change sets Modified, and Apply refuses to save a pair that IsAxisValid rejects.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;


namespace ValleTia.StationManagement
{
	/// <summary>
	/// Option page for the mechanism approach and travel vectors.
	/// </summary>
	[DesignTimeVisible(false)]
	public class MechanismPage : System.Windows.Forms.UserControl, ABB.Robotics.RobotStudio.Environment.IOptionsPage
	{
		#region Private members

		private bool m_modified;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox comboBoxVecApproach;
		private System.Windows.Forms.ComboBox comboBoxVecTravel;
		private System.Windows.Forms.CheckBox checkBoxCfg;
		private System.ComponentModel.Container components = null;

		#endregion Private members

		#region Construction
		public MechanismPage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Reset raises change events as it fills the controls, so it must clear Modified after
			// the assignments, not before.
			Reset();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MechanismPage));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBoxVecApproach = new System.Windows.Forms.ComboBox();
            this.comboBoxVecTravel = new System.Windows.Forms.ComboBox();
            this.checkBoxCfg = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // comboBoxVecApproach
            // 
            resources.ApplyResources(this.comboBoxVecApproach, "comboBoxVecApproach");
            this.comboBoxVecApproach.Items.AddRange(new object[] {
            resources.GetString("comboBoxVecApproach.Items"),
            resources.GetString("comboBoxVecApproach.Items1"),
            resources.GetString("comboBoxVecApproach.Items2"),
            resources.GetString("comboBoxVecApproach.Items3"),
            resources.GetString("comboBoxVecApproach.Items4"),
            resources.GetString("comboBoxVecApproach.Items5")});
            this.comboBoxVecApproach.Name = "comboBoxVecApproach";
            this.comboBoxVecApproach.SelectedIndexChanged += new System.EventHandler(this.control_Changed);
            // 
            // comboBoxVecTravel
            // 
            resources.ApplyResources(this.comboBoxVecTravel, "comboBoxVecTravel");
            this.comboBoxVecTravel.Items.AddRange(new object[] {
            resources.GetString("comboBoxVecTravel.Items"),
            resources.GetString("comboBoxVecTravel.Items1"),
            resources.GetString("comboBoxVecTravel.Items2"),
            resources.GetString("comboBoxVecTravel.Items3"),
            resources.GetString("comboBoxVecTravel.Items4"),
            resources.GetString("comboBoxVecTravel.Items5")});
            this.comboBoxVecTravel.Name = "comboBoxVecTravel";
            this.comboBoxVecTravel.SelectedIndexChanged += new System.EventHandler(this.control_Changed);
            // 
            // checkBoxCfg
            // 
            resources.ApplyResources(this.checkBoxCfg, "checkBoxCfg");
            this.checkBoxCfg.Name = "checkBoxCfg";
            this.checkBoxCfg.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // MechanismPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBoxCfg);
            this.Controls.Add(this.comboBoxVecTravel);
            this.Controls.Add(this.comboBoxVecApproach);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "MechanismPage";
            this.ResumeLayout(false);

		}
		#endregion

		#region Event handlers

		private void control_Changed(object sender, System.EventArgs e) 
		{
			this.Modified = true;
		}

		#endregion Event handlers

		#region IOptionsPage Members

		public bool Modified
		{
			get
			{
				return m_modified;
			}
			set
			{
				m_modified = value;
			}
		}

		public void Apply()
		{
			if(!IsAxisValid())
			{
				MessageBox.Show(OptionStrings.INVALID_AXIS_FOR_TRAVEL_AND_APPROACH);
				// Nothing is written and Modified stays set, so the user can correct the axes and
				// apply again.
				return;
			}

			
			Options.SetValue("RobotStudio", "Mechanism.ApproachVector", comboBoxVecApproach.SelectedIndex);
			Options.SetValue("RobotStudio", "Mechanism.TravelVector", comboBoxVecTravel.SelectedIndex);
			
			Options.SetValue("RobotStudio", "Mechanism.JumpCheckConfig",checkBoxCfg.Checked);

			this.Modified = false;
		}

		public void Reset()
		{
			
			// Unboxing needs the stored option to be an int, and an index outside 0 to 5 makes the
			// SelectedIndex setter throw.
			comboBoxVecApproach.SelectedIndex = (int) Options.GetValue("RobotStudio", "Mechanism.ApproachVector");
			comboBoxVecTravel.SelectedIndex = (int) Options.GetValue("RobotStudio", "Mechanism.TravelVector");
			checkBoxCfg.Checked=(Boolean) Options.GetValue("RobotStudio", "Mechanism.JumpCheckConfig");
			
			
			this.Modified = false;
		}

		/// <summary>
		/// Modified is set here only by the change events, so it stays unchanged when the defaults
		/// equal the current selections.
		/// </summary>
		public void SetDefault()
		{
			
			comboBoxVecApproach.SelectedIndex = (int) Options.GetDefaultValue("RobotStudio", "Mechanism.ApproachVector");
			comboBoxVecTravel.SelectedIndex = (int) Options.GetDefaultValue("RobotStudio", "Mechanism.TravelVector");
			checkBoxCfg.Checked= (Boolean) Options.GetDefaultValue("RobotStudio", "Mechanism.JumpCheckConfig");
		}

		/// <summary>
		/// Checks if the approach and travel axis are not the same or opposite directions.
		/// </summary>
		/// <returns>true if the selected travel and approach axes are okay</returns>
		private bool IsAxisValid()
		{
			int approach = comboBoxVecApproach.SelectedIndex;
			int travel = comboBoxVecTravel.SelectedIndex;

			// Indexes i and i+3 share a remainder and count as the same axis: approach 0 with
			// travel 3 is rejected, while 1 with 5 (remainders 1 and 2) passes. With no selection,
			// -1 % 3 is -1, so two empty boxes are rejected too.
			int approachMod = approach % 3;
			int travelMod = travel % 3;

			if(approachMod == travelMod)
				return false;

			return true;
		}

		public bool HasErrors()
		{
			return !IsAxisValid();
		}

		public string Id
		{
			get 
			{
				return "Mechanism";
			}
		}

		public string Caption
		{
			get 
			{
				return OptionStrings.MechanismPage;
			}
		}

		public string Description
		{
			get 
			{
				return OptionStrings.MechanismPage;
			}
		}

		public string GroupCaption
		{
			get 
			{
				return OptionStrings.PAGE_ROBOTICS;
			}
		}

		public Control PageControl
		{
			get 
			{
				return this;
			}
		}

		#endregion
	}
}
