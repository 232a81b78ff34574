/*
 * Dialog page that creates a new solution folder with an empty station inside it. The location
 * defaults to the station document folder, or the user directory when that folder is missing, and
 * the name defaults to the first free "SolutionN". CanApply is computed on each read; text edits
 * and station lock changes only raise CanApplyChanged so the host reads it again. Apply creates
 * the solution, then creates the station inside an undo step that is cancelled as a whole, saves
 * it under Stations and records it as recent. The constructor subscribes to two static events that
 * Dispose removes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using ValleTia.GUISupport;
using ValleTia.StationManagement.FileCommands;

namespace ValleTia.FileCommands
{
    public class SolutionWithStationPage : UserControl, IDialogPage
    {
        private IContainer components;
        private Label label2;
        private TextBox textBoxSolutionName;
        private Button buttonBrowseLocation;
        private Label label1;
        private TextBox textBoxLocation;

        public SolutionWithStationPage()
        {
            InitializeComponent();
            InitControls();
            // These static events keep a reference to the page until Dispose unsubscribes.
            StationOperation.LockedChanged += new Action(StationOperation_LockedChanged);
            Options.SectionChanged += Options_SectionChanged;
        }

        /// <summary>
        /// Refreshing overwrites any name or location the user has typed.
        /// </summary>
        private void Options_SectionChanged(object sender, SectionChangedEventArgs e)
        {
            // Only directory settings affect the default location and name.
            if (e.Section == "RobotStudio.Directories" && !this.IsDisposed)
            {
                this.InitControls();
            }
        }

        /// <summary>
        /// The lock state is part of CanApply, so the host is told to read it again.
        /// </summary>
        private void StationOperation_LockedChanged()
        {
            if (CanApplyChanged != null)
            {
                CanApplyChanged(this, EventArgs.Empty);
            }
        }

        private void InitControls()
        {
            string location = AppConfiguration.GetDocumentFolder(FolderType.Station, true);
            if (!System.IO.Directory.Exists(location))
            {
                location = AppConfiguration.UserRobotStudioDirectory;
            }

            this.textBoxLocation.Text = location;
            this.textBoxSolutionName.Text = GetUniqueSolutionName(location);
        }

        /// <summary>
        /// Probes Solution1, Solution2, and so on, returning the first name with neither a folder
        /// nor a file under rootDir; if Solution1 and Solution2 exist, it returns "Solution3".
        /// </summary>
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

        private void buttonBrowseLocation_Click(object sender, EventArgs e)
        {
            ShellFolderBrowser dlg = new ShellFolderBrowser();
            dlg.SelectedPath = this.textBoxLocation.Text;

            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                this.textBoxLocation.Text = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// The solution is created before the station. If CreateStation returns false, Apply
        /// returns true at once, without saving the station or resetting the fields.
        /// </summary>
        public bool Apply()
        {
            String rootDir = this.textBoxLocation.Text;
            String solutionName = this.textBoxSolutionName.Text;
            String solutionLocation = Path.Combine(rootDir, solutionName);

            //create solution
            ABB.Robotics.RobotStudio.Solution.Create(solutionLocation, solutionName);

            Project.UndoContext.BeginUndoStep();
            try
            {
                //create station
                if (!FileCommandServices.CreateStation())
                {
                    return true;
                }

                //save station to file
                string stationLocation = System.IO.Path.Combine(solutionLocation, "Stations", solutionName + ".rsstn");
                Station.ActiveStation.SaveAs(stationLocation);
                FileCommandServices.AddRecentStation(stationLocation);
                Logger.AddMessage(new LogMessage(FileCommandsRes.CREATE_STATION_SUCCESS, LogMessageSeverity.Information));
            }
            finally
            {
                // Runs on the early return too, so the undo step opened above is always closed.
                // Cancelling the whole undo step keeps the new station, which cannot be undone.
                Project.UndoContext.CancelUndoStep(CancelUndoStepType.CancelAll);
                Project.UndoContext.EndUndoStep();
            }

            // Resets the fields so the next suggested name is one not yet used.
            InitControls();

            return true;
        }

        public string Caption
        {
            get
            {
                return "";
            }
        }

        public Bitmap Icon
        {
            get { return null; }
        }

        public event EventHandler CanApplyChanged;

        public bool CanApply
        {
            get
            {
                // All four must hold; the last rejects a name whose folder already exists under
                // the location.
                return !StationOperation.Locked &&
                    FileServices.IsValidDirectory(textBoxLocation.Text, true, true, true) &&
                    FileServices.IsValidFileName(textBoxSolutionName.Text) &&
                    !Directory.Exists(Path.Combine(textBoxLocation.Text, textBoxSolutionName.Text));
            }
        }

        public event EventHandler Activated;

        private void textBoxSolutionName_TextChanged(object sender, EventArgs e)
        {
            if (CanApplyChanged != null)
            {
                CanApplyChanged(this, EventArgs.Empty);
            }
        }

        private void textBoxLocation_TextChanged(object sender, EventArgs e)
        {
            if (CanApplyChanged != null)
            {
                CanApplyChanged(this, EventArgs.Empty);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            // Unsubscribing from the static events here lets the page be collected after disposal.
            StationOperation.LockedChanged -= new Action(StationOperation_LockedChanged);
            Options.SectionChanged -= Options_SectionChanged;
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SolutionWithStationPage));
            this.label2 = new Label();
            this.textBoxSolutionName = new TextBox();
            this.buttonBrowseLocation = new Button();
            this.label1 = new Label();
            this.textBoxLocation = new TextBox();
            this.SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // textBoxSolutionName
            // 
            resources.ApplyResources(this.textBoxSolutionName, "textBoxSolutionName");
            this.textBoxSolutionName.Name = "textBoxSolutionName";
            this.textBoxSolutionName.TextChanged += new EventHandler(this.textBoxSolutionName_TextChanged);
            // 
            // buttonBrowseLocation
            // 
            resources.ApplyResources(this.buttonBrowseLocation, "buttonBrowseLocation");
            this.buttonBrowseLocation.Name = "buttonBrowseLocation";
            this.buttonBrowseLocation.UseCompatibleTextRendering = true;
            this.buttonBrowseLocation.UseVisualStyleBackColor = true;
            this.buttonBrowseLocation.Click += new EventHandler(this.buttonBrowseLocation_Click);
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
            this.textBoxLocation.TextChanged += new EventHandler(this.textBoxLocation_TextChanged);
            // 
            // SolutionWithStationPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxSolutionName);
            this.Controls.Add(this.buttonBrowseLocation);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxLocation);
            this.Name = "SolutionWithStationPage";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
