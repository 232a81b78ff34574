/*
 * Lets the user edit the graphics options in the options store. Reset and SetDefault copy stored
 * or default values into the controls. The change handlers raise Modified and keep dependent
 * controls enabled only when their parent option is on. Apply writes everything back and clears
 * Modified. It also pushes a changed multisample count to every open GraphicControl at once, and a
 * changed default font only sets RestartRequired. Anti-aliasing is held on the slider as a power
 * of two, font names come from the file names in the fonts folder, and HasErrors reports an
 * invalid grid spacing.
 */
namespace ValleTia.StationManagement {
	using ABB.Robotics.RobotStudio.Environment;
	using ABB.Robotics.RobotStudio.Stations.Forms;
	using ValleTia.GUISupport;
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;
	using Options = ABB.Robotics.RobotStudio.Options;

	[DesignTimeVisible(false)]
	internal class AppearancePage : UserControl, IOptionsPage {
		/// <summary>
		/// Raised by the change handlers and cleared by Apply and Reset.
		/// </summary>
		private bool m_modified;
		private Button buttonBGColor;
		private CheckBox checkFloor;
		private CheckBox checkUCSGrid;
		private CheckBox checkCSys;
		private ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox numGridSpace;
		private CheckBox checkTransp;
		/// <summary>
		/// Linked to numGridSpace through its ErrorProviderControl to show its validation state.
		/// </summary>
		private ErrorProvider errorProviderNumTextBoxValidation;
		private CheckBox checkButtons;
		private Label label3;
		/// <summary>
		/// Holds the base-2 exponent of the multisample count, so 3 means 8 samples and 0 means
		/// off.
		/// </summary>
		private TrackBar trackBarAA;
		private Label labelAAMultiplier;
		private GroupBox groupBox5;
		private GroupBox groupBox2;
		private RadioButton radioOrtho;
		private RadioButton radioPerspective;
		private CheckBox checkBoxBackground;
		private CheckBox checkBoxAdvLighting;
		private ComboBox comboFont;
		private Label label2;
		private CheckBox checkUCSFrame;
		private Label label1;
		private System.ComponentModel.IContainer components;

