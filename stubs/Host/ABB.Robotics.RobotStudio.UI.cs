// Host stand-in: the host's WPF tree view framework (tree model, tree view, node images).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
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
    /// Node images by key: an image registered under the key, else a square whose colour is
    /// computed from the key; each overlay adds its mark.
    /// </summary>
    public static class TreeImageHelper
    {
        private static readonly Dictionary<string, ImageSource> s_registered = new Dictionary<string, ImageSource>();
        private static readonly Dictionary<string, ImageSource> s_cache = new Dictionary<string, ImageSource>();

        public static void RegisterImage(string key, ImageSource image)
        {
            s_registered[key] = image;
            s_cache.Clear();
        }

        public static ImageSource GetImage(string key, TreeImageOverlay overlay)
        {
            key = key ?? string.Empty;
            string cacheKey = key + "|" + (int)overlay;
            if (s_cache.TryGetValue(cacheKey, out ImageSource cached))
                return cached;

            var group = new DrawingGroup();
            if (s_registered.TryGetValue(key, out ImageSource baseImage))
            {
                group.Children.Add(new ImageDrawing(baseImage, new Rect(0, 0, 16, 16)));
            }
            else
            {
                int h = key.Aggregate(17, (a, c) => unchecked(a * 31 + c));
                var color = Color.FromRgb((byte)(64 + (h & 0x7F)), (byte)(64 + ((h >> 7) & 0x7F)), (byte)(64 + ((h >> 14) & 0x7F)));
                group.Children.Add(new GeometryDrawing(new SolidColorBrush(color), new Pen(Brushes.Black, 1), new RectangleGeometry(new Rect(1, 1, 14, 14))));
            }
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
        private readonly List<WpfTreeView> _views = new List<WpfTreeView>();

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
            bool found = false;
            foreach (WpfTreeView v in _views.ToArray())
                found |= v.InvalidateNode(obj);
            return found;
        }

        /// <summary>Rebuilds the children of obj (null: the top level) where they are built.</summary>
        protected void InvalidateNodeChildren(object obj)
        {
            foreach (WpfTreeView v in _views.ToArray())
                v.InvalidateNodeChildren(obj);
        }

        /// <summary>Rebuilds the whole tree; keepExpanded keeps open nodes open.</summary>
        protected void Refresh(bool keepExpanded)
        {
            foreach (WpfTreeView v in _views.ToArray())
                v.Refresh(keepExpanded);
        }

        /// <summary>Tells the views that obj was selected or deselected; bringIntoView scrolls to it.</summary>
        protected void OnSelectionStateChanged(object obj, bool bringIntoView)
        {
            foreach (WpfTreeView v in _views.ToArray())
                v.UpdateSelection(obj, bringIntoView);
        }

        internal void Attach(WpfTreeView view)
        {
            if (!_views.Contains(view))
                _views.Add(view);
        }

        internal void Detach(WpfTreeView view)
        {
            _views.Remove(view);
        }
    }

    /// <summary>A node as the tree view built it.</summary>
    public class WpfTreeNode
    {
        internal WpfTreeNode(object obj, WpfTreeNode parent, TreeViewItem item)
        {
            Object = obj;
            Parent = parent;
            Item = item;
        }

        public object Object { get; }
        public WpfTreeNode Parent { get; }
        internal TreeViewItem Item { get; }
        internal bool ChildrenBuilt { get; set; }
    }

    /// <summary>A WPF tree that shows a TreeModel, building children when a node opens.</summary>
    public class WpfTreeView : TreeView
    {
        private const string DragFormat = "WpfTreeViewNodes";
        private TreeModel _model;
        private Point _dragStart;
        private bool _updatingSelection;

        public WpfTreeView()
        {
            SelectedItemChanged += OnSelectedItemChanged;
            AllowDrop = true;
            PreviewMouseLeftButtonDown += (s, e) => _dragStart = e.GetPosition(this);
            MouseMove += OnMouseMove;
            DragOver += OnDragOver;
            Drop += OnDrop;
            MouseRightButtonUp += OnRightButtonUp;
            MouseDoubleClick += OnDoubleClick;
        }

        public TreeModel TreeModel
        {
            get { return _model; }
            set
            {
                _model?.Detach(this);
                _model = value;
                _model?.Attach(this);
                Refresh(false);
            }
        }

        private IEnumerable<WpfTreeNode> AllNodes()
        {
            var stack = new Stack<TreeViewItem>(Items.OfType<TreeViewItem>());
            while (stack.Count > 0)
            {
                TreeViewItem item = stack.Pop();
                if (item.Tag is WpfTreeNode node)
                    yield return node;
                foreach (TreeViewItem child in item.Items.OfType<TreeViewItem>())
                    stack.Push(child);
            }
        }

        /// <summary>The built nodes whose objects the model reports as selected.</summary>
        public IEnumerable<WpfTreeNode> GetSelectedNodes()
        {
            if (_model == null)
                return Enumerable.Empty<WpfTreeNode>();
            return AllNodes().Where(n => _model.IsNodeSelected(n.Object)).ToArray();
        }

        public void Refresh(bool keepExpanded)
        {
            var expanded = keepExpanded ? new HashSet<object>(AllNodes().Where(n => n.Item.IsExpanded).Select(n => n.Object)) : new HashSet<object>();
            Items.Clear();
            if (_model == null)
                return;
            foreach (object child in _model.GetNodeChildren(null) ?? Enumerable.Empty<object>())
                Items.Add(CreateItem(child, null, expanded));
        }

        public void RenameSelectedNode()
        {
            WpfTreeNode node = (SelectedItem as TreeViewItem)?.Tag as WpfTreeNode;
            if (node == null || _model == null || !_model.CanEditNodeText(node.Object))
                return;
            var box = new TextBox { Text = _model.GetNodeEditText(node.Object) };
            bool done = false;
            Action<bool> finish = commit =>
            {
                if (done) return;
                done = true;
                if (commit)
                    _model.SetNodeText(node.Object, box.Text);
                UpdateHeader(node);
            };
            box.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter) finish(true);
                else if (e.Key == Key.Escape) finish(false);
            };
            box.LostFocus += (s, e) => finish(true);
            node.Item.Header = box;
            box.Focus();
            box.SelectAll();
        }

        internal bool InvalidateNode(object obj)
        {
            bool found = false;
            foreach (WpfTreeNode node in AllNodes().Where(n => Equals(n.Object, obj)).ToArray())
            {
                UpdateHeader(node);
                found = true;
            }
            return found;
        }

        internal void InvalidateNodeChildren(object obj)
        {
            if (obj == null)
            {
                Refresh(true);
                return;
            }
            foreach (WpfTreeNode node in AllNodes().Where(n => Equals(n.Object, obj)).ToArray())
            {
                var expanded = new HashSet<object>(AllNodes().Where(n => n.Item.IsExpanded).Select(n => n.Object));
                node.Item.Items.Clear();
                node.ChildrenBuilt = false;
                if (_model.HasNodeChildren(node.Object))
                {
                    if (node.Item.IsExpanded)
                        BuildChildren(node, expanded);
                    else
                        node.Item.Items.Add(new TreeViewItem());
                }
            }
        }

        internal void UpdateSelection(object obj, bool bringIntoView)
        {
            foreach (WpfTreeNode node in AllNodes().Where(n => Equals(n.Object, obj)))
            {
                bool selected = _model.IsNodeSelected(obj);
                node.Item.Background = selected ? SystemColors.HighlightBrush : Brushes.Transparent;
                if (selected && bringIntoView)
                    node.Item.BringIntoView();
            }
        }

        private TreeViewItem CreateItem(object obj, WpfTreeNode parent, HashSet<object> expanded)
        {
            var item = new TreeViewItem();
            var node = new WpfTreeNode(obj, parent, item);
            item.Tag = node;
            UpdateHeader(node);
            if (_model.HasNodeChildren(obj))
            {
                item.Items.Add(new TreeViewItem());
                item.Expanded += (s, e) =>
                {
                    if (e.OriginalSource == item && !node.ChildrenBuilt)
                        BuildChildren(node, new HashSet<object>());
                };
                if (expanded.Contains(obj) || _model.StartExpanded(obj))
                {
                    BuildChildren(node, expanded);
                    item.IsExpanded = true;
                }
            }
            return item;
        }

        private void BuildChildren(WpfTreeNode node, HashSet<object> expanded)
        {
            node.ChildrenBuilt = true;
            node.Item.Items.Clear();
            foreach (object child in _model.GetNodeChildren(node.Object) ?? Enumerable.Empty<object>())
                node.Item.Items.Add(CreateItem(child, node, expanded));
        }

        private void UpdateHeader(WpfTreeNode node)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            ImageSource image = _model.GetNodeImage(node.Object);
            if (image != null)
                panel.Children.Add(new Image { Source = image, Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0) });
            panel.Children.Add(new TextBlock { Text = _model.GetNodeText(node.Object), FontWeight = _model.GetNodeFontWeight(node.Object) });
            panel.Opacity = _model.GetNodeIsCut(node.Object) ? 0.5 : 1.0;
            string tip = _model.GetNodeToolTip(node.Object);
            node.Item.ToolTip = string.IsNullOrEmpty(tip) ? null : tip;
            node.Item.Header = panel;
            node.Item.Background = _model.IsNodeSelected(node.Object) ? SystemColors.HighlightBrush : Brushes.Transparent;
        }

        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_updatingSelection || _model == null)
                return;
            WpfTreeNode node = (e.NewValue as TreeViewItem)?.Tag as WpfTreeNode;
            if (node == null || node.Object is TreeHeader)
                return;
            _updatingSelection = true;
            try
            {
                if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                    _model.ClearSelection();
                _model.SetNodeSelected(node.Object, true);
            }
            finally
            {
                _updatingSelection = false;
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || _model == null)
                return;
            Vector d = e.GetPosition(this) - _dragStart;
            if (System.Math.Abs(d.X) < SystemParameters.MinimumHorizontalDragDistance && System.Math.Abs(d.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            object[] dragged = _model.GetSelectedObjects().ToArray();
            if (dragged.Length == 0)
                return;
            var data = new DataObject(DragFormat, dragged);
            DragDrop.DoDragDrop(this, data, DragDropEffects.Move | DragDropEffects.Copy);
        }

        private static object TargetOf(DragEventArgs e)
        {
            DependencyObject d = e.OriginalSource as DependencyObject;
            while (d != null && !(d is TreeViewItem))
                d = VisualTreeHelper.GetParent(d);
            return ((d as TreeViewItem)?.Tag as WpfTreeNode)?.Object;
        }

        private DropTargetFeedback Feedback(DragEventArgs e, bool copy)
        {
            object target = TargetOf(e);
            if (e.Data.GetDataPresent(DragFormat))
                return _model.GetDropTargetFeedback(target, (object[])e.Data.GetData(DragFormat), copy);
            return _model.GetDropTargetFeedback(target, e.Data, copy);
        }

        private static DragDropEffects EffectOf(DropTargetFeedback f, bool copy)
        {
            switch (f)
            {
                case DropTargetFeedback.Allowed: return copy ? DragDropEffects.Copy : DragDropEffects.Move;
                case DropTargetFeedback.Move:
                case DropTargetFeedback.ReplaceExisting: return DragDropEffects.Move;
                case DropTargetFeedback.Copy:
                case DropTargetFeedback.CopyToTarget: return DragDropEffects.Copy;
                default: return DragDropEffects.None;
            }
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            bool copy = (e.KeyStates & DragDropKeyStates.ControlKey) != 0;
            e.Effects = _model == null ? DragDropEffects.None : EffectOf(Feedback(e, copy), copy);
            e.Handled = true;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            if (_model == null)
                return;
            bool copy = (e.KeyStates & DragDropKeyStates.ControlKey) != 0;
            if (EffectOf(Feedback(e, copy), copy) == DragDropEffects.None)
                return;
            object target = TargetOf(e);
            if (e.Data.GetDataPresent(DragFormat))
                _model.Drop(target, (object[])e.Data.GetData(DragFormat), copy);
            else
                _model.Drop(target, e.Data, copy);
            e.Handled = true;
        }

        private void OnRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_model == null)
                return;
            Point p = PointToScreen(e.GetPosition(this));
            _model.ContextMenu((int)p.X, (int)p.Y);
            e.Handled = true;
        }

        private void OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            WpfTreeNode node = (SelectedItem as TreeViewItem)?.Tag as WpfTreeNode;
            if (node != null && _model != null && _model.ActivateObject(node.Object))
                e.Handled = true;
        }
    }
}
