/*
 * Connects the host's Cut, Copy, Paste, Delete and Rename command buttons to a static list of
 * DefaultEditHandler objects. The first AddHandler call subscribes to the buttons once. After
 * that, each UI update asks the handlers in registration order whether they accept the current
 * selection, and executing a command runs the action on the first handler that does. Paste and
 * Rename need exactly one selected object. Rename uses none of the handlers' actions and asks the
 * active window's object browser to do it, while delete runs inside an undo step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;

namespace ValleTia.GUISupport.Clipboard
{
    /// <summary>
    /// Binds the host's edit commands (cut, copy, paste, delete, rename) to a chain of edit
    /// handlers: a command is enabled when a handler accepts the current selection, and the
    /// first handler that accepts it carries it out.
    /// </summary>
    public static class EditCommands
    {
        /// <summary>
        /// The host command ids subscribed in Bind; the same strings are matched in FindHandler and
        /// in both event handlers.
        /// </summary>
        private static readonly string[] s_commandIds = { "EditCut", "EditCopy", "EditPaste", "EditDelete", "EditRename" };
        /// <summary>
        /// Asked in insertion order, so an earlier handler wins when several accept the same
        /// selection.
        /// </summary>
        private static readonly List<DefaultEditHandler> s_handlers = new List<DefaultEditHandler>();
        /// <summary>
        /// Set on the first Bind so the button events are subscribed only once, however many
        /// handlers are added.
        /// </summary>
        private static bool s_bound;

        public static void AddHandler(DefaultEditHandler handler)
        {
            if (!s_handlers.Contains(handler))
                s_handlers.Add(handler);
            Bind();
        }

        /// <summary>
        /// True when a handler, or the edit action registered for the object's type, allows
        /// renaming it.
        /// </summary>
        public static bool CanRename(object obj)
        {
            if (obj == null)
                return false;
            // A handler's CanRename is asked first; the edit action registered for the object's
            // type is only the fallback.
            if (s_handlers.Any(h => h.CanRename(obj)))
                return true;
            IEditRenameAction renameAction = ClipboardHandler.GetAction(obj) as IEditRenameAction;
            return renameAction != null && renameAction.CanRename(obj);
        }

        private static void Bind()
        {
            if (s_bound)
                return;
            s_bound = true;
            foreach (string id in s_commandIds)
            {
                CommandBarButton button = CommandBarButton.FromID(id);
                button.UpdateCommandUI += Command_UpdateCommandUI;
                button.ExecuteCommand += Command_ExecuteCommand;
            }
        }

        private static object[] SelectedObjects()
        {
            return Selection.SelectedObjects.Cast<object>().ToArray();
        }

        private static object PasteTarget()
        {
            object[] selected = SelectedObjects();
            // Exactly one selected object is the target; with none, or two or more, it is null,
            // which disables paste and rename.
            return selected.Length == 1 ? selected[0] : null;
        }

        private static IObjectBrowser ActiveBrowser()
        {
            Window window = Window.ActiveWindow;
            // Null when no window is active or its control is not an IObjectBrowser.
            return window != null ? window.Control as IObjectBrowser : null;
        }

        private static DefaultEditHandler FindHandler(string id)
        {
            object[] selected = SelectedObjects();
            switch (id)
            {
                case "EditCut":
                    return s_handlers.FirstOrDefault(h => h.CanCutSelectionAndMoveToClipboard(selected));
                case "EditCopy":
                    return s_handlers.FirstOrDefault(h => h.CanCopySelectionAndMoveToClipboard(selected));
                case "EditPaste":
                    object target = PasteTarget();
                    return target == null ? null : s_handlers.FirstOrDefault(h => h.CanPasteClipboardObjectsToSelectedNode(target));
                case "EditDelete":
                    // The delete check gets no selection; each handler judges it on its own state.
                    return s_handlers.FirstOrDefault(h => h.CanDeleteSelection());
                default:
                    return null;
            }
        }

        private static void Command_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            if (e.Id == "EditRename")
            {
                object target = PasteTarget();
                // Rename needs a single selection, an active object browser to perform it and
                // permission from CanRename.
                e.Enabled = target != null && ActiveBrowser() != null && CanRename(target);
            }
            else
            {
                e.Enabled = FindHandler(e.Id) != null;
            }
        }

        /// <summary>
        /// A delete is one undo step, rolled back when it fails part way.
        /// </summary>
        private static void DeleteSelection(DefaultEditHandler handler)
        {
            Project.UndoContext.BeginUndoStep("Delete");
            try
            {
                handler.DeleteSelection();
            }
            catch (Exception ex)
            {
                // A failing delete is cancelled with Rollback and logged, not rethrown;
                // EndUndoStep in finally closes the step on both paths.
                Project.UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
                Logger.AddMessage(new ExceptionLogMessage("Delete failed.", ex));
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
        }

        private static void Command_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            if (e.Id == "EditRename")
            {
                IObjectBrowser browser = ActiveBrowser();
                object target = PasteTarget();
                if (browser != null && target != null && CanRename(target))
                    browser.RenameSelectedObject();
                return;
            }

            // The handler is looked up again instead of reusing the UI update's answer, so a
            // changed selection or handler list is taken into account.
            DefaultEditHandler handler = FindHandler(e.Id);
            if (handler == null)
                return;

            object[] selected = SelectedObjects();
            switch (e.Id)
            {
                case "EditCut":
                    handler.CutSelectionAndMoveToClipboard(selected);
                    break;
                case "EditCopy":
                    handler.CopySelectionAndMoveToClipboard(selected);
                    break;
                case "EditPaste":
                    // PasteTarget is non-null here, because FindHandler returns a paste handler
                    // only for a single selected object.
                    handler.PasteClipboardObjectsToSelectedNode(PasteTarget());
                    break;
                case "EditDelete":
                    DeleteSelection(handler);
                    break;
            }
        }
    }
}
