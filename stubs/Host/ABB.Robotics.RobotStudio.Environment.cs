// Host stand-in: the host's user-interface environment (commands, menus, galleries, windows, tabs, option pages).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ABB.Robotics.RobotStudio.Environment
{

    /// <summary>
    /// Keeps the user-interface state in static registries that UIEnvironment exposes: command bar
    /// controls found or created by id, windows, ribbon tabs, context menus per selection type and
    /// option page types. Window changes, the status text, option requests and context menus are
    /// passed to an optional IUIHost, and these calls are skipped while no host is set. Event
    /// handlers are called one at a time, and one that throws is reported to the log while the rest
    /// still run. ExecuteCommand also gathers each handler's CompletionTask into one task. Setting
    /// a window's Control uses reflection to route the commands that control lists to the control
    /// of the active window or of a selected tab.
    /// </summary>
    public delegate void UpdateCommandUIEventHandler(object sender, UpdateCommandUIEventArgs e);
    public delegate void ExecuteCommandEventHandler(object sender, ExecuteCommandEventArgs e);

    public enum ExecuteCommandReason
    {
        User,
        Activator,
        Program
    }

    public enum CommandBarPopupEnableMode
    {
        /// <summary>Shown and enabled.</summary>
        Always,
        /// <summary>Shown and enabled (the popup belongs to the current context).</summary>
        AlwaysShow,
        /// <summary>Not shown.</summary>
        AlwaysHide,
        /// <summary>Shown, but disabled.</summary>
        Unavailable
    }

    public enum GalleryTextPosition
    {
        Bottom,
        Right
    }

    /// <summary>
    /// Raises host events one subscriber at a time: a subscriber that throws is logged and the
    /// next one still runs.
    /// </summary>
    internal static class HostEvents
    {
        /// <summary>Where caught exceptions are reported: the host log (the output window).</summary>
        internal static Action<string, Exception> ReportException = (context, ex) => Logger.AddMessage(new ExceptionLogMessage(context, ex));

        internal static void Raise(Delegate handlers, object sender, EventArgs e)
        {
            if (handlers == null)
                return;
            foreach (Delegate d in handlers.GetInvocationList())
            {
                try
                {
                    d.DynamicInvoke(sender, e);
                }
                catch (TargetInvocationException ex)
                {
                    Report(d, ex.InnerException ?? ex);
                }
                catch (Exception ex)
                {
                    Report(d, ex);
                }
            }
        }

        internal static void Report(Delegate d, Exception ex)
        {
            string where = d == null ? "handler" : d.Method.DeclaringType + "." + d.Method.Name;
            Report(where, ex);
        }

        internal static void Report(string context, Exception ex)
        {
            try
            {
                ReportException(context, ex);
            }
            catch (Exception inner)
            {
                Console.Error.WriteLine(context + ": " + ex + " / " + inner);
            }
        }
    }

    public class UpdateCommandUIEventArgs : EventArgs
    {
        public UpdateCommandUIEventArgs(string id, bool enabled, string caption)
        {
            Id = id;
            Enabled = enabled;
            Caption = caption;
        }

        public string Id { get; }
        public bool Enabled { get; set; }
        public bool Checked { get; set; }
        public string Caption { get; set; }
    }

    public class ExecuteCommandEventArgs : EventArgs
    {
        public ExecuteCommandEventArgs(string id, ExecuteCommandReason reason)
        {
            Id = id;
            Reason = reason;
        }

        public string Id { get; }
        public ExecuteCommandReason Reason { get; }

        /// <summary>A handler that goes on asynchronously hands its work here; the host waits for it and logs its failure.</summary>
        public Task CompletionTask { get; set; }
    }

    public class CommandGroupExecuteCommandEventArgs : EventArgs
    {
        public CommandGroupExecuteCommandEventArgs(string id, object tag)
        {
            Id = id;
            Tag = tag;
        }

        public string Id { get; }
        public object Tag { get; }
    }

    public class DisplayCommandGroupEventArgs : EventArgs
    {
        private readonly List<CommandGroupItem> _items = new List<CommandGroupItem>();

        public DisplayCommandGroupEventArgs(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public IList<CommandGroupItem> Items { get { return _items; } }

        public void AddItem(string caption, object tag, bool isChecked)
        {
            AddItem(caption, tag, null, isChecked);
        }

        public void AddItem(string caption, object tag, Image image, bool isChecked)
        {
            _items.Add(new CommandGroupItem(caption, tag, image, isChecked));
        }
    }

    /// <summary>One entry a button group shows, as its DisplayCommandGroup handlers added it.</summary>
    public class CommandGroupItem
    {
        public CommandGroupItem(string caption, object tag, Image image, bool isChecked)
        {
            Caption = caption;
            Tag = tag;
            Image = image;
            Checked = isChecked;
        }

        public string Caption { get; }
        public object Tag { get; }
        public Image Image { get; }
        public bool Checked { get; }
    }

    /// <summary>Base of every menu, ribbon and gallery item.</summary>
    public abstract class CommandBarControl
    {
        protected CommandBarControl(string id, string caption)
        {
            Id = string.IsNullOrEmpty(id) ? null : id;
            Caption = caption ?? id;
        }

        public string Id { get; }
        public string Caption { get; set; }
        public Image Image { get; set; }
        public string HelpText { get; set; }
        public object Tag { get; set; }

        public override string ToString()
        {
            return Caption ?? Id ?? GetType().Name;
        }

        /// <summary>The registered control of type T with this id, created and registered when there is none; null for no id.</summary>
        internal static T FromID<T>(string id, Func<T> create) where T : CommandBarControl
        {
            if (string.IsNullOrEmpty(id))
                return null;
            CommandBarControl existing = UIEnvironment.CommandBarControls[id];
            if (existing != null)
                return existing as T;
            T created = create();
            UIEnvironment.CommandBarControls.Add(created);
            return created;
        }
    }

    /// <summary>A list of command bar controls; the registry of all controls is one, found by id.</summary>
    public class CommandBarControlCollection : Collection<CommandBarControl>
    {
        public CommandBarControl this[string id]
        {
            get { return id == null ? null : this.FirstOrDefault(c => c.Id == id); }
        }
    }

    public class CommandBarButton : CommandBarControl
    {
        public CommandBarButton(string id, string caption)
            : base(id, caption)
        {
        }

        public static CommandBarButton FromID(string id)
        {
            return FromID(id, () => new CommandBarButton(id, id));
        }

        public bool DefaultEnabled { get; set; }

        public event UpdateCommandUIEventHandler UpdateCommandUI;
        public event ExecuteCommandEventHandler ExecuteCommand;

        public bool HasExecuteHandler { get { return ExecuteCommand != null; } }

        /// <summary>Asks the UpdateCommandUI handlers for the state; with none, the default state holds.</summary>
        public UpdateCommandUIEventArgs QueryState()
        {
            var e = new UpdateCommandUIEventArgs(Id, DefaultEnabled, Caption);
            HostEvents.Raise(UpdateCommandUI, this, e);
            return e;
        }

        /// <summary>Runs the command when it is enabled.</summary>
        public void Execute()
        {
            if (QueryState().Enabled)
                Raise(ExecuteCommandReason.Program);
        }

        /// <summary>Raises ExecuteCommand; the returned task ends when every handler's completion task has.</summary>
        public Task Raise(ExecuteCommandReason reason)
        {
            var e = new ExecuteCommandEventArgs(Id, reason);
            var tasks = new List<Task>();
            ExecuteCommandEventHandler handlers = ExecuteCommand;
            if (handlers == null)
                return Task.CompletedTask;
            foreach (ExecuteCommandEventHandler h in handlers.GetInvocationList())
            {
                e.CompletionTask = null;
                try
                {
                    h(this, e);
                }
                catch (Exception ex)
                {
                    HostEvents.Report(h, ex);
                }
                if (e.CompletionTask != null)
                    tasks.Add(Observe(e.CompletionTask, h));
            }
            return tasks.Count == 0 ? Task.CompletedTask : Task.WhenAll(tasks);
        }

        private static async Task Observe(Task task, Delegate handler)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                HostEvents.Report(handler, ex);
            }
        }
    }

    public class CommandBarButtonGroup : CommandBarControl
    {
        public CommandBarButtonGroup(string id, string caption)
            : base(id, caption)
        {
        }

        public static CommandBarButtonGroup FromID(string id)
        {
            return FromID(id, () => new CommandBarButtonGroup(id, id));
        }

        public event EventHandler<CommandGroupExecuteCommandEventArgs> ExecuteCommand;
        public event EventHandler<DisplayCommandGroupEventArgs> DisplayCommandGroup;

        public bool HasExecuteHandler { get { return ExecuteCommand != null; } }

        /// <summary>The items the DisplayCommandGroup handlers list now.</summary>
        public IList<CommandGroupItem> GetItems()
        {
            var e = new DisplayCommandGroupEventArgs(Id);
            HostEvents.Raise(DisplayCommandGroup, this, e);
            return e.Items;
        }

        public void Raise(object tag)
        {
            HostEvents.Raise(ExecuteCommand, this, new CommandGroupExecuteCommandEventArgs(Id, tag));
        }
    }

    public class CommandBarPopup : CommandBarControl
    {
        private readonly CommandBarControlCollection _controls = new CommandBarControlCollection();

        public CommandBarPopup(string id, string caption)
            : base(id, caption)
        {
        }

        public static CommandBarPopup FromID(string id)
        {
            return FromID(id, () => new CommandBarPopup(id, id));
        }

        public CommandBarPopupEnableMode Enabled { get; set; } = CommandBarPopupEnableMode.Always;

        public CommandBarControlCollection Controls { get { return _controls; } }

        public event EventHandler UpdateContent;

        /// <summary>Raised by the host each time the popup opens, so handlers can fill it.</summary>
        public void RaiseUpdateContent()
        {
            HostEvents.Raise(UpdateContent, this, EventArgs.Empty);
        }
    }

    public class CommandBarGalleryPopup : CommandBarPopup
    {
        private readonly CommandBarControlCollection _galleryControls = new CommandBarControlCollection();

        public CommandBarGalleryPopup(string id, string caption)
            : base(id, caption)
        {
        }

        public static new CommandBarGalleryPopup FromID(string id)
        {
            return FromID(id, () => new CommandBarGalleryPopup(id, id));
        }

        /// <summary>The gallery items; Controls holds the menu items shown below the gallery.</summary>
        public CommandBarControlCollection GalleryControls { get { return _galleryControls; } }

        public Size GalleryItemSize { get; set; } = new Size(64, 64);
        public int NumberOfColumns { get; set; } = 1;
        public GalleryTextPosition GalleryTextPosition { get; set; } = GalleryTextPosition.Right;
    }

    public class CommandBarContextPopup : CommandBarPopup
    {
        public CommandBarContextPopup(string id, string caption)
            : base(id, caption)
        {
        }

        /// <summary>The command a double-click on an object of this menu's selection type runs.</summary>
        public CommandBarButton DefaultButton { get; set; }
    }

    public class CommandBarSeparator : CommandBarControl
    {
        public CommandBarSeparator()
            : base(null, null)
        {
        }
    }

    public class CommandBarHeader : CommandBarControl
    {
        public CommandBarHeader(string caption)
            : base(null, caption)
        {
        }
    }

    public class CommandBarComboBoxItem
    {
        public CommandBarComboBoxItem(CommandBarButton button)
        {
            Button = button;
        }

        public CommandBarButton Button { get; }

        public override string ToString()
        {
            return Button == null ? string.Empty : Button.Caption;
        }
    }

    public class CommandBarComboBox : CommandBarControl
    {
        private readonly List<CommandBarComboBoxItem> _items = new List<CommandBarComboBoxItem>();

        public CommandBarComboBox(string id, string caption)
            : base(id, caption)
        {
        }

        public static CommandBarComboBox FromID(string id)
        {
            return FromID(id, () => new CommandBarComboBox(id, id));
        }

        public bool Enabled { get; set; } = true;

        public IList<CommandBarComboBoxItem> Items { get { return _items; } }
    }

    public class RibbonTab
    {
        public RibbonTab(string id, string caption)
        {
            Id = id;
            Caption = caption ?? id;
        }

        public string Id { get; }
        public string Caption { get; set; }

        public override string ToString()
        {
            return Caption;
        }
    }

    public class RibbonTabCollection : Collection<RibbonTab>
    {
        public RibbonTab this[string id]
        {
            get { return this.FirstOrDefault(t => t.Id == id); }
        }
    }

    /// <summary>Tabs shown while the selection is of one kind.</summary>
    public class RibbonContextTabGroup
    {
        private static readonly List<RibbonContextTabGroup> s_groups = new List<RibbonContextTabGroup>();
        private readonly RibbonTabCollection _tabs = new RibbonTabCollection();

        public RibbonContextTabGroup(object selectionType)
        {
            SelectionType = selectionType;
            s_groups.Add(this);
        }

        public object SelectionType { get; }
        public RibbonTabCollection RibbonTabs { get { return _tabs; } }

        public static RibbonContextTabGroup FromSelectionType(object selectionType)
        {
            if (selectionType == null)
                return null;
            return s_groups.FirstOrDefault(g => Equals(g.SelectionType, selectionType));
        }
    }

    public interface IOptionsPage
    {
        string Id { get; }
        string Caption { get; }
        string Description { get; }
        string GroupCaption { get; }
        Control PageControl { get; }
        bool Modified { get; }
        void Apply();
        void Reset();
        void SetDefault();
        bool HasErrors();
    }

    /// <summary>The option page types, in the order added; the Options dialog creates one of each.</summary>
    public class OptionsPageCollection : IEnumerable<Type>
    {
        private readonly List<Type> _types = new List<Type>();

        public void Add(Type pageType)
        {
            if (pageType == null)
                throw new ArgumentNullException(nameof(pageType));
            if (!typeof(IOptionsPage).IsAssignableFrom(pageType))
                throw new ArgumentException(pageType + " is not an options page.", nameof(pageType));
            if (!_types.Contains(pageType))
                _types.Add(pageType);
        }

        public bool Remove(Type pageType)
        {
            return _types.Remove(pageType);
        }

        public int Count { get { return _types.Count; } }

        public IEnumerator<Type> GetEnumerator()
        {
            return _types.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ApplicationMenu
    {
        private readonly OptionsPageCollection _pages = new OptionsPageCollection();

        public OptionsPageCollection OptionsPages { get { return _pages; } }

        /// <summary>Opens the Options dialog at the page with this id.</summary>
        public void LaunchOptionsPage(string id)
        {
            UIEnvironment.Host?.ShowOptions(id);
        }
    }

    public class StatusBar
    {
        private string _text = string.Empty;

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value ?? string.Empty;
                UIEnvironment.Host?.StatusTextChanged(_text);
            }
        }
    }

    /// <summary>What the main window does for the environment; the host's main window implements it.</summary>
    internal interface IUIHost
    {
        void WindowAdded(Window window, DockStyle dock);
        void WindowRemoved(Window window);
        void WindowChanged(Window window);
        void ActivateWindow(Window window);
        void ShowOptions(string pageId);
        void StatusTextChanged(string text);
        void ShowContextMenu(IList<CommandBarControl> controls, int x, int y);
    }

    public class Window
    {
        private Control _control;
        private bool _visible = true;
        private static Window s_activeWindow;

        public Window(string id, string caption)
        {
            Id = id;
            Caption = caption ?? id;
        }

        public Window()
            : this(null, null)
        {
        }

        public string Id { get; }
        public string Caption { get; set; }
        public object Tag { get; set; }
        public bool AutoHide { get; set; }
        public bool VisibleLocked { get; set; }

        public Control Control
        {
            get { return _control; }
            set
            {
                _control = value;
                BrowserCommands.Register(value);
                Changed();
            }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible == value)
                    return;
                _visible = value;
                Changed();
            }
        }

        /// <summary>True when this window is the selected tab of its dock area; setting it brings the window forward.</summary>
        public bool ActiveTab
        {
            get { return IsActiveTab; }
            set
            {
                if (value)
                {
                    Visible = true;
                    IsActiveTab = true;
                    if (UIEnvironment.Windows.Contains(this))
                        UIEnvironment.Host?.ActivateWindow(this);
                }
            }
        }

        internal bool IsActiveTab { get; set; }

        public event EventHandler Closed;

        public static Window ActiveWindow
        {
            get { return s_activeWindow; }
            set
            {
                s_activeWindow = value;
                if (value == null)
                    return;
                value.ActiveTab = true;
                if (value is DocumentWindow doc)
                    DocumentWindow.SetActive(doc);
            }
        }

        /// <summary>Closes the window; false when it stays open.</summary>
        public virtual bool Close()
        {
            if (s_activeWindow == this)
                s_activeWindow = null;
            UIEnvironment.Windows.Remove(this);
            HostEvents.Raise(Closed, this, EventArgs.Empty);
            return true;
        }

        internal static void ClearActive(Window window)
        {
            if (s_activeWindow == window)
                s_activeWindow = null;
        }

        private void Changed()
        {
            if (UIEnvironment.Windows.Contains(this))
                UIEnvironment.Host?.WindowChanged(this);
        }

        public override string ToString()
        {
            return Caption ?? Id ?? GetType().Name;
        }
    }

    /// <summary>
    /// Routes the commands a window's control subscribes to (a control with public
    /// GetSubscribedCommands(), OnUpdateCommand(UpdateCommandUIEventArgs) and
    /// OnExecuteCommand(ExecuteCommandEventArgs)) to the control of the active window, or else of the
    /// first window showing as the selected tab.
    /// </summary>
    internal static class BrowserCommands
    {
        private static readonly HashSet<string> s_routed = new HashSet<string>();

        internal static void Register(Control control)
        {
            string[] ids = Subscribed(control);
            if (ids == null)
                return;
            foreach (string id in ids.Where(i => !string.IsNullOrEmpty(i) && s_routed.Add(i)))
            {
                CommandBarButton btn = CommandBarButton.FromID(id);
                if (btn == null)
                    continue;
                btn.UpdateCommandUI += (s, e) => Call(Target(e.Id), "OnUpdateCommand", e);
                btn.ExecuteCommand += (s, e) => Call(Target(e.Id), "OnExecuteCommand", e);
            }
        }

        private static string[] Subscribed(Control control)
        {
            MethodInfo m = control?.GetType().GetMethod("GetSubscribedCommands", Type.EmptyTypes);
            return m != null && m.ReturnType == typeof(string[]) ? (string[])m.Invoke(control, null) : null;
        }

        private static Control Target(string id)
        {
            Func<Window, bool> subscribes = w => w != null && w.Visible && (Subscribed(w.Control)?.Contains(id) ?? false);
            Window active = Window.ActiveWindow;
            if (subscribes(active))
                return active.Control;
            return UIEnvironment.Windows.FirstOrDefault(w => w.ActiveTab && subscribes(w))?.Control;
        }

        private static void Call(Control control, string method, EventArgs e)
        {
            MethodInfo m = control?.GetType().GetMethod(method, new[] { e.GetType() });
            if (m == null)
                return;
            try
            {
                m.Invoke(control, new object[] { e });
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException ?? ex;
            }
        }
    }

    public class ToolWindow : Window
    {
        public ToolWindow(string id, string caption)
            : base(id, caption)
        {
        }

        public ToolWindow()
        {
        }

        public virtual string HelpId { get { return null; } }
    }

    public class DocumentWindow : Window
    {
        private static DocumentWindow s_active;

        public DocumentWindow(string id, string caption)
            : base(id, caption)
        {
        }

        public DocumentWindow()
        {
        }

        public static DocumentWindow ActiveDocumentWindow
        {
            get { return s_active; }
            set
            {
                if (value == null)
                {
                    s_active = null;
                    return;
                }
                Window.ActiveWindow = value;
            }
        }

        internal static void SetActive(DocumentWindow window)
        {
            s_active = window;
        }

        public override bool Close()
        {
            bool closed = base.Close();
            if (closed && s_active == this)
                s_active = UIEnvironment.Windows.OfType<DocumentWindow>().LastOrDefault();
            return closed;
        }
    }

    public class WindowCollection : IEnumerable<Window>
    {
        private readonly List<Window> _windows = new List<Window>();

        public Window this[string id]
        {
            get { return _windows.FirstOrDefault(w => w.Id != null && w.Id == id); }
        }

        public int Count { get { return _windows.Count; } }

        public bool Contains(Window window)
        {
            return _windows.Contains(window);
        }

        /// <summary>Adds a window: a document window among the documents and makes it active, a tool window docked left.</summary>
        public void Add(Window window)
        {
            AddDockedOrTabbed(window, DockStyle.Left);
        }

        public void AddDockedOrTabbed(Window window, DockStyle dock)
        {
            if (window == null)
                throw new ArgumentNullException(nameof(window));
            if (_windows.Contains(window))
                return;
            _windows.Add(window);
            UIEnvironment.Host?.WindowAdded(window, window is DocumentWindow ? DockStyle.Fill : dock);
            if (window is DocumentWindow doc)
                DocumentWindow.ActiveDocumentWindow = doc;
        }

        public bool Remove(Window window)
        {
            if (!_windows.Remove(window))
                return false;
            Window.ClearActive(window);
            UIEnvironment.Host?.WindowRemoved(window);
            return true;
        }

        public IEnumerable<Window> FindWindows(Func<Window, bool> predicate)
        {
            return _windows.Where(predicate).ToArray();
        }

        public IEnumerator<Window> GetEnumerator()
        {
            return _windows.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static class UIEnvironment
    {
        private static readonly CommandBarControlCollection s_controls = new CommandBarControlCollection();
        private static readonly WindowCollection s_windows = new WindowCollection();
        private static readonly RibbonTabCollection s_tabs = new RibbonTabCollection();
        private static readonly ApplicationMenu s_appMenu = new ApplicationMenu();
        private static readonly StatusBar s_statusBar = new StatusBar();
        private static readonly Dictionary<object, CommandBarContextPopup> s_contextMenus = new Dictionary<object, CommandBarContextPopup>();
        private static RibbonTab s_activeTab;

        internal static IUIHost Host { get; set; }

        public static Form MainWindow { get; internal set; }

        public static WindowCollection Windows { get { return s_windows; } }

        /// <summary>Every control registered by id.</summary>
        public static CommandBarControlCollection CommandBarControls { get { return s_controls; } }

        public static RibbonTabCollection RibbonTabs { get { return s_tabs; } }

        public static RibbonTab ActiveRibbonTab
        {
            get { return s_activeTab; }
            set
            {
                if (s_activeTab == value)
                    return;
                s_activeTab = value;
                HostEvents.Raise(ActiveRibbonTabChanged, null, EventArgs.Empty);
            }
        }

        public static event EventHandler ActiveRibbonTabChanged;

        /// <summary>The kind of the current selection: the type of the selected objects when they share one, else null.</summary>
        public static object RibbonSelectionType
        {
            get
            {
                var types = Selection.SelectedObjects.Select(o => o.GetType()).Distinct().Take(2).ToList();
                return types.Count == 1 ? types[0] : null;
            }
        }

        public static ApplicationMenu ApplicationMenu { get { return s_appMenu; } }

        public static StatusBar StatusBar { get { return s_statusBar; } }

        public static bool ShowScreenTips { get; set; } = true;

        public static bool BackstageVisible { get; set; }

        public static event EventHandler Idle;
        public static event CancelEventHandler Exiting;
        public static event EventHandler Exited;

        /// <summary>The context menu registered for a selection type, or null.</summary>
        public static CommandBarContextPopup GetContextMenu(object selectionType)
        {
            if (selectionType == null)
                return null;
            s_contextMenus.TryGetValue(selectionType, out CommandBarContextPopup popup);
            return popup;
        }

        internal static void RegisterContextMenu(object selectionType, CommandBarContextPopup popup)
        {
            s_contextMenus[selectionType] = popup;
        }

        /// <summary>Shows the commands the context menus of all the selection types have in common.</summary>
        public static void ShowContextMenu(object[] selectionTypes, int x, int y)
        {
            if (selectionTypes == null || selectionTypes.Length == 0)
                return;
            List<CommandBarControl> common = null;
            foreach (object t in selectionTypes.Distinct())
            {
                CommandBarContextPopup popup = GetContextMenu(t);
                var controls = popup == null ? new List<CommandBarControl>() : popup.Controls.ToList();
                common = common == null ? controls : common.Where(c => c is CommandBarSeparator || controls.Contains(c)).ToList();
            }
            if (common != null && common.Any(c => !(c is CommandBarSeparator)))
                Host?.ShowContextMenu(common, x, y);
        }

        internal static void RaiseIdle()
        {
            HostEvents.Raise(Idle, null, EventArgs.Empty);
        }

        /// <summary>Asks the Exiting handlers; false when one cancels.</summary>
        internal static bool RaiseExiting()
        {
            var e = new CancelEventArgs();
            HostEvents.Raise(Exiting, null, e);
            return !e.Cancel;
        }

        internal static void RaiseExited()
        {
            HostEvents.Raise(Exited, null, EventArgs.Empty);
        }
    }
}
