// Host stand-in: the host's WPF tree view framework (tree model, tree view, node images).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ABB.Robotics.RobotStudio.UI
{

    [Flags]
    public enum TreeImageOverlay
    {
        None = 0,
        Hidden = 1 << 0,
        Ucs = 1 << 1,
        FromLibrary = 1 << 2,
        HasClipPlane = 1 << 3,
        Protected = 1 << 4,
        Active = 1 << 5,
        Special = 1 << 6,
        Set = 1 << 7,
        NotSet = 1 << 8,
        Stopped = 1 << 9,
        Error = 1 << 10,
        Warning = 1 << 11,
        WorkobjectNotFound = 1 << 12,
        PathDependency = 1 << 13
    }

    /// <summary>What a drop on a node would do. None, Invalid, NotAllowed and NoFeedback refuse the drop.</summary>
    public enum DropTargetFeedback
    {
        None,
        Invalid,
        NotAllowed,
        NoFeedback,
        Allowed,
        Move,
        Copy,
        CopyToTarget,
        ReplaceExisting
    }

    /// <summary>A caption node that groups the nodes after it.</summary>
    public class TreeHeader
    {
        public TreeHeader(string text, object tag)
        {
            Text = text;
            Tag = tag;
        }

        public string Text { get; }
        public object Tag { get; }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// Node images by key: a square whose colour is computed from the key; each overlay adds its mark.
    /// </summary>
    public static class TreeImageHelper
    {
        private static readonly Dictionary<string, ImageSource> s_cache = new Dictionary<string, ImageSource>();

        public static ImageSource GetImage(string key, TreeImageOverlay overlay)
        {
            key = key ?? string.Empty;
            string cacheKey = key + "|" + (int)overlay;
            if (s_cache.TryGetValue(cacheKey, out ImageSource cached))
                return cached;

            var group = new DrawingGroup();
            int h = key.Aggregate(17, (a, c) => unchecked(a * 31 + c));
            var color = Color.FromRgb((byte)(64 + (h & 0x7F)), (byte)(64 + ((h >> 7) & 0x7F)), (byte)(64 + ((h >> 14) & 0x7F)));
            group.Children.Add(new GeometryDrawing(new SolidColorBrush(color), new Pen(Brushes.Black, 1), new RectangleGeometry(new Rect(1, 1, 14, 14))));
            int bit = 0;
            foreach (TreeImageOverlay flag in Enum.GetValues(typeof(TreeImageOverlay)))
            {
                if (flag == TreeImageOverlay.None || (overlay & flag) == 0)
                    continue;
                // One small mark per overlay, placed along the bottom and right edges.
                double x = bit < 4 ? bit * 4 : 12, y = bit < 4 ? 12 : (bit - 4) * 4 % 16;
                group.Children.Add(new GeometryDrawing(OverlayBrush(flag), null, new RectangleGeometry(new Rect(x, y, 4, 4))));
                bit++;
            }
            var image = new DrawingImage(group);
            image.Freeze();
            s_cache[cacheKey] = image;
            return image;
        }

        private static Brush OverlayBrush(TreeImageOverlay flag)
        {
            switch (flag)
            {
                case TreeImageOverlay.Error: return Brushes.Red;
                case TreeImageOverlay.Warning: return Brushes.Orange;
                case TreeImageOverlay.Active: return Brushes.LimeGreen;
                case TreeImageOverlay.Hidden: return Brushes.Gray;
                default: return Brushes.Blue;
            }
        }
    }

    /// <summary>
    /// The model a WpfTreeView shows: the tree asks it for children, texts, images and selection,
    /// and hands it drops and edits. The model tells its views what changed.
    /// </summary>
    public abstract class TreeModel
    {
        protected internal abstract IEnumerable<object> GetNodeChildren(object parent);
        protected internal virtual bool HasNodeChildren(object obj) { return GetNodeChildren(obj)?.Any() == true; }
        protected internal virtual object GetNodeParent(object obj) { return null; }
        protected internal virtual string GetNodeText(object obj) { return obj?.ToString(); }
        protected internal virtual string GetNodeToolTip(object obj) { return null; }
        protected internal virtual ImageSource GetNodeImage(object obj) { return null; }
        protected internal virtual FontWeight GetNodeFontWeight(object obj) { return obj is TreeHeader ? FontWeights.Bold : FontWeights.Normal; }
        protected internal virtual bool GetNodeIsCut(object obj) { return false; }
        protected internal virtual bool StartExpanded(object obj) { return false; }
        protected internal virtual bool IsNodeSelected(object obj) { return false; }
        protected internal virtual void SetNodeSelected(object obj, bool selected) { }
        protected internal virtual void ClearSelection() { }
        public virtual IEnumerable<object> GetSelectedObjects() { return Enumerable.Empty<object>(); }
        protected internal virtual void ContextMenu(int x, int y) { }
        protected internal virtual bool CanEditNodeText(object obj) { return false; }
        protected internal virtual string GetNodeEditText(object obj) { return GetNodeText(obj); }
        protected internal virtual void SetNodeText(object obj, string text) { }
        protected internal virtual DropTargetFeedback GetDropTargetFeedback(object target, IDataObject dataObj, bool copy) { return DropTargetFeedback.None; }
        protected internal virtual void Drop(object target, IDataObject dataObj, bool copy) { }
        protected internal virtual DropTargetFeedback GetDropTargetFeedback(object target, object[] draggedObjects, bool copy) { return DropTargetFeedback.None; }
        protected internal virtual void Drop(object target, object[] draggedObjects, bool copy) { }
        protected internal virtual bool ActivateObject(object obj) { return false; }

        /// <summary>Redraws the node of obj in every view; false when no view has built it.</summary>
        protected bool InvalidateNode(object obj)
        {
            return false;
        }

        /// <summary>Rebuilds the children of obj (null: the top level) where they are built.</summary>
        protected void InvalidateNodeChildren(object obj)
        {
        }

        /// <summary>Rebuilds the whole tree; keepExpanded keeps open nodes open.</summary>
        protected void Refresh(bool keepExpanded)
        {
        }

        /// <summary>Tells the views that obj was selected or deselected; bringIntoView scrolls to it.</summary>
        protected void OnSelectionStateChanged(object obj, bool bringIntoView)
        {
        }
    }

    /// <summary>A node as the tree view built it.</summary>
    public class WpfTreeNode
    {
        public object Object { get; }
        public WpfTreeNode Parent { get; }
    }

    /// <summary>The WPF tree a browser shows its TreeModel in; WPF does not run here, so it builds no nodes.</summary>
    public class WpfTreeView : TreeView
    {
        public TreeModel TreeModel { get; set; }

        /// <summary>The built nodes whose objects the model reports as selected.</summary>
        public IEnumerable<WpfTreeNode> GetSelectedNodes()
        {
            return Enumerable.Empty<WpfTreeNode>();
        }

        public void Refresh(bool keepExpanded)
        {
        }

        public void RenameSelectedNode()
        {
        }
    }
}
