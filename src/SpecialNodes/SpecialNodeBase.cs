using System;
using System.Linq;
using ValleTia.ClipboardManager;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// A browser node that groups or stands for station objects without being a station object
    /// itself.
    /// </summary>
    public abstract class SpecialNodeBase
    {
        private string _name;

        protected SpecialNodeBase(object parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// The node text; a node without a set name shows its default name.
        /// </summary>
        public virtual string Name
        {
            get { return _name ?? DefaultName; }
            set { _name = value; }
        }

        protected virtual string DefaultName
        {
            get { return GetType().Name; }
        }

        /// <summary>
        /// The object the node hangs under in the tree.
        /// </summary>
        public object Parent { get; protected set; }

        public abstract object[] GetNodeChildren();

        public virtual bool HasNodeChildren()
        {
            object[] children = GetNodeChildren();
            return children != null && children.Length > 0;
        }

        /// <summary>
        /// By default a drop is allowed when the clipboard rules allow pasting the objects here.
        /// </summary>
        public virtual bool CanDrop(object[] objects, bool copy)
        {
            if (objects == null || objects.Length == 0)
                return false;
            if (!copy && !ProjectObjectClipboardHandler.CanCutSelectionAndMoveToClipboard(objects))
                return false;
            return ProjectObjectClipboardHandler.CanPaste(objects, this, copy, false);
        }

        /// <summary>
        /// Handles a drop the node does itself. Returns false when the ordinary copy or move
        /// onto the node should run instead.
        /// </summary>
        public virtual bool DropObjects(object[] objects, bool copy)
        {
            return false;
        }

        public override string ToString()
        {
            return Name;
        }

        protected static object[] ToArray<T>(System.Collections.Generic.IEnumerable<T> items)
        {
            return items == null ? new object[0] : items.Cast<object>().ToArray();
        }
    }
}
