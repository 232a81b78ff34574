// Host stand-in: types of the host application that the add-in uses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ABB.Robotics.RobotStudio.UI
{
    /// <summary>
    /// The model a WpfTreeView shows: the tree asks it for children, texts, images and selection,
    /// and hands it drops and edits.
    /// </summary>
    public abstract class TreeModel
    {
        protected abstract IEnumerable<object> GetNodeChildren(object parent);
        protected virtual bool HasNodeChildren(object obj) { return GetNodeChildren(obj).Any(); }
        protected virtual object GetNodeParent(object obj) { return null; }
        protected virtual string GetNodeText(object obj) { return obj?.ToString(); }
        protected virtual string GetNodeToolTip(object obj) { return null; }
        protected virtual System.Windows.Media.ImageSource GetNodeImage(object obj) { return null; }
        protected virtual System.Windows.FontWeight GetNodeFontWeight(object obj) { return System.Windows.FontWeights.Normal; }
        protected virtual bool GetNodeIsCut(object obj) { return false; }
        protected virtual bool StartExpanded(object obj) { return false; }
        protected virtual bool IsNodeSelected(object obj) { return false; }
        protected virtual void SetNodeSelected(object obj, bool selected) { }
        protected virtual void ClearSelection() { }
        public virtual IEnumerable<object> GetSelectedObjects() { return Enumerable.Empty<object>(); }
        protected virtual void ContextMenu(int x, int y) { }
        protected virtual bool CanEditNodeText(object obj) { return false; }
        protected virtual string GetNodeEditText(object obj) { return GetNodeText(obj); }
        protected virtual void SetNodeText(object obj, string text) { }
        protected virtual DropTargetFeedback GetDropTargetFeedback(object target, System.Windows.IDataObject dataObj, bool copy) { return default(DropTargetFeedback); }
        protected virtual void Drop(object target, System.Windows.IDataObject dataObj, bool copy) { }
        protected virtual DropTargetFeedback GetDropTargetFeedback(object target, object[] draggedObjects, bool copy) { return default(DropTargetFeedback); }
        protected virtual void Drop(object target, object[] draggedObjects, bool copy) { }
        protected virtual bool ActivateObject(object obj) { return false; }
    }
    public class WpfTreeView
    {
    }
    public class DropTargetFeedback
    {
    }
    public class TreeImageOverlay
    {
    }
    public static class NamespaceMarker { }
    public class TreeHeader
    {
    }
}
