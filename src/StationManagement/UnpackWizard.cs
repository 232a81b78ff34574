/*
 * Runs a multi-page wizard that opens a Pack and Go archive and unpacks it. The user picks a
 * target folder, a library load policy and a RobotWare for each controller system. Typing or
 * browsing a source path probes the zip for a solution entry and recomputes the default target.
 * Pressing Next on the source page calls OpenPackAndGo, which fills _data and _result and decides
 * whether the library and system pages stay in the page list. The system page is reused for every
 * entry in _data.Systems, with _currentSystem as the cursor that Next and Back move. Finish saves
 * the options, optionally creates a solution and awaits UnpackAndWork, while
 * UpdateNextButtonEnabled validates whichever page is current and gates Next.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using ValleTia.GUISupport;
using ValleTia.Wizards;

using RobotStudio.API.Internal;
using RobotStudio.Services.Systems;
using RobotStudio.UI.Controller;

namespace ValleTia.StationManagement
{
    /// <summary>
    /// Summary description for UnpackWizard.
    /// </summary>
    public class UnpackWizard : System.Windows.Forms.Form
    {
        /// <summary>
        /// Index into _data.Systems of the system shown on the system page; reset to 0 after each
        /// successful open and moved by one on Next and Back.
        /// </summary>
        private int _currentSystem = 0;
        /// <summary>
        /// Options key holding the library load policy as an int; the static constructor registers
        /// 0 as its default and Finish writes the user's choice back.
        /// </summary>
        private const string _libPolicyKey = "Unpack.LibraryPolicy";
        /// <summary>
        /// Unpack state returned by OpenPackAndGo, cast to UnpackData; null until the source page
        /// has been passed, and its temp data is cleared before each reopen and on cancel.
        /// </summary>
        private UnpackData _data;
        /// <summary>
        /// Outcome of the last open attempt; reset to null whenever the source text changes, so the
        /// path-length check in UpdateNextButtonEnabled only applies once an open has reported
        /// MaxTargetPathLength.
        /// </summary>
        private PackAndGoResult _result;
        /// <summary>
        /// Set when the source archive already contains a .rssln entry; it locks the
        /// convert-to-solution box on and keeps Finish from creating another solution.
        /// </summary>
        private bool _isSolution;

        #region Public Properties

        /// <summary>
        /// Write-only; setting it raises textBoxSource's TextChanged, which probes the archive and
        /// updates the target.
        /// </summary>
        public string SourcePath
        {
            set { this.textBoxSource.Text = value; }
        }

        /// <summary>
        /// Load graphics for imported stations (defaults to TRUE).
        /// </summary>
        public bool LoadGeometry
        {
            set { this.loadGeo = value; }
        }
        /// <summary>
        /// Passed to UnpackAndWork as its geometry flag on Finish.
        /// </summary>
        private bool loadGeo = true;

        #endregion
        private System.ComponentModel.IContainer components;
        private ValleTia.Wizards.AdvancedWizard advancedWizard1;
        private ValleTia.Wizards.WizardPage wizardPageWelcome;
        private ValleTia.Wizards.WizardPage wizardPageSource;
        private ValleTia.Wizards.WizardPage wizardPageSystems;
        private ValleTia.Wizards.WizardPage wizardPageFinish;
        private System.Windows.Forms.Button buttonBrowseSource;
        private System.Windows.Forms.TextBox textBoxSource;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonBrowseTarget;
        private System.Windows.Forms.Label labelTarget;
        
        private System.Windows.Forms.TextBox textBoxTarget;
        private System.Windows.Forms.TextBox textBoxResult;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox checkBoxBackups;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.Label labelOriginalRW;
        private System.Windows.Forms.LinkLabel linkLabelDownloadLegacyRW;
        private System.Windows.Forms.Label labelDownloadLegacyRW;
        private System.Windows.Forms.CheckBox checkConvertToSolution;
        private SelectRobotWareComboBox robotWareSelector;
        private Label labelWarning;
        private PictureBox pictureBox1;
        private WizardPage wizardPageLibs;
        private Label labelLibHandling;
        private RadioButton radioButtonLibPG;
        private RadioButton radioButtonLibLocal;

        /// <summary>
        /// Registers 0 as the default library policy once for the type, so the constructor has a
        /// value to read before the user has saved one.
        /// </summary>
        static UnpackWizard()
        {
            ABB.Robotics.RobotStudio.Options.SetDefaultValue("RobotStudio", _libPolicyKey, 0);
        }

        public UnpackWizard()
        {
            InitializeComponent();

            // Fills the link text's format placeholder with the file name of the legacy RobotWare
            // URL, without its extension.
            this.linkLabelDownloadLegacyRW.Text = string.Format(this.linkLabelDownloadLegacyRW.Text, Path.GetFileNameWithoutExtension(WebHelper.Url.LegacyRobotWare));

            // Restores the last convert-to-solution choice saved by Finish; the cast expects a
            // bool under that key.
            this.checkConvertToSolution.Checked = (bool)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Unpack.ToSolution");

            this.pictureBox1.Image = ValleTia.GUISupport.Images.Warning;

            // The stored int is cast to LibraryLoadPolicy; a value matching neither AutoLoadLocal
            // nor AutoLoadStation leaves both radio buttons unchecked, and Finish then treats that
            // as AutoLoadStation.
            var policy = (RobotStudio.API.Persistence.LibraryLoadPolicy)(int)ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", _libPolicyKey);
            this.radioButtonLibLocal.Checked = (policy == RobotStudio.API.Persistence.LibraryLoadPolicy.AutoLoadLocal);
            this.radioButtonLibPG.Checked = (policy == RobotStudio.API.Persistence.LibraryLoadPolicy.AutoLoadStation);
        }

        private void buttonBrowseSource_Click(object sender, System.EventArgs e)
        {
            // Open a Browse File Dialog
            ValleTia.GUISupport.ShellOpenProjectDialog dialog = new ValleTia.GUISupport.ShellOpenProjectDialog(ValleTia.GUISupport.ProjectFileTypes.PackAndGo);
            if(dialog.ShowDialog(this) == DialogResult.OK)
            {
                // Setting the text raises textBoxSource_TextChanged, which re-probes the archive
                // and recomputes the target.
                this.textBoxSource.Text = dialog.FileName;
            }
        }

        private void buttonBrowseTarget_Click(object sender, System.EventArgs e)
        {
            ShellFolderBrowser dialog = new ShellFolderBrowser();
            // Offers the user project directory and the RobotStudio documents folder as shortcuts,
            // starting from the current target.
            dialog.AddPlaces(new string[] { AppConfiguration.UserProjectDirectory, AppConfiguration.GetDocumentFolder(FolderType.RobotStudio, false) });
            dialog.SelectedPath = this.textBoxTarget.Text;
            if(dialog.ShowDialog(this) == DialogResult.OK)
            {
                this.textBoxTarget.Text = dialog.SelectedPath;
            }
        }

        private void textBoxSource_TextChanged(object sender, EventArgs a)
        {
            // resetting..
            _result = null;
            // Recomputed from scratch on every edit, so a previously probed archive cannot leave
            // it set.
            _isSolution = false;

            try
            {
                if (File.Exists(textBoxSource.Text))
                {
                    // Reads the file as a zip and looks only at entry names; any read failure,
                    // such as a file that is not a zip, is swallowed below and leaves _isSolution
                    // false.
                    using (var file = Ionic.Zip.ZipFile.Read(textBoxSource.Text))
                    {
                        if (file.Entries.FirstOrDefault(e => e.FileName.EndsWith(".rssln", StringComparison.OrdinalIgnoreCase)) != null)
                        {
                            _isSolution = true;
                        }
                    }
                }
            }
            catch { }

            // A solution archive must unpack as a solution, so the box is locked checked; for
            // other archives it becomes editable again but keeps its current state.
            this.checkConvertToSolution.Enabled = !_isSolution;
            if (_isSolution) this.checkConvertToSolution.Checked = true;

            // The target is recomputed before validation so Next is judged against the new target.
            this.UpdateTarget();
            this.UpdateNextButtonEnabled();
        }

        private void textBoxTarget_TextChanged(object sender, EventArgs e)
        {
            this.UpdateNextButtonEnabled();
        }

        private void checkBoxBackups_CheckedChanged(object sender, System.EventArgs e)
        {
            // Stores the choice on the shown system; UpdateSystemPage also sets Checked, which
            // lands here and writes back RestoreBackup combined with whether a backup name exists.
            _data.Systems[_currentSystem].RestoreBackup = this.checkBoxBackups.Checked;
        }

        private void checkConvertToSolution_CheckedChanged(object sender, EventArgs e)
        {
            // Toggling moves the target between a Documents subfolder named after the archive and
            // the default folder for the archive's extension.
            this.UpdateTarget();
        }

        private void advancedWizard1_Cancel(object sender, System.EventArgs e)
        {
            // _data is still null if the source page was never passed.
            if(_data != null)
            {
                _data.ClearTemp();
            }
            this.Close();
        }

        private void advancedWizard1_Next(object sender, ValleTia.Wizards.WizardEventArgs e)
        {
            // Leaving the source page performs the open: this branch validates the target, calls
            // OpenPackAndGo and rebuilds the page list.
            if(advancedWizard1.WizardPages[e.CurrentTabIndex] == wizardPageSource)
            {
                // Unpacking as a solution needs an absent or empty target folder; a folder with
                // any file or subfolder blocks the page change.
                if(checkConvertToSolution.Checked && Directory.Exists(textBoxTarget.Text) && Directory.GetFileSystemEntries(textBoxTarget.Text).Length > 0)
                {
                    ShellTaskDialog.ShowErrorMessage(Resources.UNPACK_ERROR_SLN);
                    e.AllowPageChange = false;
                    return;
                }
                else if(!checkConvertToSolution.Checked && !Directory.Exists(textBoxTarget.Text)
                    && MessageBox.Show(this, Resources.UNPACK_MSG_TARGET, Resources.UNPACK_WORK, MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    // Reached only when the target does not exist and the user answered No to
                    // creating it.
                    e.AllowPageChange = false;
                    return;
                }

                try
                {
                    // Does nothing if the folder exists; any failure, such as an invalid path or
                    // denied access, keeps the user on the source page without a message.
                    Directory.CreateDirectory(textBoxTarget.Text);
                }
                catch
                {
                    e.AllowPageChange = false;
                    return;
                }

                Cursor.Current = Cursors.WaitCursor;

                // Next is disabled during the open so it cannot be pressed again, and the finally
                // block restores its earlier state whatever happens.
                bool orgNextEnabled = advancedWizard1.NextButtonEnabled;
                advancedWizard1.NextButtonEnabled = false;

                try
                {
                    if(_data != null)
                    {
                        // Clears temp data from an earlier open, for example after going Back to
                        // the source page and pressing Next again.
                        _data.ClearTemp();
                    }
                    IUnpackData unpackData;
                    // The first callback asks for a password and returns null when the dialog is
                    // dismissed; the second asks whether to go on with an existing project and
                    // returns true on Yes.
                    _result = ApiServices.PackAndGo.OpenPackAndGo(textBoxSource.Text, textBoxTarget.Text, null, out unpackData, () =>
                        {
                            // handler for requesting password..
                            PasswordControl pwctrl = new PasswordControl(Resources.UNPACK_TYPE_PASSWORD, false);

                            if(DialogBox.Show(this, pwctrl, Resources.UNPACK_WORK) != DialogResult.OK)
                            {
                                return null;
                            }

                            return pwctrl.Password;
                        }, 
                        () =>
                        {
                            // handler for dealing with existing project..
                            return (MessageBox.Show(this, Resources.UNPACK_MSG_EXISTS, Resources.UNPACK_WORK, MessageBoxButtons.YesNo) == DialogResult.Yes);
                        });

                    // The as-cast yields null if the returned object is not an UnpackData.
                    _data = unpackData as UnpackData;
                }
                catch(Exception ex)
                {
                    ApplicationLogger.LogException(ex, false);

                    // Any exception becomes a GeneralError result so the check below handles it
                    // like a reported failure; GeneralError has no case in the switch, so only the
                    // log records it.
                    _result = new PackAndGoResult();
                    _result.Reason = PackAndGoFailureReason.GeneralError;
                }
                finally
                {
                    advancedWizard1.NextButtonEnabled = orgNextEnabled;
                }
                
                
                // TargetDirectoryNotEmpty passes as if the open succeeded, so the wizard moves on
                // with that target.
                if(! _result.Success && _result.Reason != PackAndGoFailureReason.TargetDirectoryNotEmpty)
                {
                    if(_data != null)
                    {
                        _data.ClearTemp();
                    }

                    e.AllowPageChange = false;

                    // UserCanceled and any reason without a case stay on the page silently; each
                    // other listed reason maps to one message box.
                    switch(_result.Reason)
                    {
                        case PackAndGoFailureReason.UserCanceled:
                            break;
                        case PackAndGoFailureReason.InvalidPassword:
                            MessageBox.Show(Resources.UNPACK_INVALID_PASSWORD);
                            break;
                        case PackAndGoFailureReason.ChecksumFailed:
                        case PackAndGoFailureReason.InvalidFile: 
                        case PackAndGoFailureReason.RspagCorrupt:
                        case PackAndGoFailureReason.StationLoadFailed:
                            MessageBox.Show(Resources.UNPACK_INVALID_FILE);
                            break;
                        case PackAndGoFailureReason.ArchiveIsEmpty:
                        case PackAndGoFailureReason.OverwriteFailed:
                            MessageBox.Show(Resources.UNPACK_MSG_READONLY);
                            break;
                        case PackAndGoFailureReason.OverwriteRefused:
                            MessageBox.Show(Resources.UNPACK_ERROR_SLN);
                            break;
                        case PackAndGoFailureReason.TargetPathTooLong:
                            // Shows the limit reported by the open; UpdateNextButtonEnabled later
                            // checks the target length against the same limit.
                            MessageBox.Show(string.Format(Resources.UnpackTooLongPath, _result.MaxTargetPathLength));
                            break;
                    }
                }
                else
                {
                    // Each successful open starts the system pages at the first system.
                    _currentSystem = 0;

                    // lets make sure the pages are correct
                    var hasLibs = _data.HasLibs();
                    if (!hasLibs)
                    {
                        advancedWizard1.WizardPages.Remove(wizardPageLibs);
                    }
                    else if(!advancedWizard1.WizardPages.Contains(wizardPageLibs))
                    {
                        // Designer order is Welcome 0, Source 1, Libs 2, Systems 3, Finish 4, so
                        // the library page goes back at index 2 when an earlier open removed it.
                        advancedWizard1.WizardPages.Insert(2, wizardPageLibs);
                    }

                    
                    if(_data.Systems.Count == 0)
                    {
                        // With no systems the page is dropped and Next goes from Source or the
                        // library page straight to Finish.
                        advancedWizard1.WizardPages.Remove(wizardPageSystems);
                    }
                    else if(! advancedWizard1.WizardPages.Contains(wizardPageSystems))
                    {
                        // The system page goes at 3 when the library page is present, otherwise at
                        // 2; e.g. no libraries and two systems gives Welcome, Source, Systems,
                        // Finish.
                        advancedWizard1.WizardPages.Insert(hasLibs ? 3 : 2, wizardPageSystems);
                    }
                }
            }
            else if(advancedWizard1.WizardPages[e.CurrentTabIndex] == wizardPageSystems && _currentSystem < _data.Systems.Count - 1)
            {
                // switch between SystemPages
                e.AllowPageChange = false;
                // Next on the system page steps to the next system instead of the next page until
                // the last one; with 3 systems it is intercepted at indices 0 and 1 and passes
                // through at 2.
                UpdateSystemPage(++_currentSystem);
                UpdateNextButtonEnabled();
            }
        }

        private void advancedWizard1_Back(object sender, ValleTia.Wizards.WizardEventArgs e)
        {
            if(advancedWizard1.WizardPages[e.CurrentTabIndex] == wizardPageSystems)
            {
                // switch between SystemPages
                if(_currentSystem > 0)
                {
                    e.AllowPageChange = false;
                    // Back mirrors Next: it steps back through systems and leaves the page only
                    // from the first one.
                    UpdateSystemPage(--_currentSystem);
                    UpdateNextButtonEnabled();
                }
            }
        }

        private void advancedWizard1_PageChanged(object sender, PageChangedEventArgs e)
        {
            if(advancedWizard1.WizardPages[e.TabIndex] == wizardPageSystems)
            {
                // Refreshes the controls for the current system each time the page is entered,
                // whether from Source, the library page or Finish.
                UpdateSystemPage(_currentSystem);
            }
            else if(advancedWizard1.WizardPages[e.TabIndex] == wizardPageFinish)
            {
                // show status as text..
                string text = Resources.UNPACK_MSG_FILE + Environment.NewLine;
                text += "\t" + textBoxSource.Text + Environment.NewLine;
                text += Resources.UNPACK_MSG_DESTINATION + Environment.NewLine;
                text += "\t" + textBoxTarget.Text + Environment.NewLine;

                // The library choice is listed only when the library page is in the page list.
                if (advancedWizard1.WizardPages.Contains(wizardPageLibs))
                {
                    text += labelLibHandling.Text + Environment.NewLine;
                    if (radioButtonLibLocal.Checked) text += "\t" + radioButtonLibLocal.Text + Environment.NewLine;
                    else if(radioButtonLibPG.Checked) text += "\t" + radioButtonLibPG.Text + Environment.NewLine;
                }

                // Lists every system with its selected RobotWare, adding the backup line only
                // where RestoreBackup is set.
                foreach (UnpackSystemData systemData in _data.Systems)
                {
                    text += string.Format(Resources.UNPACK_CAPTION_SYSTEM, systemData.SystemName) + ":" + Environment.NewLine;
                    text += "\t" + Resources.UNPACK_MSG_ROBOTWARE + ": " + systemData.SelectedRobotWare + Environment.NewLine;
                    if(systemData.RestoreBackup)
                    {
                        text += "\t" + checkBoxBackups.Text + Environment.NewLine;
                    }
                }
        
                this.textBoxResult.Text = text;
            }
        
            // Runs for every page so the Next state matches the page just entered.
            UpdateNextButtonEnabled();
        }

        /// <summary>
        /// async void handler: the await keeps the UI responsive while unpacking, and exceptions
        /// must be caught here because none reach the caller.
        /// </summary>
        private async void advancedWizard1_Finish(object sender, EventArgs e)
        {
            try
            {
                // After a finished run the Next button carries the close caption, so pressing it
                // again just closes the form.
                if (advancedWizard1.NextButtonText == Resources.PACKNGO_CAPTION_CLOSE)
                {
                    // Close
                    this.Close();
                    return;
                }

                // FileClose may be declined by the user for a modified station; if the project is
                // still active afterwards, Finish returns before anything has been changed.
                if(Project.ActiveProject != null)
                {
                    // close current workspace
                    CommandBarButton.FromID("FileClose").Execute();

                    if(Project.ActiveProject != null)
                    {
                        // the user is choosing not to close a modified workspace.
                        return;
                    }
                }

                // All navigation is disabled while unpacking; only the success path below or the
                // catch re-enables a button.
                advancedWizard1.CancelButtonEnabled = false;
                advancedWizard1.BackButtonEnabled = false;
                advancedWizard1.NextButtonEnabled = false;

                wizardPageFinish.SubTitle = "";

                textBoxResult.Text = string.Empty;

                Cursor.Current = Cursors.WaitCursor;

                // A solution is created only when converting an archive that is not already a
                // solution, named after the last segment of the target path.
                if(checkConvertToSolution.Checked && !_isSolution)
                {
                    ABB.Robotics.RobotStudio.Solution.Create(textBoxTarget.Text, System.IO.Path.GetFileNameWithoutExtension(textBoxTarget.Text));
                }

                // AutoLoadLocal only when its radio button is checked; any other state, including
                // neither checked, yields AutoLoadStation, and the value is saved as the next
                // default.
                _data.LibraryPolicy = radioButtonLibLocal.Checked ? 
                    RobotStudio.API.Persistence.LibraryLoadPolicy.AutoLoadLocal : 
                    RobotStudio.API.Persistence.LibraryLoadPolicy.AutoLoadStation;
                ABB.Robotics.RobotStudio.Options.SetValue("RobotStudio", _libPolicyKey, (int)_data.LibraryPolicy);

                // OnProgress receives each progress text and appends it to the result box.
                var result = await ApiServices.PackAndGo.UnpackAndWork(_data, textBoxTarget.Text, loadGeo, OnProgress);
     
                if (result.Success)
                {
                    // The header doubles & so it is drawn literally rather than as a mnemonic; the
                    // text box gets the unescaped message.
                    wizardPageFinish.HeaderTitle = Resources.UNPACK_MSG_FINISHED.Replace("&", "&&");
                    this.textBoxResult.Text += Resources.UNPACK_MSG_FINISHED;
                }
                else
                {
                    wizardPageFinish.HeaderTitle = Resources.UNPACK_MSG_ERROR.Replace("&", "&&");
                }

                wizardPageFinish.SubTitle = Resources.PACKNGO_MSG_CLOSE;

                advancedWizard1.NextButtonEnabled = true;
                advancedWizard1.NextButtonText = Resources.PACKNGO_CAPTION_CLOSE;

                // Saved as the next default: true only for a conversion, so unpacking an archive
                // that already holds a solution stores false.
                bool toSolution = this.checkConvertToSolution.Checked && !_isSolution;
                ABB.Robotics.RobotStudio.Options.SetValue("RobotStudio", "Unpack.ToSolution", toSolution);     
            }
            catch(Exception ex)
            {
                // Logs the failure; the result box keeps whatever progress text was already
                // written.
                ApplicationLogger.LogException(ex);
                // Cancel closes the wizard, which the disabled buttons would otherwise keep open.
                advancedWizard1.CancelButtonEnabled = true;
            }
        }

        private void OnProgress(string text)
        {
            textBoxResult.Text += text + Environment.NewLine;
            // Processes pending window messages so each appended line is painted between progress
            // reports.
            Application.DoEvents();
        }

        private void UpdateNextButtonEnabled()
        {
            // Starts enabled and clears all error marks; each failing check sets an error icon and
            // disables Next, and on pages other than Source and Systems Next stays enabled.
            bool nextEnabled = true;
            this.errorProvider1.Clear();

            if(advancedWizard1.CurrentPage == wizardPageSource) 
            {
                #region Source Directory
                // Each later check runs only while nextEnabled is still true, so at most one of
                // them is flagged.
                nextEnabled = !string.IsNullOrEmpty(textBoxSource.Text);
                if(nextEnabled && !System.IO.File.Exists(textBoxSource.Text))
                {
                    this.errorProvider1.SetError(textBoxSource, Resources.FileNotFound);
                    nextEnabled = false;
                }
                #endregion
 
                #region Target directory
                // Applies only after an open has reported a limit; e.g. with a limit of 150, a
                // 160-character target disables Next.
                if(nextEnabled && _result != null && textBoxTarget.Text.Length > _result.MaxTargetPathLength)
                {
                    this.errorProvider1.SetError(textBoxTarget, Resources.TooLongPath);
                    nextEnabled = false;
                }

                // Rejects a target that the file service does not accept as a directory path.
                if(nextEnabled && !FileServices.IsValidDirectory(this.textBoxTarget.Text, false, true, true))
                {
                    this.errorProvider1.SetError(textBoxTarget, Resources.InvalidDirectory);
                    nextEnabled = false;
                }

                // The same empty-folder rule that the Next handler enforces for solution
                // conversion, shown here as an error icon.
                if(nextEnabled && this.checkConvertToSolution.Checked && Directory.Exists(this.textBoxTarget.Text) && Directory.GetFileSystemEntries(this.textBoxTarget.Text).Length > 0)
                {
                    this.errorProvider1.SetError(textBoxTarget, Resources.DestinationExists);
                    nextEnabled = false;
                }

                // check for invalid VC path
                if (nextEnabled)
                {
                    // A VC path error matters only for archives holding controller systems, which
                    // is probed below.
                    var error = RobotStudio.Services.RobApi.RobInstall.CheckVCPath(textBoxTarget.Text, false);
                    if(error != RobotStudio.Services.RobApi.VCPathError.Ok)
                    {
                        bool isController = false;
                        try
                        {
                            if (!string.IsNullOrEmpty(textBoxSource.Text))
                            {
                                using (var file = Ionic.Zip.ZipFile.Read(textBoxSource.Text))
                                {
                                    // An entry named Systems/ marks the archive as holding a
                                    // controller; an unreadable archive counts as not holding one.
                                    if (file.ContainsEntry("Systems/")) isController = true;
                                }
                            }
                        }
                        catch { }

                        if(isController)
                        {
                            // only check this if the PaG file is a controller (not a layout)

                            if (error.HasFlag(RobotStudio.Services.RobApi.VCPathError.UncPath))
                            {
                                this.errorProvider1.SetError(textBoxTarget, Resources.UNCPathNotSupported);
                            }
                            else if (error.HasFlag(RobotStudio.Services.RobApi.VCPathError.InvalidChars))
                            {
                                this.errorProvider1.SetError(textBoxTarget, Resources.InvalidVCPath);
                            }

                            // Any VC path error disables Next once a controller is found; flags
                            // other than the two above give no error icon.
                            nextEnabled = false;
                        }
                    }
                }
                #endregion Target directory
            }
            else if (advancedWizard1.CurrentPage == wizardPageSystems)
            {
                // Check for selected RobotWare version
                var mediaInfo = _data.Systems[_currentSystem].SelectedRobotWare;
                // Next needs a selected RobotWare whose version is compatible with the system's
                // original version.
                if (mediaInfo != null)
                {
                    nextEnabled = true;
                    if (!RobotWareHelper.CheckVersionCompatibility(new RobotStudio.Services.RobApi.RobMediaVersion(_data.Systems[_currentSystem].OriginalRobotWare.version), mediaInfo.Version))
                    {
                        nextEnabled = false;
                        this.errorProvider1.SetError(this.robotWareSelector, Resources.IncompatibleVersion);
                    }
                }
                else
                {
                    nextEnabled = false;
                    this.errorProvider1.SetError(this.robotWareSelector, Resources.UnpackNoRobotWareSelected);
                }
            }
            advancedWizard1.NextButtonEnabled = nextEnabled;
        }

        private void UpdateSystemPage(int n)
        {
            // Loads system n into the shared controls; every caller passes _currentSystem.
            UnpackSystemData data = _data.Systems[n];

            wizardPageSystems.SubTitle = string.Format(Resources.UNPACK_CAPTION_SYSTEM, data.SystemName);

            this.labelOriginalRW.Text = String.Format(Resources.UNPACK_ORIGINAL_RW, data.OriginalRobotWare.Name);

            // A RobotWare chosen earlier is restored as is; otherwise the selector picks
            // compatible media and that pick is stored, so revisiting the page keeps it.
            if(data.SelectedRobotWare != null)
            {
                robotWareSelector.SelectedRobotWare = data.SelectedRobotWare;
            }
            else
            {
                var version = new RobotStudio.Services.RobApi.RobMediaVersion(_data.Systems[_currentSystem].OriginalRobotWare.version);

                // select best media..
                robotWareSelector.SelectCompatibleMedia(version);
                data.SelectedRobotWare = robotWareSelector.SelectedRobotWare;
            }

            // The backup box is usable only when the system has a backup name, and is shown
            // unchecked without one, whatever RestoreBackup holds.
            this.checkBoxBackups.Enabled = !string.IsNullOrEmpty(data.BackupName);
            this.checkBoxBackups.Checked = data.RestoreBackup && checkBoxBackups.Enabled;
        }

        private void linkLabelDownloadLegacyRW_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Opens the legacy RobotWare URL through the shell; a failure is only logged.
                Process.Start(WebHelper.Url.LegacyRobotWare);
            }
            catch(Exception ex)
            {
                ApplicationLogger.LogException(ex, false);
            }
        }

        private void UpdateTarget()
        {
            // A solution target is a Documents subfolder named after the archive; e.g. a source
            // Cell.rspag gives a Cell folder under Documents.
            if(this.checkConvertToSolution.Checked)
            {
                textBoxTarget.Text = Path.Combine(AppConfiguration.GetDocumentFolder(FolderType.Documents, true), Path.GetFileNameWithoutExtension(textBoxSource.Text));
            }
            else if (!string.IsNullOrEmpty(textBoxSource.Text))
            {
                // Otherwise the default depends on the extension: .rspag goes to the user project
                // directory, .zip to the RobotStudio documents folder, and any other extension
                // leaves the target unchanged.
                string extension = Path.GetExtension(textBoxSource.Text).ToLowerInvariant();
                if (extension == ".rspag")
                {
                    textBoxTarget.Text = AppConfiguration.UserProjectDirectory;
                }
                else if(extension == ".zip")
                {
                    textBoxTarget.Text = AppConfiguration.GetDocumentFolder(FolderType.RobotStudio, false);
                }
            }
        }

        private void robotWareSelector_SelectedMediaChanged(object sender, EventArgs e)
        {
            // Ignores changes before any archive has been opened or when it has no systems.
            if (_data == null || _data.Systems == null || _data.Systems.Count == 0)
            {
                // selector also throws event if property is newly set.
                return;
            }

            // Only changes made while the system page is shown are stored, and only on the current
            // system.
            if (advancedWizard1.CurrentPage == wizardPageSystems)
            {
                _data.Systems[_currentSystem].SelectedRobotWare = this.robotWareSelector.SelectedRobotWare;
                UpdateNextButtonEnabled();
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Disposes the designer container, which owns the error provider.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UnpackWizard));
            this.advancedWizard1 = new ValleTia.Wizards.AdvancedWizard();
            this.wizardPageLibs = new ValleTia.Wizards.WizardPage();
            this.labelLibHandling = new System.Windows.Forms.Label();
            this.radioButtonLibPG = new System.Windows.Forms.RadioButton();
            this.radioButtonLibLocal = new System.Windows.Forms.RadioButton();
            this.wizardPageSource = new ValleTia.Wizards.WizardPage();
            this.labelWarning = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.checkConvertToSolution = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonBrowseTarget = new System.Windows.Forms.Button();
            this.labelTarget = new System.Windows.Forms.Label();
            this.textBoxTarget = new System.Windows.Forms.TextBox();
            this.textBoxSource = new System.Windows.Forms.TextBox();
            this.buttonBrowseSource = new System.Windows.Forms.Button();
            this.wizardPageWelcome = new ValleTia.Wizards.WizardPage();
            this.label3 = new System.Windows.Forms.Label();
            this.wizardPageFinish = new ValleTia.Wizards.WizardPage();
            this.textBoxResult = new System.Windows.Forms.TextBox();
            this.wizardPageSystems = new ValleTia.Wizards.WizardPage();
            this.robotWareSelector = new RobotStudio.UI.Controller.SelectRobotWareComboBox();
            this.linkLabelDownloadLegacyRW = new System.Windows.Forms.LinkLabel();
            this.labelDownloadLegacyRW = new System.Windows.Forms.Label();
            this.labelOriginalRW = new System.Windows.Forms.Label();
            this.checkBoxBackups = new System.Windows.Forms.CheckBox();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.advancedWizard1.SuspendLayout();
            this.wizardPageLibs.SuspendLayout();
            this.wizardPageSource.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.wizardPageWelcome.SuspendLayout();
            this.wizardPageFinish.SuspendLayout();
            this.wizardPageSystems.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // advancedWizard1
            // 
            resources.ApplyResources(this.advancedWizard1, "advancedWizard1");
            this.advancedWizard1.ButtonLayout = ValleTia.Wizards.ButtonLayoutKind.CancelBackNextFinish;
            this.advancedWizard1.Controls.Add(this.wizardPageSource);
            this.advancedWizard1.Controls.Add(this.wizardPageWelcome);
            this.advancedWizard1.Controls.Add(this.wizardPageLibs);
            this.advancedWizard1.Controls.Add(this.wizardPageFinish);
            this.advancedWizard1.Controls.Add(this.wizardPageSystems);
            this.advancedWizard1.CurrentPageIsFinishPage = false;
            this.advancedWizard1.FinishButton = false;
            this.advancedWizard1.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.advancedWizard1.HelpButton = true;
            this.advancedWizard1.Name = "advancedWizard1";
            this.advancedWizard1.ProcessKeys = false;
            this.advancedWizard1.WizardPages.Add(this.wizardPageWelcome);
            this.advancedWizard1.WizardPages.Add(this.wizardPageSource);
            this.advancedWizard1.WizardPages.Add(this.wizardPageLibs);
            this.advancedWizard1.WizardPages.Add(this.wizardPageSystems);
            this.advancedWizard1.WizardPages.Add(this.wizardPageFinish);
            this.advancedWizard1.Cancel += new System.EventHandler(this.advancedWizard1_Cancel);
            this.advancedWizard1.Next += new System.EventHandler<ValleTia.Wizards.WizardEventArgs>(this.advancedWizard1_Next);
            this.advancedWizard1.Back += new System.EventHandler<ValleTia.Wizards.WizardEventArgs>(this.advancedWizard1_Back);
            this.advancedWizard1.Finish += new System.EventHandler(this.advancedWizard1_Finish);
            this.advancedWizard1.PageChanged += new System.EventHandler<ValleTia.Wizards.PageChangedEventArgs>(this.advancedWizard1_PageChanged);
            // 
            // wizardPageLibs
            // 
            this.wizardPageLibs.Controls.Add(this.labelLibHandling);
            this.wizardPageLibs.Controls.Add(this.radioButtonLibPG);
            this.wizardPageLibs.Controls.Add(this.radioButtonLibLocal);
            resources.ApplyResources(this.wizardPageLibs, "wizardPageLibs");
            this.wizardPageLibs.Header = true;
            this.wizardPageLibs.HeaderBackgroundColor = System.Drawing.Color.White;
            this.wizardPageLibs.HeaderFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.wizardPageLibs.HeaderImageVisible = true;
            this.wizardPageLibs.Name = "wizardPageLibs";
            this.wizardPageLibs.PreviousPage = 0;
            this.wizardPageLibs.SubTitleFont = new System.Drawing.Font("Tahoma", 8F);
            // 
            // labelLibHandling
            // 
            resources.ApplyResources(this.labelLibHandling, "labelLibHandling");
            this.labelLibHandling.Name = "labelLibHandling";
            // 
            // radioButtonLibPG
            // 
            resources.ApplyResources(this.radioButtonLibPG, "radioButtonLibPG");
            this.radioButtonLibPG.Name = "radioButtonLibPG";
            this.radioButtonLibPG.TabStop = true;
            this.radioButtonLibPG.UseVisualStyleBackColor = true;
            // 
            // radioButtonLibLocal
            // 
            resources.ApplyResources(this.radioButtonLibLocal, "radioButtonLibLocal");
            this.radioButtonLibLocal.Name = "radioButtonLibLocal";
            this.radioButtonLibLocal.TabStop = true;
            this.radioButtonLibLocal.UseVisualStyleBackColor = true;
            // 
            // wizardPageSource
            // 
            this.wizardPageSource.Controls.Add(this.labelWarning);
            this.wizardPageSource.Controls.Add(this.pictureBox1);
            this.wizardPageSource.Controls.Add(this.checkConvertToSolution);
            this.wizardPageSource.Controls.Add(this.label1);
            this.wizardPageSource.Controls.Add(this.buttonBrowseTarget);
            this.wizardPageSource.Controls.Add(this.labelTarget);
            this.wizardPageSource.Controls.Add(this.textBoxTarget);
            this.wizardPageSource.Controls.Add(this.textBoxSource);
            this.wizardPageSource.Controls.Add(this.buttonBrowseSource);
            resources.ApplyResources(this.wizardPageSource, "wizardPageSource");
            this.wizardPageSource.Header = true;
            this.wizardPageSource.HeaderBackgroundColor = System.Drawing.Color.White;
            this.wizardPageSource.HeaderFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.wizardPageSource.HeaderImageVisible = true;
            this.wizardPageSource.Name = "wizardPageSource";
            this.wizardPageSource.PreviousPage = 0;
            this.wizardPageSource.SubTitleFont = new System.Drawing.Font("Tahoma", 8F);
            // 
            // labelWarning
            // 
            resources.ApplyResources(this.labelWarning, "labelWarning");
            this.labelWarning.BackColor = System.Drawing.SystemColors.Control;
            this.labelWarning.Name = "labelWarning";
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // checkConvertToSolution
            // 
            resources.ApplyResources(this.checkConvertToSolution, "checkConvertToSolution");
            this.checkConvertToSolution.Name = "checkConvertToSolution";
            this.checkConvertToSolution.UseVisualStyleBackColor = true;
            this.checkConvertToSolution.CheckedChanged += new System.EventHandler(this.checkConvertToSolution_CheckedChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // buttonBrowseTarget
            // 
            resources.ApplyResources(this.buttonBrowseTarget, "buttonBrowseTarget");
            this.buttonBrowseTarget.Name = "buttonBrowseTarget";
            this.buttonBrowseTarget.UseVisualStyleBackColor = true;
            this.buttonBrowseTarget.Click += new System.EventHandler(this.buttonBrowseTarget_Click);
            // 
            // labelTarget
            // 
            resources.ApplyResources(this.labelTarget, "labelTarget");
            this.labelTarget.Name = "labelTarget";
            // 
            // textBoxTarget
            // 
            resources.ApplyResources(this.textBoxTarget, "textBoxTarget");
            this.textBoxTarget.Name = "textBoxTarget";
            this.textBoxTarget.TextChanged += new System.EventHandler(this.textBoxTarget_TextChanged);
            // 
            // textBoxSource
            // 
            resources.ApplyResources(this.textBoxSource, "textBoxSource");
            this.textBoxSource.Name = "textBoxSource";
            this.textBoxSource.TextChanged += new System.EventHandler(this.textBoxSource_TextChanged);
            // 
            // buttonBrowseSource
            // 
            resources.ApplyResources(this.buttonBrowseSource, "buttonBrowseSource");
            this.buttonBrowseSource.Name = "buttonBrowseSource";
            this.buttonBrowseSource.UseVisualStyleBackColor = true;
            this.buttonBrowseSource.Click += new System.EventHandler(this.buttonBrowseSource_Click);
            // 
            // wizardPageWelcome
            // 
            this.wizardPageWelcome.Controls.Add(this.label3);
            resources.ApplyResources(this.wizardPageWelcome, "wizardPageWelcome");
            this.wizardPageWelcome.Header = true;
            this.wizardPageWelcome.HeaderBackgroundColor = System.Drawing.Color.White;
            this.wizardPageWelcome.HeaderFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.wizardPageWelcome.HeaderImageVisible = true;
            this.wizardPageWelcome.Name = "wizardPageWelcome";
            this.wizardPageWelcome.PreviousPage = 0;
            this.wizardPageWelcome.SubTitleFont = new System.Drawing.Font("Tahoma", 8F);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // wizardPageFinish
            // 
            this.wizardPageFinish.Controls.Add(this.textBoxResult);
            resources.ApplyResources(this.wizardPageFinish, "wizardPageFinish");
            this.wizardPageFinish.Header = true;
            this.wizardPageFinish.HeaderBackgroundColor = System.Drawing.Color.White;
            this.wizardPageFinish.HeaderFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.wizardPageFinish.HeaderImageVisible = true;
            this.wizardPageFinish.Name = "wizardPageFinish";
            this.wizardPageFinish.PreviousPage = 0;
            this.wizardPageFinish.SubTitleFont = new System.Drawing.Font("Tahoma", 8F);
            // 
            // textBoxResult
            // 
            resources.ApplyResources(this.textBoxResult, "textBoxResult");
            this.textBoxResult.Name = "textBoxResult";
            this.textBoxResult.ReadOnly = true;
            // 
            // wizardPageSystems
            // 
            this.wizardPageSystems.Controls.Add(this.robotWareSelector);
            this.wizardPageSystems.Controls.Add(this.linkLabelDownloadLegacyRW);
            this.wizardPageSystems.Controls.Add(this.labelDownloadLegacyRW);
            this.wizardPageSystems.Controls.Add(this.labelOriginalRW);
            this.wizardPageSystems.Controls.Add(this.checkBoxBackups);
            resources.ApplyResources(this.wizardPageSystems, "wizardPageSystems");
            this.wizardPageSystems.Header = true;
            this.wizardPageSystems.HeaderBackgroundColor = System.Drawing.Color.White;
            this.wizardPageSystems.HeaderFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.wizardPageSystems.HeaderImageVisible = true;
            this.wizardPageSystems.Name = "wizardPageSystems";
            this.wizardPageSystems.PreviousPage = 0;
            this.wizardPageSystems.SubTitleFont = new System.Drawing.Font("Tahoma", 8F);
            // 
            // robotWareSelector
            // 
            resources.ApplyResources(this.robotWareSelector, "robotWareSelector");
            this.robotWareSelector.Name = "robotWareSelector";
            this.robotWareSelector.SelectedIndex = -1;
            this.robotWareSelector.SelectedRobotWare = null;
            this.robotWareSelector.SelectionChanged += new System.EventHandler(this.robotWareSelector_SelectedMediaChanged);
            // 
            // linkLabelDownloadLegacyRW
            // 
            resources.ApplyResources(this.linkLabelDownloadLegacyRW, "linkLabelDownloadLegacyRW");
            this.linkLabelDownloadLegacyRW.Name = "linkLabelDownloadLegacyRW";
            this.linkLabelDownloadLegacyRW.TabStop = true;
            this.linkLabelDownloadLegacyRW.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelDownloadLegacyRW_LinkClicked);
            // 
            // labelDownloadLegacyRW
            // 
            resources.ApplyResources(this.labelDownloadLegacyRW, "labelDownloadLegacyRW");
            this.labelDownloadLegacyRW.ForeColor = System.Drawing.Color.Red;
            this.labelDownloadLegacyRW.Name = "labelDownloadLegacyRW";
            // 
            // labelOriginalRW
            // 
            resources.ApplyResources(this.labelOriginalRW, "labelOriginalRW");
            this.labelOriginalRW.Name = "labelOriginalRW";
            // 
            // checkBoxBackups
            // 
            resources.ApplyResources(this.checkBoxBackups, "checkBoxBackups");
            this.checkBoxBackups.Checked = true;
            this.checkBoxBackups.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxBackups.Name = "checkBoxBackups";
            this.checkBoxBackups.UseVisualStyleBackColor = true;
            this.checkBoxBackups.CheckedChanged += new System.EventHandler(this.checkBoxBackups_CheckedChanged);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.advancedWizard1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "UnpackWizard";
            this.ShowInTaskbar = false;
            this.advancedWizard1.ResumeLayout(false);
            this.wizardPageLibs.ResumeLayout(false);
            this.wizardPageLibs.PerformLayout();
            this.wizardPageSource.ResumeLayout(false);
            this.wizardPageSource.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.wizardPageWelcome.ResumeLayout(false);
            this.wizardPageFinish.ResumeLayout(false);
            this.wizardPageFinish.PerformLayout();
            this.wizardPageSystems.ResumeLayout(false);
            this.wizardPageSystems.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
