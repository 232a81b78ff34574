// Host stand-in: the host's main window (menus, docked tool windows, documents, output window, status bar).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;

namespace Host
{
    /// <summary>
    /// The main window: tool windows docked left and right as tabs, documents in the middle,
    /// the output window below them, and a menu of every command that has a handler.
    /// </summary>
    public partial class MainWindow : Form, IUIHost
    {
        private readonly MenuStrip _menu = new MenuStrip();
        private readonly StatusStrip _status = new StatusStrip();
        private readonly ToolStripStatusLabel _statusLabel = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        private readonly TabControl _leftTabs = new TabControl { Dock = DockStyle.Fill };
        private readonly TabControl _rightTabs = new TabControl { Dock = DockStyle.Fill };
        private readonly TabControl _documentTabs = new TabControl { Dock = DockStyle.Fill };
        private readonly ListView _output = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable };
        private readonly SplitContainer _outer = new SplitContainer { Dock = DockStyle.Fill, SplitterDistance = 260 };
        private readonly SplitContainer _center = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
        private readonly SplitContainer _right = new SplitContainer { Dock = DockStyle.Fill, Panel2Collapsed = true };
        private readonly Dictionary<Window, TabPage> _pages = new Dictionary<Window, TabPage>();
        private readonly Dictionary<Window, TabControl> _owners = new Dictionary<Window, TabControl>();

        public MainWindow()
        {
            Text = "Station Host";
            Size = new Size(1200, 800);
            StartPosition = FormStartPosition.CenterScreen;

            _output.Columns.Add("Time", 70);
            _output.Columns.Add("Severity", 80);
            _output.Columns.Add("Message", 900);

            _center.Panel1.Controls.Add(_documentTabs);
            _center.Panel2.Controls.Add(_output);
            _right.Panel1.Controls.Add(_center);
            _right.Panel2.Controls.Add(_rightTabs);
            _outer.Panel1.Controls.Add(_leftTabs);
            _outer.Panel2.Controls.Add(_right);

            _status.Items.Add(_statusLabel);
            Controls.Add(_outer);
            Controls.Add(_status);
            Controls.Add(_menu);
            MainMenuStrip = _menu;

            foreach (TabControl tabs in new[] { _leftTabs, _rightTabs, _documentTabs })
            {
                TabControl owner = tabs;
                owner.SelectedIndexChanged += (s, e) => TabSelected(owner);
            }

            Load += (s, e) =>
            {
                _outer.SplitterDistance = 260;
                _center.SplitterDistance = Math.Max(100, _center.Height - 160);
                _right.SplitterDistance = Math.Max(100, _right.Width - 260);
            };
            FormClosing += (s, e) => { if (!UIEnvironment.RaiseExiting()) e.Cancel = true; };
            FormClosed += (s, e) =>
            {
                Application.Idle -= Application_Idle;
                Logger.MessageAdded -= Logger_MessageAdded;
                Logger.Cleared -= Logger_Cleared;
                UIEnvironment.RaiseExited();
            };
            Application.Idle += Application_Idle;
            Logger.MessageAdded += Logger_MessageAdded;
            Logger.Cleared += Logger_Cleared;
            foreach (LogMessage message in Logger.Messages)
                Logger_MessageAdded(message);
            _output.DoubleClick += (s, e) => (_output.SelectedItems.Count == 1 ? _output.SelectedItems[0].Tag as LogMessage : null)?.Activate();

            UIEnvironment.MainWindow = this;
            UIEnvironment.Host = this;
            foreach (Window w in UIEnvironment.Windows)
                WindowAdded(w, w is DocumentWindow ? DockStyle.Fill : DockStyle.Left);

            RegisterHostControls();
            BuildMenus();
        }

        private void Logger_Cleared(object sender, EventArgs e)
        {
            if (InvokeRequired)
                BeginInvoke(new Action(_output.Items.Clear));
            else
                _output.Items.Clear();
        }

        private void Application_Idle(object sender, EventArgs e)
        {
            UIEnvironment.RaiseIdle();
        }

        /// <summary>The windows, tabs and command bar controls the host itself defines, before any add-in loads.</summary>
        private static void RegisterHostControls()
        {
            AddToolWindow("ObjectBrowser", "Layout");
            AddToolWindow("ElementBrowser", "Paths and Targets");
            AddToolWindow("ModelingBrowser", "Modeling");
            AddToolWindow("GraphicBrowser", "Rendering");
            AddToolWindow("TagBrowser", "Tags");
            if (string.Equals(ConfigurationManager.AppSettings["EnableAgxPhysics"], "true", StringComparison.OrdinalIgnoreCase))
                AddToolWindow("PhysicsBrowser", "Physics");
            AddToolWindow("DocumentManager", "Documents");

            foreach (string tab in new[] { "Home", "Modeling", "Simulation", "Controller", "RAPID", "Program", "GraphicsView", "GraphicsEdit" })
            {
                if (UIEnvironment.RibbonTabs[tab] == null)
                    UIEnvironment.RibbonTabs.Add(new RibbonTab(tab, tab));
            }
            if (UIEnvironment.ActiveRibbonTab == null)
                UIEnvironment.ActiveRibbonTab = UIEnvironment.RibbonTabs["Home"];

            foreach (string combo in new[] { "ComboFreehandReference", "ActiveTaskCombo", "ActiveWorkObjectCombo", "ActiveToolCombo" })
                CommandBarComboBox.FromID(combo);

            // The import menus keep the provider galleries above their separator; the host's
            // own entries come after it.
            foreach (string id in new[] { "MenuComponents", "MenuGeometry" })
            {
                CommandBarPopup menu = CommandBarPopup.FromID(id);
                if (menu.Controls.Count == 0)
                    menu.Controls.Add(new CommandBarSeparator());
            }
            CommandBarGalleryPopup.FromID("LibGalleryABB");
            CommandBarGalleryPopup baseComponents = CommandBarGalleryPopup.FromID("LibGalleryBaseComponents");
            if (baseComponents.GalleryControls.Count == 0)
                baseComponents.GalleryControls.Add(new CommandBarSeparator());
        }

