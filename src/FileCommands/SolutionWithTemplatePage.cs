/*
 * Dialog page that creates a new solution and station like the plain station page, plus an
 * embedded CreateSystemCtrl that builds a controller system into the new solution. CheckInput
 * recomputes the cached CanApply state whenever a text box or the embedded control changes.
 * Setting CanApply raises CanApplyChanged only when the value changes, and the getter also folds
 * in the current station lock. Each valid edit of the name or location passes the target folder on
 * to the embedded control. ApplyAsync creates the solution and station, saves the station, awaits
 * the embedded control's own apply and saves again. All of this runs inside a cancelled undo step
 * with a progress bar shown.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.Controller.SystemFromLayout;
using ValleTia.GUISupport;
using ValleTia.StationManagement;
using ValleTia.StationManagement.FileCommands;
using RobotStudio.API.Internal;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ValleTia.FileCommands
{
    /// <summary>
    /// User control for creating a new solution using a controller template or layout.
    /// </summary>
    public class SolutionWithTemplatePage : UserControl, IDialogPageAsync
    {
        /// <summary>
        /// Last result of CheckInput; it leaves out the station lock, which the getter adds on each
        /// read.
        /// </summary>
        bool _canApply;

        private IContainer components;
        private Label labelSolutionName;
        private TextBox textBoxSolutionName;
        private Label labelSolutionLocation;
        private TextBox textBoxSolutionLocation;
        private Button buttonBrowseSolutionLocation;
        private CreateSystemCtrl createSystemCtrl1;
        private Panel panel1;
        private ErrorProvider errorProvider1;
        private Panel panel2;

        /// <summary>
        /// Creates a new instance of <see cref="SolutionWithTemplatePage"/>
        /// </summary>
        public SolutionWithTemplatePage()
        {
            InitializeComponent();
            InitControls();
            StationOperation.LockedChanged += new Action(StationOperation_LockedChanged);
            Options.SectionChanged += Options_SectionChanged;
        }

        /// <summary>
        /// Refreshing rewrites both text boxes, whose TextChanged handlers then run CheckInput
        /// again.
        /// </summary>
        private void Options_SectionChanged(object sender, SectionChangedEventArgs e)
        {
            if (e.Section == "RobotStudio.Directories" && !this.IsDisposed)
            {
                this.InitControls();
            }
        }

        private void StationOperation_LockedChanged()
        {
            if (CanApplyChanged != null)
            {
                CanApplyChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The handlers are wired in InitializeComponent before this runs, so setting the two boxes
        /// also validates them and updates the embedded control's target.
        /// </summary>
        private void InitControls()
        {
            string location = AppConfiguration.GetDocumentFolder(FolderType.Station, true);
            this.textBoxSolutionLocation.Text = location;
            this.textBoxSolutionName.Text = GetUniqueSolutionName(location);
        }

        /// <summary>
        /// Starts from the embedded control's CanApply, and any failing check turns apply off. Only
        /// the first failing name check among empty, invalid and already existing is applied, and
        /// an empty name gets no error marker. The existence check runs only when the directory is
        /// valid.
        /// </summary>
        private void CheckInput()
        {
            errorProvider1.Clear();

            bool canApply = createSystemCtrl1.CanApply;

            bool validDir = FileServices.IsValidDirectory(textBoxSolutionLocation.Text, true, true, true);
            if (!validDir)
            {
                canApply = false;
                errorProvider1.SetError(textBoxSolutionLocation, Resources.InvalidDirectory);
            }
            if (string.IsNullOrEmpty(textBoxSolutionName.Text))
            {
                canApply = false;
            }
            else if (!FileServices.IsValidFileName(textBoxSolutionName.Text))
            {
                canApply = false;
                errorProvider1.SetError(textBoxSolutionName, Resources.InvalidName);
            }
            else if (validDir && Directory.Exists(GetSolutionLocation()))
            {
                canApply = false;
                errorProvider1.SetError(textBoxSolutionName, Resources.DestinationExists);
            }

            // Goes through the property setter, so listeners hear only real changes.
            CanApply = canApply;
        }

        private void createSystemFromTemplate_CanApplyChanged(object sender, EventArgs e)
        {
            CheckInput();
        }

        /// <summary>
        /// Activated is passed on only while the page itself can apply.
        /// </summary>
        private void createSystemFromTemplate_Activated(object sender, EventArgs e)
        {
            if (Activated != null && this.CanApply)
            {
                Activated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The embedded control gets the target folder only when the location is valid, the name is
        /// valid and no folder of that name exists yet.
        /// </summary>
        private void textBoxSolutionName_TextChanged(object sender, EventArgs e)
        {
            CheckInput();
            if (this.IsValidSolutionLocation())
            {
                createSystemCtrl1.SetSolutionLocation(GetSolutionLocation());
            }
        }

        private void textBoxSolutionLocation_TextChanged(object sender, EventArgs e)
        {
            CheckInput();
            if (this.IsValidSolutionLocation())
            {
                createSystemCtrl1.SetSolutionLocation(GetSolutionLocation());
            }
        }
        
        private string GetUniqueSolutionName(String rootDir)
        {
            int i = 1;
            while (true)
            {
                String pathName = Path.Combine(rootDir, "Solution" + i);
                if (!Directory.Exists(pathName) && !File.Exists(pathName))
                {
                    return "Solution" + i;
                }
                i++;
            }
        }
        
        private void buttonBrowseSolutionLocation_Click(object sender, EventArgs e)
        {
            ShellFolderBrowser dlg = new ShellFolderBrowser();
            dlg.SelectedPath = this.textBoxSolutionLocation.Text;

            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                this.textBoxSolutionLocation.Text = dlg.SelectedPath;
            }
        }

        // Wait for user to press apply or until the page is closed for the settings to be applied.
        public virtual bool WaitForApply
        {
            get { return false; }
        }

        /// <summary>
        /// Same location and name checks as CheckInput, without the embedded control's state.
        /// </summary>
        private bool IsValidSolutionLocation()
        {
            return FileServices.IsValidDirectory(textBoxSolutionLocation.Text, true, true, true) &&
                FileServices.IsValidFileName(textBoxSolutionName.Text) &&
                !Directory.Exists(Path.Combine(textBoxSolutionLocation.Text, textBoxSolutionName.Text));
        }

        private string GetSolutionLocation()
        {
            return Path.Combine(textBoxSolutionLocation.Text, textBoxSolutionName.Text);
        }

        /// <summary>
        /// Unlike the plain station page, a failed CreateStation makes this return false. The
        /// station is saved under Stations before the embedded control applies, and the fields are
        /// reset only on success.
        /// </summary>
        public virtual async Task<bool> ApplyAsync()
        {
            string solutionLocation = GetSolutionLocation();

            //create solution
            ABB.Robotics.RobotStudio.Solution.Create(solutionLocation, textBoxSolutionName.Text);

            Project.UndoContext.BeginUndoStep();
            try
            {
                // Removed in the finally block, so it also goes away on the early return or on an
                // exception.
                ProgressPane.SetupProgressBar(string.Empty, true);

                //create station
                bool result = FileCommandServices.CreateStation();
                if (!result)
                {
                    return false;
                }
                Station station = Station.ActiveStation;
                //save station to file
                string stationLocation = System.IO.Path.Combine(solutionLocation, "Stations", textBoxSolutionName.Text + ".rsstn");
                station.SaveAs(stationLocation);
                FileCommandServices.AddRecentStation(stationLocation);

                // Runs while the undo step is still open, so its changes fall under the same
                // cancelled step.
                await createSystemCtrl1.ApplyAsync();

                // Save again to make sure any changes made after the layout import is also included.
                using (StationOperation.Lock(false))
                {
                    // While the lock is held, CanApply reads false; the using block releases it
                    // even if Save throws.
                    station.Save();
                }

                Logger.AddMessage(new LogMessage(FileCommandsRes.CREATE_STATION_SUCCESS, LogMessageSeverity.Information));
            }
            finally
            {
                ProgressPane.RemoveProgressBar();
                // Cancelling the whole undo step keeps the new station and controller, which
                // cannot be undone.
                Project.UndoContext.CancelUndoStep(CancelUndoStepType.CancelAll);
                Project.UndoContext.EndUndoStep();
            }

            InitControls();

            return true;
        }

        /// <summary>
        /// Caption of the dialog page
        /// </summary>
        public string Caption
        {
            get
            {
                return FileCommandsRes.NEW_STATION_WITH_TEMPLATE_SYSTEM_TITLE;
            }
        }

        /// <summary>
        /// Icon to be used in headers
        /// </summary>
        public Bitmap Icon
        {
            get { return null; }
        }

        /// <summary>
        /// Gets if apply button should be enabled
        /// </summary>
        public bool CanApply
        {
            // Example: _canApply is true but the station is locked, so this returns false.
            get { return !StationOperation.Locked && this._canApply; }
            set
            {
                // Assigning the current value raises nothing.
                if (value != this._canApply)
                {
                    this._canApply = value;
                    if (this.CanApplyChanged != null)
                    {
                        this.CanApplyChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Triggered when canapply state changes
        /// </summary>
        public event EventHandler CanApplyChanged;
        public event EventHandler Activated;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            // Removes the static subscriptions made in the constructor so the disposed page is no
            // longer referenced.
            StationOperation.LockedChanged -= new Action(StationOperation_LockedChanged);
            Options.SectionChanged -= Options_SectionChanged;
        }

        /// <summary>
        /// The error provider is created on the components container, so Dispose releases it. The
        /// embedded control starts with CanApply false until it reports otherwise.
        /// </summary>
        public void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SolutionWithTemplatePage));
            this.labelSolutionName = new Label();
            this.textBoxSolutionName = new TextBox();
            this.labelSolutionLocation = new Label();
            this.textBoxSolutionLocation = new TextBox();
            this.buttonBrowseSolutionLocation = new Button();
            this.panel1 = new Panel();
            this.createSystemCtrl1 = new CreateSystemCtrl();
            this.errorProvider1 = new ErrorProvider(this.components);
            this.panel2 = new Panel();
            this.panel1.SuspendLayout();
            ((ISupportInitialize)this.errorProvider1).BeginInit();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelSolutionName
            // 
            resources.ApplyResources(this.labelSolutionName, "labelSolutionName");
            this.labelSolutionName.Name = "labelSolutionName";
            // 
            // textBoxSolutionName
            // 
            resources.ApplyResources(this.textBoxSolutionName, "textBoxSolutionName");
            this.textBoxSolutionName.Name = "textBoxSolutionName";
            this.textBoxSolutionName.TextChanged += new EventHandler(this.textBoxSolutionName_TextChanged);
            // 
            // labelSolutionLocation
            // 
            resources.ApplyResources(this.labelSolutionLocation, "labelSolutionLocation");
            this.labelSolutionLocation.Name = "labelSolutionLocation";
            // 
            // textBoxSolutionLocation
            // 
            resources.ApplyResources(this.textBoxSolutionLocation, "textBoxSolutionLocation");
            this.textBoxSolutionLocation.Name = "textBoxSolutionLocation";
            this.textBoxSolutionLocation.TextChanged += new EventHandler(this.textBoxSolutionLocation_TextChanged);
            // 
            // buttonBrowseSolutionLocation
            // 
            resources.ApplyResources(this.buttonBrowseSolutionLocation, "buttonBrowseSolutionLocation");
            this.buttonBrowseSolutionLocation.Name = "buttonBrowseSolutionLocation";
            this.buttonBrowseSolutionLocation.UseCompatibleTextRendering = true;
            this.buttonBrowseSolutionLocation.UseVisualStyleBackColor = true;
            this.buttonBrowseSolutionLocation.Click += new EventHandler(this.buttonBrowseSolutionLocation_Click);
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.textBoxSolutionLocation);
            this.panel1.Controls.Add(this.buttonBrowseSolutionLocation);
            this.panel1.Name = "panel1";
            // 
            // createSystemCtrl1
            // 
            resources.ApplyResources(this.createSystemCtrl1, "createSystemCtrl1");
            this.createSystemCtrl1.CanApply = false;
            this.createSystemCtrl1.Name = "createSystemCtrl1";
            this.createSystemCtrl1.Activated += new EventHandler(this.createSystemFromTemplate_Activated);
            this.createSystemCtrl1.CanApplyChanged += new EventHandler(this.createSystemFromTemplate_CanApplyChanged);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.textBoxSolutionName);
            this.panel2.Name = "panel2";
            // 
            // SolutionWithTemplatePage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.createSystemCtrl1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.labelSolutionLocation);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.labelSolutionName);
            this.Name = "SolutionWithTemplatePage";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((ISupportInitialize)this.errorProvider1).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
