// Host stand-in: the main window's menus, built from the registered commands, popups and galleries.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;

namespace Host
{
    public partial class MainWindow
    {
        private const string EmptyText = "(empty)";

        /// <summary>
        /// This stub lists the registered commands, popups, ribbon tabs and windows as drop-down
        /// menus on a plain menu bar, unlike RobotStudio, whose main window places its commands on
        /// ribbon tabs.
        /// </summary>
        private void BuildMenus()
        {
            var file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add(new ToolStripMenuItem("&New Station...", null, (s, e) => ShowNewStationDialog()));
            file.DropDownItems.Add(new ToolStripMenuItem("&Options...", null, (s, e) => ShowOptions(null)));
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add(new ToolStripMenuItem("E&xit", null, (s, e) => Close()));

            var edit = new ToolStripMenuItem("&Edit");
            var undo = new ToolStripMenuItem("&Undo", null, (s, e) => Project.UndoContext.Undo());
            var redo = new ToolStripMenuItem("&Redo", null, (s, e) => Project.UndoContext.Redo());
            edit.DropDownItems.Add(undo);
            edit.DropDownItems.Add(redo);
            edit.DropDownOpening += (s, e) =>
            {
                undo.Enabled = Project.UndoContext.CanUndo;
                redo.Enabled = Project.UndoContext.CanRedo;
            };

            _menu.Items.Add(file);
            _menu.Items.Add(edit);
            _menu.Items.Add(LazyMenu("&Commands", FillCommands));
            _menu.Items.Add(LazyMenu("&Menus", FillPopups));
            _menu.Items.Add(LazyMenu("&Tabs", FillTabs));
            _menu.Items.Add(LazyMenu("&Windows", FillWindows));
        }

        /// <summary>A menu whose items are made anew each time it opens.</summary>
        private static ToolStripMenuItem LazyMenu(string text, Action<ToolStripItemCollection> fill)
        {
            var menu = new ToolStripMenuItem(text);
            menu.DropDownItems.Add(new ToolStripMenuItem(EmptyText) { Enabled = false });
            menu.DropDownOpening += (s, e) =>
            {
                menu.DropDownItems.Clear();
                try
                {
                    fill(menu.DropDownItems);
                }
                catch (Exception ex)
                {
                    HostEvents.Report(text.Replace("&", string.Empty) + " menu", ex);
                }
                if (menu.DropDownItems.Count == 0)
                    menu.DropDownItems.Add(new ToolStripMenuItem(EmptyText) { Enabled = false });
                UpdateItems(menu.DropDownItems);
            };
            return menu;
        }

        /// <summary>The group a command is listed under: the first word of its id ("FileImportGeometry" is under "File").</summary>
        private static string GroupOf(string id)
        {
            int end = 1;
            while (end < id.Length && !char.IsUpper(id[end]) && id[end] != '_')
                end++;
            return id.Substring(0, end);
        }

        /// <summary>Every registered command that has an ExecuteCommand handler, grouped by the first word of its id.</summary>
        private static void FillCommands(ToolStripItemCollection items)
        {
            var buttons = UIEnvironment.CommandBarControls.OfType<CommandBarButton>().Where(b => b.HasExecuteHandler).ToList();
            foreach (var group in buttons.GroupBy(b => GroupOf(b.Id)).OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase))
            {
                if (group.Count() == 1)
                {
                    items.Add(CreateItem(group.First()));
                    continue;
                }
                var sub = new ToolStripMenuItem(group.Key);
                foreach (CommandBarButton b in group.OrderBy(b => b.Id, StringComparer.OrdinalIgnoreCase))
                    sub.DropDownItems.Add(CreateItem(b));
                sub.DropDownOpening += (s, e) => UpdateItems(sub.DropDownItems);
                items.Add(sub);
            }
        }

        /// <summary>The registered popups, galleries, command lists and combo boxes.</summary>
        private static void FillPopups(ToolStripItemCollection items)
        {
            var controls = UIEnvironment.CommandBarControls
                .Where(c => c is CommandBarPopup || c is CommandBarComboBox || (c is CommandBarButtonGroup g && g.HasExecuteHandler))
                .OrderBy(c => c.Id, StringComparer.OrdinalIgnoreCase);
            foreach (CommandBarControl c in controls)
                items.Add(CreateItem(c));
        }

        private static void FillTabs(ToolStripItemCollection items)
        {
            foreach (RibbonTab tab in UIEnvironment.RibbonTabs)
            {
                RibbonTab t = tab;
                items.Add(new ToolStripMenuItem(t.Caption, null, (s, e) => UIEnvironment.ActiveRibbonTab = t) { Checked = UIEnvironment.ActiveRibbonTab == t });
            }
        }

        private static void FillWindows(ToolStripItemCollection items)
        {
            foreach (Window w in UIEnvironment.Windows)
            {
                Window window = w;
                items.Add(new ToolStripMenuItem(window.Caption ?? window.Id, null, (s, e) =>
                {
                    if (window.Visible && window.ActiveTab)
                        window.Visible = false;
                    else
                        Window.ActiveWindow = window;
                })
                { Checked = window.Visible });
            }
        }

