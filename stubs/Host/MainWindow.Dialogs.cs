// Host stand-in: the main window's Options dialog and New Station dialog.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;

namespace Host
{
    public partial class MainWindow
    {
        /// <summary>The add-in's new-station pages, in the order the dialog lists them.</summary>
        internal static readonly string[] NewStationPageTypes =
        {
            "ValleTia.FileCommands.EmptyStationPage",
            "ValleTia.FileCommands.SolutionWithStationPage",
            "ValleTia.FileCommands.SolutionWithTemplatePage"
        };

        /// <summary>Shows the new-station pages of the loaded add-in.</summary>
        public void ShowNewStationDialog()
        {
            var pages = new List<Control>();
            foreach (string name in NewStationPageTypes)
            {
                Type type = Program.AddIn?.GetType(name);
                if (type == null)
                {
                    Logger.AddMessage(new LogMessage("New station page not found: " + name, LogMessageSeverity.Warning));
                    continue;
                }
                try
                {
                    pages.Add((Control)Activator.CreateInstance(type));
                }
                catch (Exception ex)
                {
                    HostEvents.Report("Creating " + name, (ex as TargetInvocationException)?.InnerException ?? ex);
                }
            }
            if (pages.Count == 0)
                return;
            using (var dlg = new NewStationDialog(pages))
                dlg.ShowDialog(this);
        }
    }

    /// <summary>
    /// Lists dialog pages (Caption, CanApply, CanApplyChanged, Activated, and Apply() or
    /// ApplyAsync(), found by name) and applies the chosen one; a page that returns false stays open.
    /// </summary>
    internal class NewStationDialog : Form
    {
        private readonly ListBox _list = new ListBox { Dock = DockStyle.Left, Width = 200, IntegralHeight = false };
        private readonly Panel _pagePanel = new Panel { Dock = DockStyle.Fill };
        private readonly Button _create = new Button { Text = "Create", Width = 90 };
        private readonly List<Control> _pages;

        public NewStationDialog(List<Control> pages)
        {
            _pages = pages;
            Text = "New";
            Size = new Size(860, 560);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40 };
            var cancel = new Button { Text = "Cancel", Width = 90, DialogResult = DialogResult.Cancel };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(_create);
            CancelButton = cancel;

            foreach (Control page in pages)
            {
                string caption = Get<string>(page, "Caption");
                _list.Items.Add(string.IsNullOrEmpty(caption) ? page.GetType().Name : caption);
                Control p = page;
                Subscribe(p, "CanApplyChanged", () => { if (Current == p) UpdateCreate(); });
                Subscribe(p, "Activated", () => { if (Current == p) ApplyCurrent(); });
            }
            _list.SelectedIndexChanged += (s, e) => ShowPage();
            _create.Click += (s, e) => ApplyCurrent();

            Controls.Add(_pagePanel);
            Controls.Add(_list);
            Controls.Add(buttons);
            _list.SelectedIndex = 0;
        }

        private Control Current
        {
            get { return _list.SelectedIndex < 0 ? null : _pages[_list.SelectedIndex]; }
        }

        private static T Get<T>(object obj, string property)
        {
            PropertyInfo pi = obj.GetType().GetProperty(property);
            return pi == null ? default(T) : (T)pi.GetValue(obj);
        }

        private static void Subscribe(Control page, string eventName, Action action)
        {
            EventInfo ev = page.GetType().GetEvent(eventName);
            if (ev != null)
                ev.AddEventHandler(page, new EventHandler((s, e) => action()));
        }

        private void ShowPage()
        {
            _pagePanel.Controls.Clear();
            Control page = Current;
            if (page == null)
                return;
            page.Dock = DockStyle.Fill;
            _pagePanel.Controls.Add(page);
            UpdateCreate();
        }

        private void UpdateCreate()
        {
            Control page = Current;
            _create.Enabled = page != null && Get<bool>(page, "CanApply");
        }