        private static void AddToolWindow(string id, string caption)
        {
            if (UIEnvironment.Windows[id] == null)
                UIEnvironment.Windows.Add(new ToolWindow(id, caption));
        }

        // ----- output window -----

        private void Logger_MessageAdded(LogMessage message)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => Logger_MessageAdded(message)));
                return;
            }
            var item = new ListViewItem(new[] { message.Time.ToString("HH:mm:ss"), message.Severity.ToString(), message.Text ?? string.Empty }) { Tag = message };
            if (message.Severity == LogMessageSeverity.Error)
                item.ForeColor = Color.DarkRed;
            else if (message.Severity == LogMessageSeverity.Warning)
                item.ForeColor = Color.DarkOrange;
            _output.Items.Add(item);
            item.EnsureVisible();
        }

        /// <summary>The lines of the output window, oldest first.</summary>
        public IEnumerable<string> OutputLines
        {
            get { return _output.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text + ": " + i.SubItems[2].Text).ToArray(); }
        }

        // ----- windows -----

        private TabControl OwnerFor(Window window, DockStyle dock)
        {
            if (window is DocumentWindow || dock == DockStyle.Fill)
                return _documentTabs;
            return dock == DockStyle.Right ? _rightTabs : _leftTabs;
        }

        void IUIHost.WindowAdded(Window window, DockStyle dock)
        {
            WindowAdded(window, dock);
        }

        private void WindowAdded(Window window, DockStyle dock)
        {
            if (_pages.ContainsKey(window))
                return;
            var page = new TabPage();
            _pages[window] = page;
            _owners[window] = OwnerFor(window, dock);
            UpdatePage(window);
        }

        public void WindowRemoved(Window window)
        {
            if (!_pages.TryGetValue(window, out TabPage page))
                return;
            TabControl owner = _owners[window];
            _pages.Remove(window);
            _owners.Remove(window);
            owner.TabPages.Remove(page);
            page.Controls.Clear();
            page.Dispose();
            UpdateRightPanel();
        }

        public void WindowChanged(Window window)
        {
            if (_pages.ContainsKey(window))
                UpdatePage(window);
        }

        public void ActivateWindow(Window window)
        {
            if (!_pages.TryGetValue(window, out TabPage page))
                return;
            UpdatePage(window);
            TabControl owner = _owners[window];
            if (owner.TabPages.Contains(page))
                owner.SelectedTab = page;
            TabSelected(owner);
        }

        private void UpdatePage(Window window)
        {
            TabPage page = _pages[window];
            TabControl owner = _owners[window];
            page.Text = window.Caption ?? window.Id ?? string.Empty;
            Control content = window.Control;
            if (page.Controls.Count != 1 || page.Controls[0] != content)
            {
                page.Controls.Clear();
                if (content != null)
                {
                    content.Dock = DockStyle.Fill;
                    page.Controls.Add(content);
                }
            }
            if (window.Visible && !owner.TabPages.Contains(page))
                owner.TabPages.Add(page);
            else if (!window.Visible && owner.TabPages.Contains(page))
                owner.TabPages.Remove(page);
            UpdateRightPanel();
            TabSelected(owner);
        }

        private void UpdateRightPanel()
        {
            _right.Panel2Collapsed = _rightTabs.TabPages.Count == 0;
        }

        private void TabSelected(TabControl owner)
        {
            foreach (var pair in _owners.Where(p => p.Value == owner).ToArray())
            {
                bool selected = owner.SelectedTab == _pages[pair.Key];
                pair.Key.IsActiveTab = selected;
                if (selected && owner == _documentTabs && pair.Key is DocumentWindow doc)
                    DocumentWindow.SetActive(doc);
            }
        }

        public void ShowOptions(string pageId)
        {
            using (var dlg = new OptionsDialog(pageId))
                dlg.ShowDialog(this);
        }

        public void StatusTextChanged(string text)
        {
            _statusLabel.Text = text;
            _status.Refresh();
        }

        public void ShowContextMenu(IList<CommandBarControl> controls, int x, int y)
        {
            var menu = new ContextMenuStrip();
            FillItems(menu.Items, controls);
            menu.Closed += (s, e) => BeginInvoke(new Action(menu.Dispose));
            menu.Show(new Point(x, y));
        }
    }
}
