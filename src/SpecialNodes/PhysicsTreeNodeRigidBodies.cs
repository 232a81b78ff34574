/*
 * Groups a station's graphic components by physics motion control: each node holds one control
 * value and lists every component, at any nesting depth, that carries it. Dropping components on a
 * node sets their control to the node's value, so on the next refresh they leave their old group
 * and appear here. Children are recomputed on each call and nothing is cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Physics;

namespace ValleTia.SpecialNodes
{
    /// <summary>
    /// The station's components with one physics motion control (dynamic, kinematic or static).
    /// </summary>
    public class PhysicsTreeNodeRigidBodies : SpecialNodeBase
    {
        public PhysicsTreeNodeRigidBodies(Station station, PhysicsMotionControl motionControl, string name)
            : base(station)
        {
            MotionControl = motionControl;
            Name = name;
        }

        public Station Station
        {
            get { return Parent as Station; }
        }

        public PhysicsMotionControl MotionControl { get; private set; }

        public override object[] GetNodeChildren()
        {
            // Walks the whole component tree depth-first and keeps the components whose motion
            // control equals this node's.
            return AllComponents(Station).Where(gc => gc.PhysicsMotionControl == MotionControl).Cast<object>().ToArray();
        }

        private static IEnumerable<GraphicComponent> AllComponents(IHasGraphicComponents owner)
        {
            foreach (GraphicComponent gc in owner.GraphicComponents)
            {
                yield return gc;
                // Descends into components that own components, so nested parts are listed too;
                // each component comes before its own children.
                if (gc is IHasGraphicComponents inner)
                {
                    foreach (GraphicComponent child in AllComponents(inner))
                        yield return child;
                }
            }
        }

        public override bool CanDrop(object[] objects, bool copy)
        {
            // Only a move is accepted, and only if every item is a component without this node's
            // control; one other item rejects the whole drop.
            return !copy && objects != null && objects.Length > 0
                && objects.All(o => o is GraphicComponent gc && gc.PhysicsMotionControl != MotionControl);
        }

        /// <summary>
        /// Dropped components take this node's motion control.
        /// </summary>
        public override bool DropObjects(object[] objects, bool copy)
        {
            if (!CanDrop(objects, copy))
                return false;
            // This cast holds because CanDrop has just checked that every item is a
            // GraphicComponent.
            foreach (GraphicComponent gc in objects)
                gc.PhysicsMotionControl = MotionControl;
            return true;
        }
    }
}
