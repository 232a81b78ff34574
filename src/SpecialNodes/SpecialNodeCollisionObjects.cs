/*
 * Shows one of a collision set's two groups, chosen by the object type, and lets components join
 * or leave it. Group membership lives in the collision set. The node only caches one child node
 * per member, so the same member gets the same node object on every refresh. GetNodeChildren
 * prunes and fills that cache to match the group, and drops add components straight to the group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// Group A or B of a collision set.
    /// </summary>
    public class SpecialNodeCollisionObjects : SpecialNodeBase
    {
        /// <summary>
        /// Child nodes keyed by member; the next GetNodeChildren removes entries for components no
        /// longer in the group.
        /// </summary>
        private readonly Dictionary<GraphicComponent, SpecialNodeCollisionObject> _children = new Dictionary<GraphicComponent, SpecialNodeCollisionObject>();

        public SpecialNodeCollisionObjects(CollisionSet collisionSet, CollisionSetObjectType objectType)
            : base(collisionSet)
        {
            CollisionSet = collisionSet;
            ObjectType = objectType;
        }

        public CollisionSet CollisionSet { get; private set; }

        public CollisionSetObjectType ObjectType { get; private set; }

        /// <summary>
        /// Type A selects the first group; any other value selects the second.
        /// </summary>
        private ICollection<GraphicComponent> Group
        {
            get { return ObjectType == CollisionSetObjectType.A ? CollisionSet.FirstGroup : CollisionSet.SecondGroup; }
        }

        public bool Contains(GraphicComponent obj)
        {
            return Group.Contains(obj);
        }

        public void Remove(GraphicComponent obj)
        {
            Group.Remove(obj);
        }

        public override object[] GetNodeChildren()
        {
            var members = Group.ToList();
            // ToList snapshots the stale keys before removing them, because a dictionary cannot
            // change while it is being enumerated.
            foreach (var gone in _children.Keys.Except(members).ToList())
                _children.Remove(gone);
            return members.Select(gc =>
            {
                SpecialNodeCollisionObject node;
                // A member seen before keeps its node, so tree state tied to that node survives a
                // refresh.
                if (!_children.TryGetValue(gc, out node))
                {
                    node = new SpecialNodeCollisionObject(this, gc);
                    _children.Add(gc, node);
                }
                return (object)node;
            }).ToArray();
        }

        public override bool HasNodeChildren()
        {
            // Reads the group's count directly, without building or pruning child nodes.
            return Group.Count > 0;
        }

        public override bool CanDrop(object[] objects, bool copy)
        {
            // Copy and move are treated alike; every item must be a component not yet in the
            // group, so one existing member rejects all.
            return objects != null && objects.Length > 0
                && objects.All(o => o is GraphicComponent && !Group.Contains((GraphicComponent)o));
        }

        /// <summary>
        /// Dropped components join the group.
        /// </summary>
        public override bool DropObjects(object[] objects, bool copy)
        {
            if (!CanDrop(objects, copy))
                return false;
            foreach (GraphicComponent gc in objects)
                Group.Add(gc);
            return true;
        }
    }
}
