/*
 * Edits the module names stored under the SyncDataPath, SyncDataTarget, SyncDataToolData and
 * SyncDataWorkObject option keys, plus two synchronization check boxes, and writes them to the
 * RobotStudio options. Handlers set no flags. Instead, UpdateHistory copies each control's value
 * into its Tag, and VerifyPage, run after every edit and load, compares the controls with those
 * Tags to compute Modified and validates each name to compute the error state. Reset and Apply
 * take a new snapshot before verifying, but SetDefault keeps the old one. All four text boxes
 * suggest from one shared collection of names seen so far.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using ABB.Robotics.RobotStudio;

namespace ValleTia.StationManagement {
    /// <summary> Options page for the synchronization settings.</summary>
	[DesignTimeVisible(false)]
	public class SynchronizationPage : System.Windows.Forms.UserControl, ABB.Robotics.RobotStudio.Environment.IOptionsPage {

		#region Overrides
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be 
		/// disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			// components owns errorProvider, so disposing the container also disposes the error
			// provider.
			if (disposing && (components != null)) {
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SynchronizationPage));
			System.Windows.Forms.Label labelTargets;
			System.Windows.Forms.Label labelPaths;
			System.Windows.Forms.Label labelWorkobjects;
			System.Windows.Forms.Label labelTooldatas;
			this.checkBoxUseDefaultSyncSettings = new System.Windows.Forms.CheckBox();
			this.checkBoxShowDefaultSyncSettingNotification = new System.Windows.Forms.CheckBox();
			this.groupBoxDeclLocation = new System.Windows.Forms.GroupBox();
			this.textBoxWorkobjectsLocation = new System.Windows.Forms.TextBox();
			this.textBoxTooldataLocation = new System.Windows.Forms.TextBox();
			this.textBoxTargetsLocation = new System.Windows.Forms.TextBox();
			this.textBoxPathLocation = new System.Windows.Forms.TextBox();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			labelTargets = new System.Windows.Forms.Label();
			labelPaths = new System.Windows.Forms.Label();
			labelWorkobjects = new System.Windows.Forms.Label();
			labelTooldatas = new System.Windows.Forms.Label();
			this.groupBoxDeclLocation.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// labelTargets
			// 
			labelTargets.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(labelTargets, "labelTargets");
			labelTargets.Name = "labelTargets";
			// 
			// labelPaths
			// 
			labelPaths.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(labelPaths, "labelPaths");
			labelPaths.Name = "labelPaths";
			// 
			// labelWorkobjects
			// 
			labelWorkobjects.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(labelWorkobjects, "labelWorkobjects");
			labelWorkobjects.Name = "labelWorkobjects";
			// 
			// labelTooldatas
			// 
			labelTooldatas.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(labelTooldatas, "labelTooldatas");
			labelTooldatas.Name = "labelTooldatas";
			// 
			// checkBoxUseDefaultSyncSettings
			// 
			resources.ApplyResources(this.checkBoxUseDefaultSyncSettings, "checkBoxUseDefaultSyncSettings");
			this.checkBoxUseDefaultSyncSettings.Name = "checkBoxUseDefaultSyncSettings";
			this.checkBoxUseDefaultSyncSettings.Tag = "";
			this.checkBoxUseDefaultSyncSettings.UseVisualStyleBackColor = true;
			this.checkBoxUseDefaultSyncSettings.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// checkBoxShowDefaultSyncSettingNotification
			// 
			resources.ApplyResources(this.checkBoxShowDefaultSyncSettingNotification, "checkBoxShowDefaultSyncSettingNotification");
			this.checkBoxShowDefaultSyncSettingNotification.Name = "checkBoxShowDefaultSyncSettingNotification";
			this.checkBoxShowDefaultSyncSettingNotification.Tag = "";
			this.checkBoxShowDefaultSyncSettingNotification.UseVisualStyleBackColor = true;
			this.checkBoxShowDefaultSyncSettingNotification.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// groupBoxDeclLocation
			// 
			resources.ApplyResources(this.groupBoxDeclLocation, "groupBoxDeclLocation");
			this.groupBoxDeclLocation.Controls.Add(this.textBoxWorkobjectsLocation);
			this.groupBoxDeclLocation.Controls.Add(this.textBoxTooldataLocation);
			this.groupBoxDeclLocation.Controls.Add(this.textBoxTargetsLocation);
			this.groupBoxDeclLocation.Controls.Add(this.textBoxPathLocation);
			this.groupBoxDeclLocation.Controls.Add(labelTooldatas);
			this.groupBoxDeclLocation.Controls.Add(labelWorkobjects);
			this.groupBoxDeclLocation.Controls.Add(labelPaths);
			this.groupBoxDeclLocation.Controls.Add(labelTargets);
			this.groupBoxDeclLocation.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBoxDeclLocation.Name = "groupBoxDeclLocation";
			this.groupBoxDeclLocation.TabStop = false;
			// 
			// textBoxWorkobjectsLocation
			// 
			resources.ApplyResources(this.textBoxWorkobjectsLocation, "textBoxWorkobjectsLocation");
			this.textBoxWorkobjectsLocation.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.textBoxWorkobjectsLocation.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
			this.textBoxWorkobjectsLocation.Name = "textBoxWorkobjectsLocation";
			this.textBoxWorkobjectsLocation.Tag = "";
			this.textBoxWorkobjectsLocation.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			this.textBoxWorkobjectsLocation.Validated += new System.EventHandler(this.textBox_Validated);
			// 
			// textBoxTooldataLocation
			// 
			resources.ApplyResources(this.textBoxTooldataLocation, "textBoxTooldataLocation");
			this.textBoxTooldataLocation.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.textBoxTooldataLocation.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
			this.textBoxTooldataLocation.Name = "textBoxTooldataLocation";
			this.textBoxTooldataLocation.Tag = "";
			this.textBoxTooldataLocation.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			this.textBoxTooldataLocation.Validated += new System.EventHandler(this.textBox_Validated);
			// 
			// textBoxTargetsLocation
			// 
			resources.ApplyResources(this.textBoxTargetsLocation, "textBoxTargetsLocation");
			this.textBoxTargetsLocation.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.textBoxTargetsLocation.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
			this.textBoxTargetsLocation.Name = "textBoxTargetsLocation";
			this.textBoxTargetsLocation.Tag = "";
			this.textBoxTargetsLocation.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			this.textBoxTargetsLocation.Validated += new System.EventHandler(this.textBox_Validated);
			// 
			// textBoxPathLocation
			// 
			resources.ApplyResources(this.textBoxPathLocation, "textBoxPathLocation");
			this.textBoxPathLocation.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.textBoxPathLocation.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
			this.textBoxPathLocation.Name = "textBoxPathLocation";
			this.textBoxPathLocation.Tag = "";
			this.textBoxPathLocation.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			this.textBoxPathLocation.Validated += new System.EventHandler(this.textBox_Validated);
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// SynchronizationPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBoxDeclLocation);
			this.Controls.Add(this.checkBoxShowDefaultSyncSettingNotification);
			this.Controls.Add(this.checkBoxUseDefaultSyncSettings);
			this.Name = "SynchronizationPage";
			this.groupBoxDeclLocation.ResumeLayout(false);
			this.groupBoxDeclLocation.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#region Fields
		/// <summary>
		/// Written only through Modified, which VerifyPage sets from the Tag comparison.
		/// </summary>
		private bool _modified =										false;
		/// <summary>
		/// Result of the last VerifyPage; true when any of the four names failed validation.
		/// </summary>
		private bool _hasErrors =										false;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox checkBoxUseDefaultSyncSettings;
		private System.Windows.Forms.CheckBox checkBoxShowDefaultSyncSettingNotification;
		private System.Windows.Forms.GroupBox groupBoxDeclLocation;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private System.Windows.Forms.TextBox textBoxPathLocation;
		private System.Windows.Forms.TextBox textBoxWorkobjectsLocation;
		private System.Windows.Forms.TextBox textBoxTooldataLocation;
		private System.Windows.Forms.TextBox textBoxTargetsLocation;
		/// <summary>
		/// Entries are only ever added, so the suggestion list grows for the life of the page.
		/// </summary>
		private AutoCompleteStringCollection _commonContent =			new AutoCompleteStringCollection();

		#endregion
		#region Constructors
		public SynchronizationPage() 
		{
			InitializeComponent(); 
			// All four boxes get the same instance, so a name added from one box is suggested in
			// all of them.
			this.textBoxPathLocation.AutoCompleteCustomSource = this._commonContent;
			this.textBoxTargetsLocation.AutoCompleteCustomSource = this._commonContent;
			this.textBoxTooldataLocation.AutoCompleteCustomSource = this._commonContent;
			this.textBoxWorkobjectsLocation.AutoCompleteCustomSource = this._commonContent;
			// The snapshot must exist before Reset. Reset's assignments raise change events that
			// call VerifyPage, which casts each check box Tag to bool, and the designer leaves
			// those Tags as empty strings.
			UpdateHistory();

			Reset();
		}
		#endregion
		#region Options functions

		/// <summary>Applies the changes done on the page.</summary>
		public void Apply() 
		{
			// The controls are written as they are. The later UpdateHistory makes the snapshot
			// match them, so VerifyPage sets Modified false and recomputes the error state.
			Options.SetValue("RobotStudio", "Synchronization.ShowDefaultSyncSettingNotification", checkBoxShowDefaultSyncSettingNotification.Checked);
			Options.SetValue("RobotStudio", "Synchronization.UseDefaultSyncSettings", checkBoxUseDefaultSyncSettings.Checked);
			Options.SetValue("RobotStudio", "SyncDataPath.ModuleName", textBoxPathLocation.Text);
			Options.SetValue("RobotStudio", "SyncDataTarget.ModuleName", textBoxTargetsLocation.Text);
			Options.SetValue("RobotStudio", "SyncDataToolData.ModuleName", textBoxTooldataLocation.Text);
			Options.SetValue("RobotStudio", "SyncDataWorkObject.ModuleName", textBoxWorkobjectsLocation.Text);

			// Update history //
			UpdateHistory();
			// Verify this page. //
			VerifyPage();
		}

		#region IOptionsPage Members

		public string Id 
		{ 
			get { return "Synchronization"; } 
		}

		public string Caption 
		{ 
			get { return OptionStrings.SynchronizationPage; } 
		}

		public string Description 
		{ 
			get { return OptionStrings.SynchronizationPage; } 
		}

		public string GroupCaption 
		{ 
			get { return OptionStrings.PAGE_ROBOTICS; } 
		}

		/// <summary>
		/// Returns the value cached by the last VerifyPage; nothing is checked here.
		/// </summary>
		public bool HasErrors() 
		{ 
			return _hasErrors; 
		}

		public bool Modified 
		{ 
			get { return this._modified; } 
			set { this._modified = value; } 
		}

		public System.Windows.Forms.Control PageControl 
		{ 
			get { return this; } 
		}

		public void Reset() 
		{
			// Each assignment that changes a value raises a handler that verifies against the
			// previous snapshot. The closing UpdateHistory and VerifyPage replace that snapshot so
			// the page ends unmodified.
			this.checkBoxShowDefaultSyncSettingNotification.Checked = (bool)Options.GetValue("RobotStudio", "Synchronization.ShowDefaultSyncSettingNotification");
			this.checkBoxUseDefaultSyncSettings.Checked = (bool)Options.GetValue("RobotStudio", "Synchronization.UseDefaultSyncSettings");
			ResetTextBoxes(false);

			// Update history //
			UpdateHistory();
			// Verify this page. //
			VerifyPage();
		}

		/// <summary>
		/// Will set options to default values.
		/// </summary>
		public void SetDefault() 
		{
			// No new snapshot is taken, so any default that differs from the last loaded or
			// applied value leaves Modified true.
			this.checkBoxShowDefaultSyncSettingNotification.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Synchronization.ShowDefaultSyncSettingNotification");
			this.checkBoxUseDefaultSyncSettings.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Synchronization.UseDefaultSyncSettings");
			ResetTextBoxes(true);
			// Verify this page. //
			VerifyPage();
		}
		#endregion
		#endregion
		#region Event Handling
		private void checkBox_CheckedChanged(object sender, System.EventArgs e)
		{
			// Verify the changes. //
			VerifyPage();
		}
	
		/// <summary>
		/// Runs on every keystroke in any of the four boxes, so error icons and Modified update as
		/// the user types.
		/// </summary>
		private void textBox_TextChanged(object sender, EventArgs e)
		{
			// Verify the changes. //
			VerifyPage();
		}

		/// <summary>
		/// Validated follows a successful focus change away from the box; its text then becomes a
		/// suggestion for all four boxes.
		/// </summary>
		private void textBox_Validated(object sender, EventArgs e)
		{
			// Cast the sender...
			if(!(sender is TextBox))
				return;
			TextBox textBox = (TextBox)sender;
			AddStringToContent(textBox.Text);
		}
		#endregion
		#region Utilities

		private void AddStringToContent(string newItem)
		{
			// Empty text and names already listed are skipped, so each name appears once.
			if (string.IsNullOrEmpty(newItem))
				return;
			if(this._commonContent.Contains(newItem))
				return;
			this._commonContent.Add(newItem);
		}

		/// <summary>
		/// true reads the option defaults and false the stored values; either way the loaded names
		/// are then offered as suggestions.
		/// </summary>
		private void ResetTextBoxes(bool useDefault)
		{
			if (useDefault)
			{
				this.textBoxPathLocation.Text = (string)Options.GetDefaultValue("RobotStudio", "SyncDataPath.ModuleName");
				this.textBoxTargetsLocation.Text = (string)Options.GetDefaultValue("RobotStudio", "SyncDataTarget.ModuleName");
				this.textBoxTooldataLocation.Text = (string)Options.GetDefaultValue("RobotStudio", "SyncDataToolData.ModuleName");
				this.textBoxWorkobjectsLocation.Text = (string)Options.GetDefaultValue("RobotStudio", "SyncDataWorkObject.ModuleName");
			}
			else
			{
				this.textBoxPathLocation.Text = (string)Options.GetValue("RobotStudio", "SyncDataPath.ModuleName");
				this.textBoxTargetsLocation.Text = (string)Options.GetValue("RobotStudio", "SyncDataTarget.ModuleName");
				this.textBoxTooldataLocation.Text = (string)Options.GetValue("RobotStudio", "SyncDataToolData.ModuleName");
				this.textBoxWorkobjectsLocation.Text = (string)Options.GetValue("RobotStudio", "SyncDataWorkObject.ModuleName");
			}
			this.UpdateCommonContent();
		}

		private void UpdateCommonContent()
		{
			this.AddStringToContent(this.textBoxPathLocation.Text);
			this.AddStringToContent(this.textBoxTargetsLocation.Text);
			this.AddStringToContent(this.textBoxTooldataLocation.Text);
			this.AddStringToContent(this.textBoxWorkobjectsLocation.Text);
		}

		private void UpdateHistory()
		{
			// Each Tag holds a boxed bool or a string copy of the current value; VerifyPage casts
			// them back, so the types must stay as assigned here.
			this.checkBoxShowDefaultSyncSettingNotification.Tag = this.checkBoxShowDefaultSyncSettingNotification.Checked;
			this.checkBoxUseDefaultSyncSettings.Tag = this.checkBoxUseDefaultSyncSettings.Checked;
			this.textBoxPathLocation.Tag = this.textBoxPathLocation.Text;
			this.textBoxTargetsLocation.Tag = this.textBoxTargetsLocation.Text;
			this.textBoxTooldataLocation.Tag = this.textBoxTooldataLocation.Text;
			this.textBoxWorkobjectsLocation.Tag = this.textBoxWorkobjectsLocation.Text;
		}

		private bool ValidateTextBox(TextBox textBox)
		{
			bool result;
			// A null box counts as valid and leaves the error provider untouched.
			if(textBox == null)
				return true;
			result = RobotStudio.Services.Rapid.Language.RapidLanguageUtils.IsValidRapidName(textBox.Text);
			if(result)
				this.errorProvider.SetError(textBox, string.Empty);
			else
				this.errorProvider.SetError(textBox, OptionStrings.ModuleNameNotValid);
			return result;
		}

		private void VerifyPage()
		{
			bool valid = true;
			// Each box is validated even after one fails, so every invalid box gets its own error
			// icon.
			valid = this.ValidateTextBox(this.textBoxPathLocation);
			if(!this.ValidateTextBox(this.textBoxTargetsLocation))
				valid = false;
			if(!this.ValidateTextBox(this.textBoxTooldataLocation))
				valid = false;
			if(!this.ValidateTextBox(this.textBoxWorkobjectsLocation))
				valid = false;
			// In the comparison below, both sides of each text test are typed string, so !=
			// compares content, and retyping the original text counts as unchanged.
			this._hasErrors = !valid;

			// Check if we have changed something //
			this.Modified =
				((bool)this.checkBoxShowDefaultSyncSettingNotification.Tag != this.checkBoxShowDefaultSyncSettingNotification.Checked) ||
				((bool)this.checkBoxUseDefaultSyncSettings.Tag != this.checkBoxUseDefaultSyncSettings.Checked) ||
				((string)this.textBoxPathLocation.Tag != this.textBoxPathLocation.Text) ||
				((string)this.textBoxTargetsLocation.Tag != this.textBoxTargetsLocation.Text) ||						
				((string)this.textBoxTooldataLocation.Tag != this.textBoxTooldataLocation.Text) ||
				((string)this.textBoxWorkobjectsLocation.Tag != this.textBoxWorkobjectsLocation.Text);
		}

		#endregion
	}
}