        /// <summary>Adds the menu items of the controls, in order.</summary>
        private static void FillItems(ToolStripItemCollection items, IEnumerable<CommandBarControl> controls)
        {
            foreach (CommandBarControl c in controls)
            {
                ToolStripItem item = CreateItem(c);
                if (item != null)
                    items.Add(item);
            }
            // A separator at either end or twice in a row shows nothing useful.
            while (items.Count > 0 && items[items.Count - 1] is ToolStripSeparator)
                items.RemoveAt(items.Count - 1);
            while (items.Count > 0 && items[0] is ToolStripSeparator)
                items.RemoveAt(0);
            UpdateItems(items);
        }

        private static ToolStripItem CreateItem(CommandBarControl control)
        {
            switch (control)
            {
                case CommandBarSeparator _:
                    return new ToolStripSeparator();
                case CommandBarHeader header:
                    return new ToolStripMenuItem(header.Caption) { Enabled = false, Font = new Font(SystemFonts.MenuFont, FontStyle.Bold) };
                case CommandBarButton button:
                    {
                        var item = new ToolStripMenuItem(button.Caption ?? button.Id, button.Image) { Tag = button, ToolTipText = button.HelpText };
                        item.Click += (s, e) => button.Raise(ExecuteCommandReason.User);
                        return item;
                    }
                case CommandBarButtonGroup group:
                    {
                        var item = new ToolStripMenuItem(group.Caption ?? group.Id) { Tag = group };
                        item.DropDownItems.Add(new ToolStripMenuItem(EmptyText) { Enabled = false });
                        item.DropDownOpening += (s, e) =>
                        {
                            item.DropDownItems.Clear();
                            foreach (CommandGroupItem gi in group.GetItems())
                            {
                                CommandGroupItem entry = gi;
                                item.DropDownItems.Add(new ToolStripMenuItem(entry.Caption, entry.Image, (s2, e2) => group.Raise(entry.Tag)) { Checked = entry.Checked });
                            }
                            if (item.DropDownItems.Count == 0)
                                item.DropDownItems.Add(new ToolStripMenuItem(EmptyText) { Enabled = false });
                        };
                        return item;
                    }
                case CommandBarComboBox combo:
                    {
                        var item = new ToolStripMenuItem(combo.Caption ?? combo.Id) { Tag = combo };
                        item.DropDownItems.Add(new ToolStripMenuItem(EmptyText) { Enabled = false });
                        item.DropDownOpening += (s, e) =>
                        {
                            item.DropDownItems.Clear();
                            FillItems(item.DropDownItems, combo.Items.Where(i => i.Button != null).Select(i => (CommandBarControl)i.Button));
                            if (item.DropDownItems.Count == 0)
                                item.DropDownItems.Add(new ToolStripMenuItem(EmptyText) { Enabled = false });
                        };
                        return item;
                    }
                case CommandBarPopup popup:
                    {
                        var item = new ToolStripMenuItem(popup.Caption ?? popup.Id, popup.Image) { Tag = popup, ToolTipText = popup.HelpText };
                        item.DropDownItems.Add(new ToolStripMenuItem(EmptyText) { Enabled = false });
                        item.DropDownOpening += (s, e) =>
                        {
                            item.DropDownItems.Clear();
                            popup.RaiseUpdateContent();
                            var content = new List<CommandBarControl>();
                            if (popup is CommandBarGalleryPopup gallery)
                            {
                                content.AddRange(gallery.GalleryControls);
                                if (gallery.GalleryControls.Count > 0 && popup.Controls.Count > 0)
                                    content.Add(new CommandBarSeparator());
                            }
                            content.AddRange(popup.Controls);
                            FillItems(item.DropDownItems, content);
                            if (item.DropDownItems.Count == 0)
                                item.DropDownItems.Add(new ToolStripMenuItem(EmptyText) { Enabled = false });
                        };
                        return item;
                    }
                default:
                    return new ToolStripMenuItem(control.Caption ?? control.Id) { Enabled = false };
            }
        }

        /// <summary>Asks each command for its state (UpdateCommandUI) as its menu opens.</summary>
        private static void UpdateItems(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                switch (item.Tag)
                {
                    case CommandBarButton button:
                        {
                            UpdateCommandUIEventArgs state = button.QueryState();
                            item.Enabled = state.Enabled;
                            if (!string.IsNullOrEmpty(state.Caption))
                                item.Text = state.Caption;
                            ((ToolStripMenuItem)item).Checked = state.Checked;
                            break;
                        }
                    case CommandBarPopup popup:
                        item.Visible = popup.Enabled != CommandBarPopupEnableMode.AlwaysHide;
                        item.Enabled = popup.Enabled == CommandBarPopupEnableMode.Always || popup.Enabled == CommandBarPopupEnableMode.AlwaysShow;
                        break;
                    case CommandBarComboBox combo:
                        item.Enabled = combo.Enabled;
                        break;
                }
            }
        }
    }
}