		public AppearancePage() {
			InitializeComponent();
			// The maximum must be set before Reset assigns a value. A hardware maximum of 8 gives
			// 3.
			trackBarAA.Maximum = ConvertToTrackBarAAValue(GraphicControl.Capabilities.MaxMultiSampleCount);

			// The combo items must exist before Reset selects the stored font by name.
			comboFont.Items.AddRange(System.IO.Directory.GetFiles(System.IO.Path.Combine(AppConfiguration.DataDirectory, "Graphics", "Fonts")).Select((string fn) => {
				return System.IO.Path.GetFileNameWithoutExtension(fn);
			}).ToArray());

			Reset();
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AppearancePage));
			this.buttonBGColor = new System.Windows.Forms.Button();
			this.checkFloor = new System.Windows.Forms.CheckBox();
			this.checkUCSGrid = new System.Windows.Forms.CheckBox();
			this.checkCSys = new System.Windows.Forms.CheckBox();
			this.numGridSpace = new ABB.Robotics.RobotStudio.Stations.Forms.NumericTextBox();
			this.errorProviderNumTextBoxValidation = new System.Windows.Forms.ErrorProvider(this.components);
			this.checkTransp = new System.Windows.Forms.CheckBox();
			this.checkButtons = new System.Windows.Forms.CheckBox();
			this.trackBarAA = new System.Windows.Forms.TrackBar();
			this.label3 = new System.Windows.Forms.Label();
			this.labelAAMultiplier = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.comboFont = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.checkUCSFrame = new System.Windows.Forms.CheckBox();
			this.checkBoxAdvLighting = new System.Windows.Forms.CheckBox();
			this.checkBoxBackground = new System.Windows.Forms.CheckBox();
			this.radioOrtho = new System.Windows.Forms.RadioButton();
			this.radioPerspective = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.errorProviderNumTextBoxValidation)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarAA)).BeginInit();
			this.groupBox2.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonBGColor
			// 
			resources.ApplyResources(this.buttonBGColor, "buttonBGColor");
			this.buttonBGColor.Name = "buttonBGColor";
			this.buttonBGColor.Click += new System.EventHandler(this.buttonColor_Click);
			// 
			// checkFloor
			// 
			resources.ApplyResources(this.checkFloor, "checkFloor");
			this.checkFloor.Name = "checkFloor";
			this.checkFloor.CheckedChanged += new System.EventHandler(this.checkFloor_CheckedChanged);
			// 
			// checkUCSGrid
			// 
			resources.ApplyResources(this.checkUCSGrid, "checkUCSGrid");
			this.checkUCSGrid.Name = "checkUCSGrid";
			this.checkUCSGrid.CheckedChanged += new System.EventHandler(this.checkUCSGrid_CheckedChanged);
			// 
			// checkCSys
			// 
			resources.ApplyResources(this.checkCSys, "checkCSys");
			this.checkCSys.Name = "checkCSys";
			this.checkCSys.CheckedChanged += new System.EventHandler(this.control_Changed);
			// 
			// numGridSpace
			// 
			this.numGridSpace.ErrorProviderControl = this.errorProviderNumTextBoxValidation;
			resources.ApplyResources(this.numGridSpace, "numGridSpace");
			this.numGridSpace.MaxValue = 100;
			this.numGridSpace.MinValue = 0.01;
			this.numGridSpace.Name = "numGridSpace";
			this.numGridSpace.Quantity = ABB.Robotics.RobotStudio.BuiltinQuantity.Length;
			this.numGridSpace.ReadOnly = false;
			this.numGridSpace.ShowLabel = true;
			this.numGridSpace.StepSize = 1;
			this.numGridSpace.UserEdited = false;
			this.numGridSpace.Value = 0;
			this.numGridSpace.ValueChanged += new System.EventHandler(this.numGridSpace_ValueChanged);
			this.numGridSpace.IsValidChanged += new System.EventHandler(this.numericTextBox_IsValidChanged);
			// 
			// errorProviderNumTextBoxValidation
			// 
			this.errorProviderNumTextBoxValidation.ContainerControl = this;
			// 
			// checkTransp
			// 
			resources.ApplyResources(this.checkTransp, "checkTransp");
			this.checkTransp.Name = "checkTransp";
			this.checkTransp.CheckedChanged += new System.EventHandler(this.control_Changed);
			// 
			// checkButtons
			// 
			resources.ApplyResources(this.checkButtons, "checkButtons");
			this.checkButtons.Name = "checkButtons";
			this.checkButtons.UseVisualStyleBackColor = true;
			this.checkButtons.CheckedChanged += new System.EventHandler(this.control_Changed);
			// 
			// trackBarAA
			// 
			resources.ApplyResources(this.trackBarAA, "trackBarAA");
			this.trackBarAA.Maximum = 4;
			this.trackBarAA.Name = "trackBarAA";
			this.trackBarAA.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
			this.trackBarAA.ValueChanged += new System.EventHandler(this.trackBarAA_ValueChanged);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// labelAAMultiplier
			// 
			resources.ApplyResources(this.labelAAMultiplier, "labelAAMultiplier");
			this.labelAAMultiplier.Name = "labelAAMultiplier";
			// 
			// groupBox2
			// 
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Controls.Add(this.comboFont);
			this.groupBox2.Controls.Add(this.label2);
			this.groupBox2.Controls.Add(this.label3);
			this.groupBox2.Controls.Add(this.labelAAMultiplier);
			this.groupBox2.Controls.Add(this.trackBarAA);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// comboFont
			// 
			this.comboFont.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboFont.FormattingEnabled = true;
			resources.ApplyResources(this.comboFont, "comboFont");
			this.comboFont.Name = "comboFont";
			this.comboFont.SelectedIndexChanged += new System.EventHandler(this.comboFont_SelectedIndexChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// groupBox5
			// 
			resources.ApplyResources(this.groupBox5, "groupBox5");
			this.groupBox5.Controls.Add(this.checkUCSFrame);
			this.groupBox5.Controls.Add(this.checkBoxAdvLighting);
			this.groupBox5.Controls.Add(this.checkBoxBackground);
			this.groupBox5.Controls.Add(this.radioOrtho);
			this.groupBox5.Controls.Add(this.radioPerspective);
			this.groupBox5.Controls.Add(this.label1);
			this.groupBox5.Controls.Add(this.numGridSpace);
			this.groupBox5.Controls.Add(this.checkFloor);
			this.groupBox5.Controls.Add(this.checkTransp);
			this.groupBox5.Controls.Add(this.buttonBGColor);
			this.groupBox5.Controls.Add(this.checkButtons);
			this.groupBox5.Controls.Add(this.checkCSys);
			this.groupBox5.Controls.Add(this.checkUCSGrid);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.TabStop = false;
			// 
			// checkUCSFrame
			// 
			resources.ApplyResources(this.checkUCSFrame, "checkUCSFrame");
			this.checkUCSFrame.Name = "checkUCSFrame";
			this.checkUCSFrame.CheckedChanged += new System.EventHandler(this.control_Changed);
			// 
			// checkBoxAdvLighting
			// 
			resources.ApplyResources(this.checkBoxAdvLighting, "checkBoxAdvLighting");
			this.checkBoxAdvLighting.Name = "checkBoxAdvLighting";
			this.checkBoxAdvLighting.UseVisualStyleBackColor = true;
			this.checkBoxAdvLighting.CheckedChanged += new System.EventHandler(this.control_Changed);
			// 
			// checkBoxBackground
			// 
			resources.ApplyResources(this.checkBoxBackground, "checkBoxBackground");
			this.checkBoxBackground.Name = "checkBoxBackground";
			this.checkBoxBackground.UseVisualStyleBackColor = true;
			this.checkBoxBackground.CheckedChanged += new System.EventHandler(this.checkBoxBackground_CheckedChanged);
			// 
			// radioOrtho
			// 
			resources.ApplyResources(this.radioOrtho, "radioOrtho");
			this.radioOrtho.Name = "radioOrtho";
			this.radioOrtho.UseVisualStyleBackColor = true;
			this.radioOrtho.CheckedChanged += new System.EventHandler(this.control_Changed);
			// 
			// radioPerspective
			// 
			resources.ApplyResources(this.radioPerspective, "radioPerspective");
			this.radioPerspective.Checked = true;
			this.radioPerspective.Name = "radioPerspective";
			this.radioPerspective.TabStop = true;
			this.radioPerspective.UseVisualStyleBackColor = true;
			this.radioPerspective.CheckedChanged += new System.EventHandler(this.control_Changed);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// AppearancePage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBox5);
			this.Controls.Add(this.groupBox2);
			this.Name = "AppearancePage";
			((System.ComponentModel.ISupportInitialize)(this.errorProviderNumTextBoxValidation)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarAA)).EndInit();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			this.ResumeLayout(false);

		}

		private void checkBoxBackground_CheckedChanged(object sender, System.EventArgs e) {
			// The color button is enabled only when a custom background replaces the theme.
			this.buttonBGColor.Enabled = checkBoxBackground.Checked;
			Modified = true;
		}

		private void buttonColor_Click(object sender, System.EventArgs e) {
			// Marks the page modified only when the dialog reports a change. Apply reads the color
			// from this button's BackColor.
			if (Services.ShowColorDialog(sender as Button, false)) {
				Modified = true;
			}
		}

		private void checkFloor_CheckedChanged(object sender, System.EventArgs e) {
			// The floor transparency option is enabled only while the floor is shown.
			checkTransp.Enabled = checkFloor.Checked;
			Modified = true;
		}

		private void checkUCSGrid_CheckedChanged(object sender, System.EventArgs e) {
			numGridSpace.Enabled = checkUCSGrid.Checked;
			Modified = true;
		}

		private void numGridSpace_ValueChanged(object sender, System.EventArgs e) {
			// Keeps the spacing between 0.001 and 10. For example, 25 is set back to 10.
			if (this.numGridSpace.Value < 0.001) {
				this.numGridSpace.Value = 0.001;
			} else if (this.numGridSpace.Value > 10) {
				this.numGridSpace.Value = 10;
			}
			Modified = true;
		}

		private void control_Changed(object sender, System.EventArgs e) {
			Modified = true;
		}

		#region IOptionsPage Members

		public bool Modified {
			get { return m_modified; }
			set { m_modified = value; }
		}

		public void Apply() {
			// Turns the slider exponent into a sample count, so 2 gives 4. Only a changed count is
			// stored and applied to the open controls.
			int ms = 1 << trackBarAA.Value;
			if ((int)Options.GetValue("RobotStudio", "Graphics.MultiSampleCount") != ms) {
				Options.SetValue("RobotStudio", "Graphics.MultiSampleCount", ms);

				// apply multi sampling change directly
				foreach (GraphicControl ctrl in GraphicControl.GetAllGraphicControls()) {
					ctrl.MultiSampleCount = ms;
				}
			}

			// A new font is saved, but a restart is needed before it takes effect.
			if (!object.Equals(comboFont.SelectedItem, Options.GetValue("RobotStudio", "Graphics.DefaultFont"))) {
				Options.SetValue("RobotStudio", "Graphics.DefaultFont", comboFont.SelectedItem as string);
				Options.RestartRequired = true;
			}

			Options.SetValue("RobotStudio", "Graphics.AdvancedLighting", this.checkBoxAdvLighting.Checked);
			Options.SetValue("RobotStudio", "Graphics.Projection", (this.radioPerspective.Checked ? 0 : 1));
			// The check box means custom color, so the stored theme flag is its inverse.
			Options.SetValue("RobotStudio","Graphics.BackgroundTheme",(!this.checkBoxBackground.Checked));
			Options.SetValue("RobotStudio", "Graphics.BackgroundColor", this.buttonBGColor.BackColor);
			Options.SetValue("RobotStudio", "Graphics.ShowFloor", this.checkFloor.Checked);
			// Keeps the stored floor RGB and sets alpha to 102 when transparent, otherwise to 255.
			Options.SetValue("RobotStudio", "Graphics.FloorColor", Color.FromArgb((this.checkTransp.Checked ? 102 : 255), (Color)Options.GetValue("RobotStudio", "Graphics.FloorColor")));
			Options.SetValue("RobotStudio", "Graphics.ShowUCSGrid", this.checkUCSGrid.Checked);
			Options.SetValue("RobotStudio", "Graphics.ShowUCSFrame", this.checkUCSFrame.Checked);
			Options.SetValue("RobotStudio", "Graphics.GridSpace", this.numGridSpace.Value);
			Options.SetValue("RobotStudio", "Graphics.ShowCSys", this.checkCSys.Checked);
			Options.SetValue("RobotStudio", "Graphics.ShowControls", this.checkButtons.Checked);
			numGridSpace.UserEdited = false;
			Modified = false;
		}

		public void Reset() {
			// Caps the stored count at what the hardware supports. For example, a stored 16 with a
			// maximum of 8 gives 8, which becomes slider value 3.
			trackBarAA.Value = ConvertToTrackBarAAValue(Math.Min((int)Options.GetValue("RobotStudio", "Graphics.MultiSampleCount"), GraphicControl.Capabilities.MaxMultiSampleCount));
			comboFont.SelectedItem = (string)Options.GetValue("RobotStudio", "Graphics.DefaultFont");
			checkBoxAdvLighting.Checked = (bool)Options.GetValue("RobotStudio", "Graphics.AdvancedLighting");

			// Projection 0 means perspective, and any other value means orthographic.
			if ((int)Options.GetValue("RobotStudio", "Graphics.Projection") == 0) {
				radioPerspective.Checked = true;
			} else {
				radioOrtho.Checked = true;
			}
			checkBoxBackground.Checked = !(bool)Options.GetValue("RobotStudio","Graphics.BackgroundTheme");
			this.buttonBGColor.BackColor = (Color)Options.GetValue("RobotStudio", "Graphics.BackgroundColor");
			this.checkFloor.Checked = (bool)Options.GetValue("RobotStudio", "Graphics.ShowFloor");
			// Any alpha below 255 counts as transparent, not only the 102 that Apply writes.
			this.checkTransp.Checked = ((Color)Options.GetValue("RobotStudio", "Graphics.FloorColor")).A < 255;
			this.checkUCSGrid.Checked = (bool)Options.GetValue("RobotStudio", "Graphics.ShowUCSGrid");
			this.checkUCSFrame.Checked = (bool)Options.GetValue("RobotStudio", "Graphics.ShowUCSFrame");
			this.numGridSpace.Value = (double)Options.GetValue("RobotStudio", "Graphics.GridSpace");
			this.checkCSys.Checked = (bool)Options.GetValue("RobotStudio", "Graphics.ShowCSys");
			this.checkButtons.Checked = (bool)Options.GetValue("RobotStudio", "Graphics.ShowControls");
			this.numGridSpace.UserEdited = false;
			// The assignments above fire change handlers, so Modified is cleared last.
			Modified = false;
		}

		/// <summary>
		/// Uses the same mappings as Reset but leaves Modified and UserEdited as the handlers set
		/// them.
		/// </summary>
		public void SetDefault() {
			trackBarAA.Value = ConvertToTrackBarAAValue(Math.Min((int)Options.GetDefaultValue("RobotStudio", "Graphics.MultiSampleCount"), GraphicControl.Capabilities.MaxMultiSampleCount));
			comboFont.SelectedItem = (string)Options.GetDefaultValue("RobotStudio", "Graphics.DefaultFont");
			checkBoxAdvLighting.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Graphics.AdvancedLighting");
			if ((int)Options.GetDefaultValue("RobotStudio", "Graphics.Projection") == 0) {
				radioPerspective.Checked = true;
			} else {
				radioOrtho.Checked = true;
			}
			checkBoxBackground.Checked = !(bool)Options.GetDefaultValue("RobotStudio", "Graphics.BackgroundTheme");
			this.buttonBGColor.BackColor = (Color)Options.GetDefaultValue("RobotStudio", "Graphics.BackgroundColor");
			this.checkFloor.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Graphics.ShowFloor");
			this.checkTransp.Checked = ((Color)Options.GetDefaultValue("RobotStudio", "Graphics.FloorColor")).A < 255;
			this.checkUCSGrid.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Graphics.ShowUCSGrid");
			this.checkUCSFrame.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Graphics.ShowUCSFrame");
			this.numGridSpace.Value = (double)Options.GetDefaultValue("RobotStudio", "Graphics.GridSpace");
			this.checkCSys.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Graphics.ShowCSys");
			this.checkButtons.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Graphics.ShowControls");
		}

		public bool HasErrors() {
			// Blocks the page while the grid spacing text box holds an invalid value.
			return !numGridSpace.IsValid;
		}

		private void numericTextBox_IsValidChanged(object sender, EventArgs e) {
			Modified = true;
		}
		#endregion

		#region IOptionsPage Members for property Id

		public string Id {
			get { return "GraphicAppearance"; }
		}

		#endregion

		#region IOptionsPage Members for property Caption

		public string Caption {
			get { return OptionStrings.AppearancePage; }
		}

		#endregion

		#region IOptionsPage Members for property Description

		public string Description {
			get { return OptionStrings.AppearancePage; }
		}

		#endregion

		#region IOptionsPage Members for property GroupCaption

		public string GroupCaption {
			get { return OptionStrings.PAGE_GRAPHICS; }
		}

		#endregion

		#region IOptionsPage Members for property Control

		public Control PageControl {
			get { return this; }
		}

		#endregion IOptionsPage Members for property Control

		private void trackBarAA_ValueChanged(object sender, EventArgs e) {
			// Slider value 0 shows the off text. For example, 2 shows 4x.
			if (trackBarAA.Value == 0) {
				labelAAMultiplier.Text = Resources.Off;
			} else {
				labelAAMultiplier.Text = (1 << trackBarAA.Value).ToString() + "x";
			}
			Modified = true;
		}

		/// <summary>
		/// Returns the floor of log2: 8 gives 3 and 6 gives 2. Any count of 1 or less gives 0.
		/// </summary>
		private int ConvertToTrackBarAAValue(int msCount) {
			int value = 0;
			while (msCount > 1) {
				msCount >>= 1;
				++value;
			}
			return value;
		}

		private void comboFont_SelectedIndexChanged(object sender, EventArgs e) {
			Modified = true;
		}
	}
}