        private async void ApplyCurrent()
        {
            Control page = Current;
            if (page == null || !Get<bool>(page, "CanApply"))
                return;
            _create.Enabled = false;
            try
            {
                bool done;
                MethodInfo applyAsync = page.GetType().GetMethod("ApplyAsync", Type.EmptyTypes);
                if (applyAsync != null)
                    done = await (Task<bool>)applyAsync.Invoke(page, null);
                else
                    done = (bool)page.GetType().GetMethod("Apply", Type.EmptyTypes).Invoke(page, null);
                if (done)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                    return;
                }
            }
            catch (Exception ex)
            {
                HostEvents.Report(page.GetType().Name + ".Apply", (ex as TargetInvocationException)?.InnerException ?? ex);
            }
            if (!IsDisposed)
                UpdateCreate();
        }
    }

    /// <summary>
    /// Shows one instance of each registered option page, grouped by GroupCaption. OK and Apply
    /// apply the modified pages unless one has errors; Reset reloads the stored values of the
    /// page shown, Defaults loads its default values.
    /// </summary>
    internal class OptionsDialog : Form
    {
        private readonly TreeView _tree = new TreeView { Dock = DockStyle.Left, Width = 220, HideSelection = false };
        private readonly Panel _pagePanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        private readonly Label _description = new Label { Dock = DockStyle.Top, Height = 28, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
        private readonly List<IOptionsPage> _pages = new List<IOptionsPage>();

        public OptionsDialog(string selectId)
        {
            Text = "Options";
            Size = new Size(900, 620);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;

            foreach (Type type in UIEnvironment.ApplicationMenu.OptionsPages)
            {
                try
                {
                    // Each page is made and then shows the stored values (Reset), as on every opening.
                    var page = (IOptionsPage)Activator.CreateInstance(type);
                    page.Reset();
                    _pages.Add(page);
                }
                catch (Exception ex)
                {
                    HostEvents.Report("Creating option page " + type.Name, (ex as TargetInvocationException)?.InnerException ?? ex);
                }
            }

            TreeNode select = null;
            foreach (var group in _pages.GroupBy(p => SafeGet(() => p.GroupCaption) ?? string.Empty))
            {
                var groupNode = _tree.Nodes.Add(group.Key.Length == 0 ? "General" : group.Key);
                foreach (IOptionsPage page in group)
                {
                    var node = groupNode.Nodes.Add(SafeGet(() => page.Caption) ?? page.GetType().Name);
                    node.Tag = page;
                    if (select == null || (selectId != null && SafeGet(() => page.Id) == selectId))
                        select = node;
                }
            }
            _tree.ExpandAll();
            _tree.AfterSelect += (s, e) => ShowPage(e.Node.Tag as IOptionsPage);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40 };
            var cancel = new Button { Text = "Cancel", Width = 90, DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", Width = 90 };
            var apply = new Button { Text = "Apply", Width = 90 };
            var reset = new Button { Text = "Reset", Width = 90 };
            var defaults = new Button { Text = "Defaults", Width = 90 };
            ok.Click += (s, e) => { if (ApplyAll()) { DialogResult = DialogResult.OK; Close(); } };
            apply.Click += (s, e) => ApplyAll();
            reset.Click += (s, e) => Run(CurrentPage, p => p.Reset(), "Reset");
            defaults.Click += (s, e) => Run(CurrentPage, p => p.SetDefault(), "SetDefault");
            buttons.Controls.AddRange(new Control[] { cancel, ok, apply, reset, defaults });
            CancelButton = cancel;

            Controls.Add(_pagePanel);
            Controls.Add(_description);
            Controls.Add(_tree);
            Controls.Add(buttons);
            if (select != null)
                _tree.SelectedNode = select;
        }

        private IOptionsPage CurrentPage
        {
            get { return _tree.SelectedNode?.Tag as IOptionsPage; }
        }

        private static T SafeGet<T>(Func<T> get)
        {
            try
            {
                return get();
            }
            catch (Exception ex)
            {
                HostEvents.Report("Option page", ex);
                return default(T);
            }
        }

        private static bool Run(IOptionsPage page, Action<IOptionsPage> action, string what)
        {
            if (page == null)
                return false;
            try
            {
                action(page);
                return true;
            }
            catch (Exception ex)
            {
                HostEvents.Report(page.GetType().Name + "." + what, ex);
                return false;
            }
        }

        private void ShowPage(IOptionsPage page)
        {
            _pagePanel.Controls.Clear();
            _description.Text = page == null ? string.Empty : SafeGet(() => page.Description);
            Control control = page == null ? null : SafeGet(() => page.PageControl);
            if (control != null)
            {
                control.Dock = DockStyle.Fill;
                _pagePanel.Controls.Add(control);
            }
        }

        /// <summary>Applies every modified page; nothing is applied while a page has errors.</summary>
        private bool ApplyAll()
        {
            IOptionsPage bad = _pages.FirstOrDefault(p => SafeGet(() => p.HasErrors()));
            if (bad != null)
            {
                _tree.SelectedNode = _tree.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).First(n => n.Tag == bad);
                MessageBox.Show(this, "The page \"" + SafeGet(() => bad.Caption) + "\" has errors.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            bool ok = true;
            IOptionsPage[] modified = _pages.Where(p => SafeGet(() => p.Modified)).ToArray();
            foreach (IOptionsPage page in modified)
                ok &= Run(page, p => p.Apply(), "Apply");
            if (modified.Length > 0 && Options.RestartRequired)
                MessageBox.Show(this, "Some changes take effect when the program is restarted.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return ok;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (Control c in _pages.Select(p => SafeGet(() => p.PageControl)).Where(c => c != null && c.Parent == null))
                    c.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
