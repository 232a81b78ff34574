/*
 * Collects a controller template and a system name, keeps a CanApply flag in step with both, and
 * creates the system when ApplyAsync runs. Selecting a template can fill in the name. Every change
 * to the template, the name or the solution location recomputes CanApply, which raises
 * CanApplyChanged only when the value flips. ApplyAsync also needs a solution location set through
 * SetSolutionLocation. It builds "<solution>/Virtual Controllers/<name>", creates the parent
 * folder, and holds the shared SystemFromLayoutWizard.Working flag for the duration of the
 * creation.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;

namespace ValleTia.Controller.SystemFromLayout
{
    /// <summary>
    /// Picks a controller template and a system name; Apply creates the controller system in the
    /// solution's virtual controller folder and adds it to the active station.
    /// </summary>
    public class CreateSystemCtrl : UserControl
    {
        public const string VirtualControllersFolder = "Virtual Controllers";

        private readonly Label _labelTemplates;
        private readonly ListBox _listTemplates;
        private readonly Label _labelName;
        private readonly TextBox _textName;
        private bool _canApply;
        private string _solutionLocation;
        /// <summary>
        /// The template last copied into the name box. Comparing against it tells whether the name
        /// still follows the template or was typed by the user.
        /// </summary>
        private string _lastTemplate;

        public event EventHandler Activated;
        public event EventHandler CanApplyChanged;

        public CreateSystemCtrl()
        {
            _labelTemplates = new Label { Text = "Controller template", Dock = DockStyle.Top, AutoSize = true };
            _listTemplates = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            _labelName = new Label { Text = "System name", Dock = DockStyle.Bottom, AutoSize = true };
            _textName = new TextBox { Dock = DockStyle.Bottom };
            Controls.Add(_listTemplates);
            Controls.Add(_labelTemplates);
            Controls.Add(_labelName);
            Controls.Add(_textName);

            _listTemplates.SelectedIndexChanged += ListTemplates_SelectedIndexChanged;
            // Double-clicking a template only raises Activated; the control takes no further
            // action itself.
            _listTemplates.DoubleClick += (s, e) => Activated?.Invoke(this, EventArgs.Empty);
            _textName.TextChanged += (s, e) => UpdateCanApply();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Templates load once, on the first load outside the designer, so loading the control
            // again keeps the existing list.
            if (_listTemplates.Items.Count == 0 && !DesignMode)
                _listTemplates.Items.AddRange(ControllerHelper.GetSystemTemplates());
        }

        public bool CanApply
        {
            get { return _canApply; }
            set
            {
                // Setting the same value raises no event, so listeners hear only real changes.
                if (_canApply == value)
                    return;
                _canApply = value;
                CanApplyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string SelectedTemplate
        {
            get { return _listTemplates.SelectedItem as string; }
        }

        public string SystemName
        {
            get { return _textName.Text.Trim(); }
        }

        /// <summary>
        /// The solution folder the system is created under.
        /// </summary>
        public void SetSolutionLocation(string location)
        {
            _solutionLocation = location;
            UpdateCanApply();
        }

        private void ListTemplates_SelectedIndexChanged(object sender, EventArgs e)
        {
            string template = SelectedTemplate;
            // The system name follows the template until the user types another name.
            if (template != null && (_textName.Text.Length == 0 || _textName.Text == _lastTemplate))
                _textName.Text = template;
            // Example: picking A fills an empty box with "A". Picking B then finds the text equal
            // to _lastTemplate "A" and replaces it with "B". If the user had typed "Cell1",
            // picking B leaves "Cell1". _lastTemplate is updated even when the selection is
            // cleared to null.
            _lastTemplate = template;
            UpdateCanApply();
        }

        private void UpdateCanApply()
        {
            // The trimmed name becomes a folder name, so it must be non-empty and free of
            // characters invalid in a file name; "/" is refused, for example. The solution
            // location is not checked here; ApplyAsync checks it.
            CanApply = SelectedTemplate != null && SystemName.Length > 0
                && SystemName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        public string GetSystemFolder()
        {
            // A null location gives a relative path such as "Virtual Controllers/Robot1".
            // ApplyAsync refuses to run in that case.
            return Path.Combine(_solutionLocation ?? string.Empty, VirtualControllersFolder, SystemName);
        }

        /// <summary>
        /// Creates the system and adds its controller to the active station.
        /// </summary>
        public async Task ApplyAsync()
        {
            if (!CanApply || string.IsNullOrEmpty(_solutionLocation))
                return;
            SystemFromLayoutWizard.Working = true;
            try
            {
                string folder = GetSystemFolder();
                // Only the parent "Virtual Controllers" folder is created here; the system folder
                // path itself is passed to the creation call.
                Directory.CreateDirectory(Path.GetDirectoryName(folder));
                await ControllerHelper.CreateSystemFromTemplateAsync(Station.ActiveStation, SelectedTemplate, folder);
            }
            finally
            {
                // Working is cleared in finally, so a failed or faulted creation does not leave
                // the flag set.
                SystemFromLayoutWizard.Working = false;
            }
        }
    }
}
