/*
 * Stands for an object shown in a second place of the tree and takes that object's name. Each
 * instance registers in a static list of weak references, so References can find the nodes for an
 * object without keeping those nodes alive. Dead entries are swept whenever a node is created or
 * unregistered, and every access to the list takes a lock on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// A node that shows an object in a second place of a tree (a tag member, an attached
    /// object, a cable's attachment...).
    /// </summary>
    public class SpecialNodeReference : SpecialNodeBase
    {
        /// <summary>
        /// Weak references let the tree drop a node and have it collected while it is still
        /// registered.
        /// </summary>
        private static readonly List<WeakReference> _nodes = new List<WeakReference>();

        public SpecialNodeReference(object parent, object referencedObject)
            : base(parent)
        {
            ReferencedObject = referencedObject;
            lock (_nodes)
            {
                // Sweeping collected entries on each new node stops the list from filling with
                // dead references.
                _nodes.RemoveAll(w => !w.IsAlive);
                _nodes.Add(new WeakReference(this));
            }
        }

        public object ReferencedObject { get; protected set; }

        protected override string DefaultName
        {
            get
            {
                ProjectObject po = ReferencedObject as ProjectObject;
                if (po != null)
                    return po.DisplayName;
                // An object that is not a project object shows its ToString text; with no object,
                // the name is empty.
                return ReferencedObject != null ? ReferencedObject.ToString() : string.Empty;
            }
        }

        public override object[] GetNodeChildren()
        {
            return new object[0];
        }

        /// <summary>
        /// The live reference nodes that stand for the given object.
        /// </summary>
        public static IEnumerable<SpecialNodeReference> References(ProjectObject obj)
        {
            if (obj == null)
                return Enumerable.Empty<SpecialNodeReference>();
            lock (_nodes)
            {
                // Collected entries give a null Target and are skipped. ToList copies the matches
                // inside the lock, so callers enumerate them without holding it.
                return _nodes.Select(w => w.Target as SpecialNodeReference)
                    .Where(n => n != null && n.ReferencedObject == obj)
                    .ToList();
            }
        }

        protected void Unregister()
        {
            lock (_nodes)
            {
                // Removes this node together with any collected entries, after which References no
                // longer returns it.
                _nodes.RemoveAll(w => !w.IsAlive || w.Target == this);
            }
        }
    }
}
