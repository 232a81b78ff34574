/*
 * Shows three check boxes for the fine, medium and coarse geometry detail levels and keeps them in
 * step with the matching Geometry options under the RobotStudio key. Reset loads the stored
 * values, SetDefault loads the default ones, and Apply writes the boxes back and clears Modified.
 * While those methods change the boxes they set the shared m_settingValues flag, so the change
 * handler ignores their changes. For clicks by the user, the handler keeps at least one box
 * checked.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;


namespace ValleTia.StationManagement
{
	/// <summary>
	/// Option page for the geometry detail levels.
	/// </summary>
	[DesignTimeVisible(false)]
	public class GeometryPage : UserControl, ABB.Robotics.RobotStudio.Environment.IOptionsPage
	{
		#region Private members

		private bool m_modified;
		/// <summary>
		/// Set while code, not the user, changes a box, so the change handler returns at once
		/// instead of marking the page modified or forcing a box back on.
		/// </summary>
		bool m_settingValues = false;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox checkBoxFine;
		private System.Windows.Forms.CheckBox checkBoxMedium;
		private System.Windows.Forms.CheckBox checkBoxCoarse;
		private System.Windows.Forms.ErrorProvider errorProviderNumTextBoxValidation;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.ComponentModel.IContainer components;

		#endregion Private members

		#region Construction
		public GeometryPage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			Reset();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GeometryPage));
            this.label1 = new System.Windows.Forms.Label();
            this.errorProviderNumTextBoxValidation = new System.Windows.Forms.ErrorProvider(this.components);
            this.checkBoxFine = new System.Windows.Forms.CheckBox();
            this.checkBoxMedium = new System.Windows.Forms.CheckBox();
            this.checkBoxCoarse = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderNumTextBoxValidation)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // errorProviderNumTextBoxValidation
            // 
            this.errorProviderNumTextBoxValidation.ContainerControl = this;
            // 
            // checkBoxFine
            // 
            resources.ApplyResources(this.checkBoxFine, "checkBoxFine");
            this.checkBoxFine.Name = "checkBoxFine";
            this.checkBoxFine.UseVisualStyleBackColor = true;
            this.checkBoxFine.CheckedChanged += new System.EventHandler(this.checkBoxEnabled_CheckedChanged);
            // 
            // checkBoxMedium
            // 
            resources.ApplyResources(this.checkBoxMedium, "checkBoxMedium");
            this.checkBoxMedium.Name = "checkBoxMedium";
            this.checkBoxMedium.UseVisualStyleBackColor = true;
            this.checkBoxMedium.CheckedChanged += new System.EventHandler(this.checkBoxEnabled_CheckedChanged);
            // 
            // checkBoxCoarse
            // 
            resources.ApplyResources(this.checkBoxCoarse, "checkBoxCoarse");
            this.checkBoxCoarse.Name = "checkBoxCoarse";
            this.checkBoxCoarse.UseVisualStyleBackColor = true;
            this.checkBoxCoarse.CheckedChanged += new System.EventHandler(this.checkBoxEnabled_CheckedChanged);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.checkBoxCoarse);
            this.groupBox1.Controls.Add(this.checkBoxMedium);
            this.groupBox1.Controls.Add(this.checkBoxFine);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // GeometryPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "GeometryPage";
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderNumTextBoxValidation)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            
		}
		#endregion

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
			Options.SetValue("RobotStudio", "Geometry.DetailFine.Enabled", this.checkBoxFine.Checked);
            Options.SetValue("RobotStudio", "Geometry.DetailMedium.Enabled", this.checkBoxMedium.Checked);
            Options.SetValue("RobotStudio", "Geometry.DetailCoarse.Enabled", this.checkBoxCoarse.Checked);

			this.Modified = false;
		}

		public void Reset()
		{
			m_settingValues=true;

			// Values are loaded as stored, even if all three are false, because the at-least-one
			// rule lives only in the change handler, which the flag mutes here.
			this.checkBoxFine.Checked=(Boolean) Options.GetValue("RobotStudio", "Geometry.DetailFine.Enabled");
			this.checkBoxMedium.Checked=(Boolean) Options.GetValue("RobotStudio", "Geometry.DetailMedium.Enabled");
			this.checkBoxCoarse.Checked=(Boolean) Options.GetValue("RobotStudio", "Geometry.DetailCoarse.Enabled");

			this.Modified = false;

			m_settingValues=false;
		}

		public void SetDefault()
		{
			m_settingValues=true;

			this.checkBoxFine.Checked= (Boolean) Options.GetDefaultValue("RobotStudio", "Geometry.DetailFine.Enabled");
			this.checkBoxMedium.Checked= (Boolean) Options.GetDefaultValue("RobotStudio", "Geometry.DetailMedium.Enabled");
			this.checkBoxCoarse.Checked= (Boolean) Options.GetDefaultValue("RobotStudio", "Geometry.DetailCoarse.Enabled");
			// Unlike Reset, this reports pending changes even when the defaults match the current
			// boxes.
			this.Modified = true;

			m_settingValues=false;
		}

		public bool HasErrors()
		{

			return (false);
		}

		private void checkBoxEnabled_CheckedChanged(object sender, System.EventArgs e)
		{
			if (m_settingValues)
				return;

			// If this click cleared the last box, for example the user unchecks Coarse while Fine
			// and Medium are already off, the sender is checked again under the flag. The nested
			// CheckedChanged then returns early, and Modified is left as it was.
			if ( (!this.checkBoxFine.Checked)  &&  (!this.checkBoxMedium.Checked)  &&  (!this.checkBoxCoarse.Checked))
			{
				m_settingValues=true;
				((CheckBox)sender).Checked=true;
				m_settingValues=false;
				return;
			}
			this.Modified = true;

		}

		public string Id
		{
			get 
			{
				return "Geometry";
			}
		}

		public string Caption
		{
			get 
			{
				return OptionStrings.GeometryPage;
			}
		}

		public string Description
		{
			get 
			{
				return OptionStrings.GeometryPage;
			}
		}

		public string GroupCaption
		{
			get 
			{
				return OptionStrings.PAGE_GRAPHICS;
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

		private void numericTextBox1_ValueChanged(object sender, System.EventArgs e)
		{
			this.Modified = true;
		}
	}
}
