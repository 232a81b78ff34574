/*
 * A no-op edit handler: every Can* check returns false and every action does nothing, so a
 * subclass overrides only the commands it supports and EditCommands passes over it for the rest.
 */
using System;
using System.Collections.Generic;

namespace ValleTia.GUISupport.Clipboard
{
    /// <summary>
    /// One link of the edit-command chain: EditCommands asks each registered handler in turn.
    /// </summary>
    public class DefaultEditHandler
    {
        public virtual bool CanCutSelectionAndMoveToClipboard(IEnumerable<object> objs) { return false; }
        public virtual bool CanCopySelectionAndMoveToClipboard(IEnumerable<object> objs) { return false; }
        public virtual bool CanPasteClipboardObjectsToSelectedNode(object obj) { return false; }
        public virtual bool CanDeleteSelection() { return false; }
        public virtual bool CanRename(object obj) { return false; }
        /// <summary>
        /// EditCommands calls an action only on a handler whose matching Can* check has just
        /// accepted the current selection; DeleteSelection gets no objects, so the handler must
        /// know what to delete.
        /// </summary>
        public virtual void CutSelectionAndMoveToClipboard(IEnumerable<object> objs) { }
        public virtual void CopySelectionAndMoveToClipboard(IEnumerable<object> objs) { }
        public virtual void PasteClipboardObjectsToSelectedNode(object obj) { }
        public virtual void DeleteSelection() { }
    }
}
