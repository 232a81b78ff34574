/*
 * Maps graphics performance options under the RobotStudio key onto the page's controls: a
 * detail-level radio group with an auto choice, the checkBFC box, the numSSC number and a shadow
 * quality list. Reset and SetDefault convert stored or default values into control states, and
 * Apply converts the controls back and writes them. Every conversion therefore appears twice, and
 * the two directions must stay inverse. The detail level uses -2 for auto, checkBFC holds the
 * negation of Graphics.BackFaceCulling, and two helpers translate the shadow list index to and
 * from a texture size. Every control change marks the page modified.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations.Forms;
using System;
using System.ComponentModel;
using System.Windows.Forms;


namespace ValleTia.StationManagement
{
	/// <summary>
	/// Summary description for GraphicPerformance.
	/// </summary>
	[DesignTimeVisible(false)]
	public class PerformancePage : UserControl, ABB.Robotics.RobotStudio.Environment.IOptionsPage
	{
		#region Private members
		/// <summary>
		/// Set by every control change event and cleared by Reset and Apply; SetDefault leaves it
		/// to the change events.
		/// </summary>
		private bool m_modified;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.NumericUpDown numSSC;
		private System.Windows.Forms.CheckBox checkBFC;
		private System.Windows.Forms.RadioButton radioCoarse;
		private System.Windows.Forms.RadioButton radioMedium;
		private System.Windows.Forms.RadioButton radioFine;
		private System.Windows.Forms.RadioButton radioAuto;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
		private System.Windows.Forms.ComboBox comboBoxShadowQuality;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label2;
		private System.ComponentModel.Container components = null;

		#endregion Private members

		#region Construction
		public PerformancePage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Runs after InitializeComponent has created the controls; the change events it
			// triggers set Modified, which Reset clears at its end.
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
		private void InitializeComponent ()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PerformancePage));
            this.numSSC = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.checkBFC = new System.Windows.Forms.CheckBox();
            this.radioCoarse = new System.Windows.Forms.RadioButton();
            this.radioMedium = new System.Windows.Forms.RadioButton();
            this.radioFine = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.radioAuto = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.label4 = new System.Windows.Forms.Label();
            this.comboBoxShadowQuality = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.numSSC)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // numSSC
            // 
            resources.ApplyResources(this.numSSC, "numSSC");
            this.numSSC.Name = "numSSC";
            // Value changes, including those made by Reset and SetDefault, go through
            // control_Changed.
            this.numSSC.ValueChanged += new System.EventHandler(this.control_Changed);
            this.numSSC.KeyUp += new System.Windows.Forms.KeyEventHandler(this.numSSC_KeyUp);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // checkBFC
            // 
            resources.ApplyResources(this.checkBFC, "checkBFC");
            this.checkBFC.Name = "checkBFC";
            this.checkBFC.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // radioCoarse
            // 
            resources.ApplyResources(this.radioCoarse, "radioCoarse");
            this.radioCoarse.Name = "radioCoarse";
            this.radioCoarse.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // radioMedium
            // 
            resources.ApplyResources(this.radioMedium, "radioMedium");
            this.radioMedium.Name = "radioMedium";
            this.radioMedium.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // radioFine
            // 
            resources.ApplyResources(this.radioFine, "radioFine");
            this.radioFine.Name = "radioFine";
            this.radioFine.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // radioAuto
            // 
            resources.ApplyResources(this.radioAuto, "radioAuto");
            this.radioAuto.Name = "radioAuto";
            this.radioAuto.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioAuto);
            // All four radio buttons share this group box, so checking one clears the others and
            // at most one detail level is selected.
            this.groupBox1.Controls.Add(this.radioFine);
            this.groupBox1.Controls.Add(this.radioMedium);
            this.groupBox1.Controls.Add(this.radioCoarse);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.label3);
            this.flowLayoutPanel1.Controls.Add(this.numSSC);
            this.flowLayoutPanel1.Controls.Add(this.label1);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // flowLayoutPanel2
            // 
            resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
            this.flowLayoutPanel2.Controls.Add(this.label4);
            this.flowLayoutPanel2.Controls.Add(this.comboBoxShadowQuality);
            this.flowLayoutPanel2.Controls.Add(this.label2);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // comboBoxShadowQuality
            // 
            this.comboBoxShadowQuality.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxShadowQuality.FormattingEnabled = true;
            // The three items are in the order GetTextureSize maps to 512, 1024 and 2048. As a
            // DropDownList the box takes no free text, so SelectedIndex is 0, 1, 2, or -1 for no
            // selection.
            this.comboBoxShadowQuality.Items.AddRange(new object[] {
            resources.GetString("comboBoxShadowQuality.Items"),
            resources.GetString("comboBoxShadowQuality.Items1"),
            resources.GetString("comboBoxShadowQuality.Items2")});
            resources.ApplyResources(this.comboBoxShadowQuality, "comboBoxShadowQuality");
            this.comboBoxShadowQuality.Name = "comboBoxShadowQuality";
            // This list has its own handler, which sets Modified just as control_Changed does.
            this.comboBoxShadowQuality.SelectedIndexChanged += new System.EventHandler(this.comboBoxShadowQuality_SelectedIndexChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // PerformancePage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.flowLayoutPanel2);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.checkBFC);
            this.Name = "PerformancePage";
            ((System.ComponentModel.ISupportInitialize)(this.numSSC)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		#region Event handlers

		private void control_Changed(object sender, System.EventArgs e) 
		{
			this.Modified = true;
		}
		private void numSSC_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			this.numSSC.Value.ToString();
		}

		/// <summary>
		/// Turns the selected shadow list index into a texture size for Apply: 0 gives 512, 1 gives
		/// 1024, 2 gives 2048, and any other index, including -1 for no selection, also gives 2048.
		/// </summary>
		private int GetTextureSize()
		{
			switch(this.comboBoxShadowQuality.SelectedIndex)
			{
				case 0:
					return 512;
				case 1:
					return 1024;
				case 2: 
					return 2048;
				default:
					return 2048;
			}
		}
		
		/// <summary>
		/// Inverse of GetTextureSize, used by Reset and SetDefault: 512, 1024 and 2048 give indexes
		/// 0, 1 and 2. Any other size gives -1, which leaves the list with no selection, and a
		/// later Apply then writes 2048.
		/// </summary>
		private int IndexFromTextureSize(int sz)
		{
			switch(sz)
			{
				case 512:
					return 0;
				case 1024:
					return 1;
				case 2048: 
					return 2;
				default:
					return -1;
			}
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
			// -2 stands for the auto choice, the same value Reset and SetDefault test to check
			// radioAuto. It is kept when radioAuto is checked or when no radio button is checked.
			GraphicDetailLevel level =(GraphicDetailLevel) (-2);
			if ( this.radioFine.Checked )
			{
				level = GraphicDetailLevel.Fine;
			}
			else if ( this.radioMedium.Checked )
			{
				level = GraphicDetailLevel.Medium;
			}
			else if ( this.radioCoarse.Checked )
			{
				level = GraphicDetailLevel.Coarse;
			}

			// The level is stored as an int, so the auto value -2 survives the round trip through
			// the options.
			Options.SetValue("RobotStudio", "Graphics.DetailLevel", (int)level);
			// Stored inverted: a checked checkBFC box writes false to Graphics.BackFaceCulling,
			// and Reset and SetDefault negate the value again when reading.
			Options.SetValue("RobotStudio", "Graphics.BackFaceCulling",!this.checkBFC.Checked);
			// NumericUpDown holds a decimal while the option is a double, so the value is
			// converted here and converted back in Reset and SetDefault.
			Options.SetValue("RobotStudio", "Graphics.ScreenSizeCulling", decimal.ToDouble(this.numSSC.Value));
			Options.SetValue("RobotStudio", "Graphics.ShadowTextureSize", GetTextureSize());

			this.Modified = false;
		}

		public void Reset()
		{
			GraphicDetailLevel level = (GraphicDetailLevel) Options.GetValue("RobotStudio", "Graphics.DetailLevel");
			// Each radio button is set from its own comparison. A stored level that matches none
			// of the four values leaves all of them clear, and Apply would then write -2.
			radioAuto.Checked = ((int) level == -2);
			this.radioFine.Checked = ( level== GraphicDetailLevel.Fine );
			this.radioMedium.Checked = ( level==GraphicDetailLevel.Medium );
			this.radioCoarse.Checked = ( level==GraphicDetailLevel.Coarse );

			this.checkBFC.Checked=!(Boolean) Options.GetValue("RobotStudio", "Graphics.BackFaceCulling");
			// The stored double is cast to decimal, and the NumericUpDown setter throws if the
			// result falls outside the control's Minimum and Maximum, which come from the
			// resources.
			this.numSSC.Value=(decimal)(Double) Options.GetValue("RobotStudio", "Graphics.ScreenSizeCulling");

			// An unknown texture size yields -1, which clears the list selection instead of
			// throwing.
			this.comboBoxShadowQuality.SelectedIndex = IndexFromTextureSize((int)Options.GetValue("RobotStudio", "Graphics.ShadowTextureSize"));

			// This must stay last, because the assignments above raise change events that set
			// Modified.
			this.Modified = false;

		}

		/// <summary>
		/// Loads the default values the same way Reset loads stored ones, but leaves Modified to
		/// the change events, so it becomes true only when some control actually changes.
		/// </summary>
		public void SetDefault()
		{
			GraphicDetailLevel level = (GraphicDetailLevel) Options.GetDefaultValue("RobotStudio", "Graphics.DetailLevel");
			radioAuto.Checked = ((int) level == -2);

			this.radioFine.Checked = ( level== GraphicDetailLevel.Fine );
			this.radioMedium.Checked = ( level==GraphicDetailLevel.Medium );
			this.radioCoarse.Checked = ( level==GraphicDetailLevel.Coarse );

			this.checkBFC.Checked=!(Boolean) Options.GetDefaultValue("RobotStudio", "Graphics.BackFaceCulling");
			this.numSSC.Value=(decimal)(Double) Options.GetDefaultValue("RobotStudio", "Graphics.ScreenSizeCulling");

			this.comboBoxShadowQuality.SelectedIndex = IndexFromTextureSize((int)Options.GetDefaultValue("RobotStudio", "Graphics.ShadowTextureSize"));
		}

		public bool HasErrors()
		{
			// no data that can be wrong
			return false;
		}

		public string Id
		{
			get 
			{
				return "GraphicPerformance";
			}
		}

		public string Caption
		{
			get 
			{
				// Caption and Description return the same string.
				return OptionStrings.PerformancePage;
			}
		}

		public string Description
		{
			get 
			{
				return OptionStrings.PerformancePage;
			}
		}

		public string GroupCaption
		{
			get 
			{
				// Groups this page with GeometryPage, which returns the same group caption.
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
		
		private void comboBoxShadowQuality_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.Modified = true;
		}
	}
}
