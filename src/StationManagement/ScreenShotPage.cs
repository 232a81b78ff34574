/*
 * Shows, edits and stores the screenshot options: capture scope through two radio buttons,
 * clipboard and file output through two check boxes, and a folder, file name and format for file
 * output. The constructor loads the stored values with Reset. Each control's change handler sets
 * Modified, and Apply writes every control back to the RobotStudio options and clears the flag.
 * Reset and SetDefault share m_settingValues with the check box handler while they load the check
 * boxes. The location and name handlers show inline errors as the user types, and HasErrors
 * applies similar checks.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using ABB.Robotics.RobotStudio;
using ValleTia.GUISupport;

namespace ValleTia.StationManagement { 
    /// <summary> Options page that manages the screenshot settings.</summary>
	[DesignTimeVisible(false)]
    public class ScreenShotPage : System.Windows.Forms.UserControl, ABB.Robotics.RobotStudio.Environment.IOptionsPage {

		/// <summary>
		/// True after any control changed since the last Apply or Reset.
		/// </summary>
		private bool m_modified = false;
		/// <summary>
		/// True only while Reset or SetDefault assign the check boxes, so checkBox_CheckedChanged
		/// does not check a box again.
		/// </summary>
		private bool m_settingValues = false;

		#region Members
		private System.Windows.Forms.RadioButton radioButtonAll;
		private System.Windows.Forms.RadioButton radioButtonGfx;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button buttonBrowse;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxLocation;
		private System.Windows.Forms.ComboBox comboBoxFormat;
		private GroupBox groupBox2;
		private CheckBox checkBoxClipboard;
		private CheckBox checkBoxFile;
		private ErrorProvider errorProvider1;
		private System.ComponentModel.IContainer components;
		#endregion

		/// <summary>
		/// InitializeComponent must run first because Reset writes to the controls it creates.
		/// Reset then shows the stored options and leaves Modified false, even though its
		/// assignments raised change events.
		/// </summary>
		public ScreenShotPage() {
			InitializeComponent(); 
			Reset();
		}

		#region Options functions

		/// <summary>Gets a value indicating if the page has changes that can be applied.</summary>
		public bool Modified {
			get { return m_modified; }
			set { m_modified = value; }
		}

		/// <summary>
		/// Applys the settings to RobotStudio
		/// </summary>
		public void Apply() {
			// Save all the options
			Options.SetValue("RobotStudio", "ScreenShot.CaptureAll", radioButtonAll.Checked);
			Options.SetValue("RobotStudio", "ScreenShot.Clipboard", checkBoxClipboard.Checked);
			Options.SetValue("RobotStudio", "ScreenShot.SaveFile", checkBoxFile.Checked);
			Options.SetValue("RobotStudio", "ScreenShot.FileLocation", textBoxLocation.Text);
			Options.SetValue("RobotStudio", "ScreenShot.FileName", textBoxName.Text);
			// The format is stored as the text of the selected item, not as its index.
			Options.SetValue("RobotStudio", "ScreenShot.FileFormat", comboBoxFormat.Text);

			// Dont apply until something gets changed
			Modified = false;
		}

		/// <summary>
		/// Method is called when users cancel changes 
		/// </summary>
		public void Reset() {
			// Changing a radio button raises radioButton_CheckedChanged, which sets Modified; the
			// flag is cleared at the end of Reset.
			radioButtonAll.Checked = (bool)Options.GetValue("RobotStudio", "ScreenShot.CaptureAll");
			// Gfx is set explicitly because clearing radioButtonAll does not check its partner;
			// when neither was checked before, both would otherwise stay unchecked.
			radioButtonGfx.Checked = !radioButtonAll.Checked;
			// Example: the page shows Clipboard on and File off, and the stored values are
			// Clipboard off and File on. Clearing Clipboard first leaves both off for a moment,
			// and without this flag the handler would check Clipboard again, losing the stored
			// value.
			m_settingValues = true;
			checkBoxClipboard.Checked = (bool)Options.GetValue("RobotStudio", "ScreenShot.Clipboard");
			checkBoxFile.Checked = (bool)Options.GetValue("RobotStudio", "ScreenShot.SaveFile");
			m_settingValues = false;
			textBoxLocation.Text = (string)Options.GetValue("RobotStudio", "ScreenShot.FileLocation");
			textBoxName.Text = (string)Options.GetValue("RobotStudio", "ScreenShot.FileName");
			comboBoxFormat.Text = (string)Options.GetValue("RobotStudio", "ScreenShot.FileFormat");

			// Dont need changes now
			Modified = false;
		}

		/// <summary>
		/// Will set options to default values.
		/// </summary>
		public void SetDefault() {
			// Unlike Reset, this leaves Modified as the change handlers set it, so any default
			// that differs from the shown value marks the page modified.
			radioButtonAll.Checked = (bool)Options.GetDefaultValue("RobotStudio", "ScreenShot.CaptureAll");
			radioButtonGfx.Checked = !radioButtonAll.Checked;
			m_settingValues = true;
			checkBoxClipboard.Checked = (bool)Options.GetDefaultValue("RobotStudio", "ScreenShot.Clipboard");
			checkBoxFile.Checked = (bool)Options.GetDefaultValue("RobotStudio", "ScreenShot.SaveFile");
			m_settingValues = false;
			textBoxLocation.Text = (string)Options.GetDefaultValue("RobotStudio", "ScreenShot.FileLocation");
			textBoxName.Text = (string)Options.GetDefaultValue("RobotStudio", "ScreenShot.FileName");
			comboBoxFormat.Text = (string)Options.GetDefaultValue("RobotStudio", "ScreenShot.FileFormat");
		}

		/// <summary>
		/// Are there errors?
		/// </summary>
		public bool HasErrors() {
			// Directory.Exists returns false for an empty or malformed path, so those count as
			// errors. An empty file name contains no invalid characters and passes.
			return (!System.IO.Directory.Exists(textBoxLocation.Text) || 
				(textBoxName.Text.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1));			
		}
		#endregion
		#region Event Handling

		private void radioButton_CheckedChanged(object sender, EventArgs e) {
			Modified = true;
		}

		/// <summary>
		/// Shared by both check boxes. At least one output must stay selected: if the user's change
		/// left both unchecked, the box just unchecked is checked again. That assignment reenters
		/// this handler, which then finds one box checked and goes no further. The rule is not
		/// enforced while Reset and SetDefault load values.
		/// </summary>
		private void checkBox_CheckedChanged(object sender, EventArgs e) {
			Modified = true;
			// If no options are selected, check the box just cleared again.
			if (!m_settingValues && !checkBoxClipboard.Checked && !checkBoxFile.Checked) {
				((CheckBox)sender).Checked = true;
			}
			// Keeps the folder, name and format group enabled only while file output is checked;
			// this also runs while values are loaded.
			groupBox1.Enabled = checkBoxFile.Checked;
		}

		private void textBoxLocation_TextChanged(object sender, EventArgs e) {
			Modified = true;
			// Unlike HasErrors, this also tests for invalid path characters before asking whether
			// the folder exists.
			if (textBoxLocation.Text.IndexOfAny(System.IO.Path.GetInvalidPathChars()) != -1 || 
				!System.IO.Directory.Exists(textBoxLocation.Text)) {
				errorProvider1.SetError(textBoxLocation, OptionStrings.INVALID_PATH);
			} else {
				errorProvider1.SetError(textBoxLocation, null);
			}
		}

		private void textBoxName_TextChanged(object sender, EventArgs e) {
			Modified = true;
			if (textBoxName.Text.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1) {
				errorProvider1.SetError(textBoxName, OptionStrings.INVALID_FILENAME);
			} else {
				errorProvider1.SetError(textBoxName, null);
			}
		}

		private void comboBoxFormat_SelectedIndexChanged(object sender, EventArgs e) {
			Modified = true;
		}

		private void buttonBrowse_Click(object sender, EventArgs e) {
			ValleTia.GUISupport.ShellFolderBrowser dlgbrowser = new ValleTia.GUISupport.ShellFolderBrowser();
			// The dialog opens on the current location and offers the user project directory as an
			// extra place.
			dlgbrowser.AddPlaces(new string[] { AppConfiguration.UserProjectDirectory } );
			dlgbrowser.SelectedPath = textBoxLocation.Text;
			// Only OK changes the location. The assignment raises textBoxLocation_TextChanged,
			// which checks the folder and sets Modified.
			if (dlgbrowser.ShowDialog(this) == DialogResult.OK) {
				textBoxLocation.Text = dlgbrowser.SelectedPath;
			}
		}
		#endregion
		#region IOptionsPage Members

		public string Id { get { return "ScreenShot"; } }
		public string Caption { get { return OptionStrings.ScreenShotPage; } }
		/// <summary>
		/// Caption and Description return the same localized string.
		/// </summary>
		public string Description { get { return OptionStrings.ScreenShotPage; } }
		public string GroupCaption { get { return OptionStrings.PAGE_GENERAL; } }
		public System.Windows.Forms.Control PageControl { get { return this; } }

		protected override void Dispose(bool disposing)
		{
			// components owns errorProvider1, which was created with it, so disposing the
			// container disposes the error provider.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScreenShotPage));
			this.radioButtonAll = new System.Windows.Forms.RadioButton();
			this.radioButtonGfx = new System.Windows.Forms.RadioButton();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.comboBoxFormat = new System.Windows.Forms.ComboBox();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.buttonBrowse = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxLocation = new System.Windows.Forms.TextBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.checkBoxClipboard = new System.Windows.Forms.CheckBox();
			this.checkBoxFile = new System.Windows.Forms.CheckBox();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.SuspendLayout();
			// 
			// radioButtonAll
			// 
			resources.ApplyResources(this.radioButtonAll, "radioButtonAll");
			this.radioButtonAll.Name = "radioButtonAll";
			this.radioButtonAll.TabStop = true;
			this.radioButtonAll.UseVisualStyleBackColor = true;
			this.radioButtonAll.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
			// 
			// radioButtonGfx
			// 
			resources.ApplyResources(this.radioButtonGfx, "radioButtonGfx");
			this.radioButtonGfx.Name = "radioButtonGfx";
			this.radioButtonGfx.TabStop = true;
			this.radioButtonGfx.UseVisualStyleBackColor = true;
			this.radioButtonGfx.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this.comboBoxFormat);
			this.groupBox1.Controls.Add(this.textBoxName);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.buttonBrowse);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.textBoxLocation);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// comboBoxFormat
			// 
			resources.ApplyResources(this.comboBoxFormat, "comboBoxFormat");
			this.comboBoxFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxFormat.FormattingEnabled = true;
			this.comboBoxFormat.Items.AddRange(new object[] {
				resources.GetString("comboBoxFormat.Items"),
				resources.GetString("comboBoxFormat.Items1"),
				resources.GetString("comboBoxFormat.Items2")});
			this.comboBoxFormat.Name = "comboBoxFormat";
			this.comboBoxFormat.SelectedIndexChanged += new System.EventHandler(this.comboBoxFormat_SelectedIndexChanged);
			// 
			// textBoxName
			// 
			resources.ApplyResources(this.textBoxName, "textBoxName");
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.TextChanged += new System.EventHandler(this.textBoxName_TextChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// buttonBrowse
			// 
			resources.ApplyResources(this.buttonBrowse, "buttonBrowse");
			this.buttonBrowse.Name = "buttonBrowse";
			this.buttonBrowse.UseVisualStyleBackColor = true;
			this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// textBoxLocation
			// 
			resources.ApplyResources(this.textBoxLocation, "textBoxLocation");
			this.textBoxLocation.Name = "textBoxLocation";
			this.textBoxLocation.TextChanged += new System.EventHandler(this.textBoxLocation_TextChanged);
			// 
			// groupBox2
			// 
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Controls.Add(this.radioButtonAll);
			this.groupBox2.Controls.Add(this.radioButtonGfx);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// checkBoxClipboard
			// 
			resources.ApplyResources(this.checkBoxClipboard, "checkBoxClipboard");
			this.checkBoxClipboard.Name = "checkBoxClipboard";
			this.checkBoxClipboard.UseVisualStyleBackColor = true;
			this.checkBoxClipboard.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// checkBoxFile
			// 
			resources.ApplyResources(this.checkBoxFile, "checkBoxFile");
			this.checkBoxFile.Name = "checkBoxFile";
			this.checkBoxFile.UseVisualStyleBackColor = true;
			this.checkBoxFile.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// errorProvider1
			// 
			this.errorProvider1.ContainerControl = this;
			// 
			// ScreenShotPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.checkBoxFile);
			this.Controls.Add(this.checkBoxClipboard);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Name = "ScreenShotPage";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}   	
}
