/*
 * Collects the settings for a WinForms open or save dialog, which the subclass creates in
 * CreateDialog, and applies them in ShowDialog. Places become the dialog's custom places and serve
 * as a fallback starting folder. Chosen names are kept in _fileNames and handed out as copies.
 * When extra DialogControl items have been added, a 20 ms timer watches Application.OpenForms for
 * a newly visible form. If one appears, editable copies of the items are docked below its own
 * controls, and changes are written back to the items. OnFileNameChanged lets subclasses react
 * when the user confirms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// Common part of the open and save file dialogs, shown through the WinForms dialogs. The
    /// places are offered as the dialog's custom places; the extra controls keep their values.
    /// </summary>
    public abstract class ShellFileDialog
    {
        private readonly List<string> _places = new List<string>();
        private readonly List<DialogControl> _controls = new List<DialogControl>();
        /// <summary>
        /// Empty rather than null until a dialog returns a choice, so FileName gives null and
        /// FileNames an empty array before then.
        /// </summary>
        private string[] _fileNames = new string[0];

        public string Title { get; set; }

        internal string Filter { get; private set; }

        public string DefaultExt { get; set; }

        public string DefaultFileName { get; set; }

        public string InitialDirectory { get; set; }

        internal IList<DialogControl> Controls { get { return _controls; } }

        public string FileName
        {
            get { return _fileNames.Length > 0 ? _fileNames[0] : null; }
        }

        public string[] FileNames
        {
            // Returns a copy so callers cannot change the stored names.
            get { return (string[])_fileNames.Clone(); }
        }

        public void SetFilter(string filter)
        {
            Filter = filter;
        }

        public void AddPlaces(params string[] places)
        {
            foreach (string place in places)
            {
                // Null and empty entries are skipped, and duplicates are dropped regardless of
                // case, keeping the first spelling. Order is kept, so the first place added is the
                // one tried as the starting folder.
                if (!string.IsNullOrEmpty(place) && !_places.Contains(place, StringComparer.OrdinalIgnoreCase))
                    _places.Add(place);
            }
        }

        public void AddControl(DialogControl control)
        {
            _controls.Add(control);
        }

        public void AddControls(DialogControl[] controls)
        {
            _controls.AddRange(controls);
        }

        public DialogResult ShowDialog()
        {
            return ShowDialog(null);
        }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            // Snapshot of the forms open before the dialog, so the timer can tell a newly opened
            // dialog form from forms that were already there.
            var before = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            using (FileDialog dlg = CreateDialog())
            {
                if (Title != null)
                    dlg.Title = Title;
                if (!string.IsNullOrEmpty(Filter))
                    dlg.Filter = Filter;
                if (!string.IsNullOrEmpty(DefaultExt))
                {
                    // WinForms wants the extension without its dot, so ".rsstn" becomes "rsstn".
                    // AddExtension appends it to a typed name that has none.
                    dlg.DefaultExt = DefaultExt.TrimStart('.');
                    dlg.AddExtension = true;
                }
                if (!string.IsNullOrEmpty(DefaultFileName))
                    dlg.FileName = DefaultFileName;
                // Without a folder of its own the dialog starts in the user's personal folder.
                string initial = new[] { InitialDirectory, _places.FirstOrDefault(), Environment.GetFolderPath(Environment.SpecialFolder.Personal) }
                    .FirstOrDefault(d => !string.IsNullOrEmpty(d) && Directory.Exists(d));
                // The first existing folder wins, in this order: InitialDirectory, the first
                // place, then Personal. For example, with InitialDirectory missing and the first
                // place existing, the dialog starts there. The result is null only when none of
                // the three exists.
                if (initial != null)
                    dlg.InitialDirectory = initial;
                // If adding custom places throws NotImplementedException, the dialog is still
                // shown, just without them.
                try
                {
                    // Places missing at show time are left out of the dialog but stay in the list
                    // for later calls.
                    foreach (string place in _places.Where(Directory.Exists))
                        dlg.CustomPlaces.Add(place);
                }
                catch (NotImplementedException)
                {
                }
                dlg.FileOk += (s, e) =>
                {
                    // FileOk fires while the dialog is still open, so subscribers see the choice
                    // before ShowDialog returns. The array is set again after the dialog closes.
                    _fileNames = dlg.FileNames;
                    OnFileNameChanged();
                };

                // A dialog that is a form of this process (not a native one) gets the extra
                // controls below its own ones once it shows.
                using (Timer watch = new Timer { Interval = 20 })
                {
                    watch.Tick += (s, e) =>
                    {
                        // Picks the first visible form that is not in the snapshot. A dialog that
                        // is not a form of this process never shows up here, so the timer keeps
                        // ticking until it is disposed.
                        Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && !before.Contains(f));
                        if (form == null)
                            return;
                        watch.Stop();
                        AddControls(form);
                    };
                    // Without extra controls the timer never starts.
                    if (_controls.Count > 0)
                        watch.Start();
                    // ShowDialog blocks but runs its own message loop, so the timer still ticks
                    // while the dialog is open.
                    DialogResult result = owner != null ? dlg.ShowDialog(owner) : dlg.ShowDialog();
                    // Any result other than OK clears the selection, even if FileOk had already
                    // set it.
                    _fileNames = result == DialogResult.OK ? dlg.FileNames : new string[0];
                    return result;
                }
            }
        }

        private void AddControls(Form form)
        {
            // Top-down flow without wrapping stacks the items one per row.
            FlowLayoutPanel panel = new FlowLayoutPanel
            {
                Name = "dialogControls",
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                Padding = new Padding(8, 0, 8, 8)
            };
            foreach (DialogControl c in _controls)
            {
                // Each handler below captures this copy, so it refers to its own item.
                DialogControl dc = c;
                Control control;
                if (dc is DialogCheckBox)
                {
                    CheckBox box = new CheckBox { Checked = ((DialogCheckBox)dc).Checked, AutoSize = true };
                    // Every change of the tick is written straight back to the DialogCheckBox, so
                    // the value is still there after the dialog closes.
                    box.CheckedChanged += (s, e) => ((DialogCheckBox)dc).Checked = box.Checked;
                    control = box;
                }
                else if (dc is DialogTextBox)
                {
                    TextBox box = new TextBox { Width = 300 };
                    // Edits are copied into the item's Text as the user types.
                    box.TextChanged += (s, e) => dc.Text = box.Text;
                    control = box;
                }
                else
                {
                    // Any other kind of item is shown as a plain label with its text.
                    control = new Label { AutoSize = true };
                }
                control.Text = dc.Text;
                control.Enabled = dc.Enabled;
                panel.Controls.Add(control);
            }

            // The panel is exactly tall enough for its rows. For example, bottom padding 8 plus
            // two 17-pixel items with 3-pixel margins above and below gives 8 + 2 × (17 + 6) = 54.
            panel.Height = panel.Padding.Vertical + panel.Controls.Cast<Control>().Sum(c => c.PreferredSize.Height + c.Margin.Vertical);
            form.SuspendLayout();
            // The form's own controls move into a panel covering the client area, so the new
            // bottom panel takes its room without overlapping them.
            Panel own = new Panel { Bounds = form.ClientRectangle };
            foreach (Control c in form.Controls.Cast<Control>().ToList())
                own.Controls.Add(c);
            form.Controls.Add(panel);
            form.Controls.Add(own);
            own.Dock = DockStyle.Fill;
            // Bringing the fill panel to the front makes it dock last, so it fills only the space
            // left above the bottom panel.
            own.BringToFront();
            // The minimum height grows by the panel's height, so the dialog's own controls keep
            // the room they had before.
            form.MinimumSize = new System.Drawing.Size(form.MinimumSize.Width, form.MinimumSize.Height + panel.Height);
            form.ResumeLayout(true);
        }

        /// <summary>
        /// Returns a new dialog on each call; ShowDialog configures it and disposes of it when
        /// done.
        /// </summary>
        protected abstract FileDialog CreateDialog();

        protected virtual void OnFileNameChanged()
        {
        }
    }
}
