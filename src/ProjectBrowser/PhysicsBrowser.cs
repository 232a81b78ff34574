/*
 * Builds a station browser whose tree shows physics data: the station as the single root, then a
 * constraints folder and three rigid-body folders for dynamic, kinematic and static components.
 * The browser gives its base class a factory delegate that creates a PhysicsTreeModel for a
 * station. The model hooks the physics service's motion-control change event in its constructor
 * and unhooks it in Dispose; when the event fires, it re-reads the three rigid-body folders.
 * Special nodes supply their own children, and a cable expands into references to the objects its
 * segments are attached to.
 */
using System;
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Environment;
using RobotStudio.Services.Physics;
using RobotStudio.API.Internal;
using RobotStudio.API.Internal.Forms;
using ValleTia.GUISupport;
using ValleTia.SpecialNodes;
using ValleTia.StationManagement;
using ValleTia.StationManagement.Browsers;

namespace ValleTia.ProjectBrowser
{
    public class PhysicsBrowser : StationBrowserBase, IStationBrowser, IDelayLoadedWindowControl, IObjectBrowser
    {

        /// <summary>
        /// The base class receives a delegate rather than a model, so it creates a new
        /// PhysicsTreeModel for whatever station it is given.
        /// </summary>
        public PhysicsBrowser()
          : base("PhysicsBrowser", delegate(Station stn) { return new PhysicsTreeModel(stn); })
        {
        }

        protected override void InitToolHostControl(ToolHostControl ctl)
        {
        }

        public string[] GetSubscribedCommands()
        {
            // An empty array means this browser subscribes to no commands, so the two command
            // handlers below have nothing to handle.
            return new string[0];
        }

        public void OnUpdateCommand(UpdateCommandUIEventArgs e)
        {
        }

        public void OnExecuteCommand(ExecuteCommandEventArgs e)
        {
        }
    }

    class PhysicsTreeModel : StationTreeModel, IDisposable
    {
        /// <summary>
        /// The four folder nodes are created once per model. The same instances are returned as the
        /// station's children and later passed to InvalidateNodeChildren, so they must not be
        /// replaced while the model is alive.
        /// </summary>
        private PhysicsTreeNodeConstraints _constraintNode;
        private PhysicsTreeNodeRigidBodies _dynamicNode;
        private PhysicsTreeNodeRigidBodies _kinematicNode;
        private PhysicsTreeNodeRigidBodies _staticNode;

        public PhysicsTreeModel(Station stn)
          : base(stn)
        {
            // A static event holds a delegate to this instance. Dispose must remove it, or the
            // model stays reachable and keeps invalidating nodes.
            PhysicsService.ComponentMotionControlChanged += PhysicsService_ComponentMotionControlChanged;
            _constraintNode = new PhysicsTreeNodeConstraints(stn, Resources.PhysicsConstraints);
            _dynamicNode = new PhysicsTreeNodeRigidBodies(stn, PhysicsMotionControl.Dynamic, Resources.PhysicsDynamicObjects);
            _kinematicNode = new PhysicsTreeNodeRigidBodies(stn, PhysicsMotionControl.Kinematic, Resources.PhysicsKinematicObjects);
            _staticNode = new PhysicsTreeNodeRigidBodies(stn, PhysicsMotionControl.Static, Resources.PhysicsStaticObjects);
        }

        public override void Dispose()
        {
            // The base removes its own event subscriptions first; this class then removes the one
            // it added.
            base.Dispose();
            PhysicsService.ComponentMotionControlChanged -= PhysicsService_ComponentMotionControlChanged;
        }

        private void PhysicsService_ComponentMotionControlChanged(object sender, EventArgs e)
        {
            // Only the rigid-body folders are re-read, because they are the only nodes built from
            // a PhysicsMotionControl value. The constraints folder is left as it is.
            InvalidateNodeChildren(_dynamicNode);
            InvalidateNodeChildren(_kinematicNode);
            InvalidateNodeChildren(_staticNode);
        }

        protected override System.Collections.Generic.IEnumerable<object> GetNodeChildren(object parent)
        {
            if (parent == null)
            {
                // A null parent means the tree root, and the station is the only top-level node.
                return new[] { _station };
            }
            if (parent is Station)
            {
                return new object[] { _constraintNode, _dynamicNode, _kinematicNode, _staticNode };
            }
            else if (parent is SpecialNodeBase)
            {
                // If a special node returns null, control falls through to the empty sequence at
                // the end.
                var nodeChildren = (parent as SpecialNodeBase).GetNodeChildren();

                if (nodeChildren != null)
                {
                    return nodeChildren;
                }
            }
            else if (parent is Cable)
            {
                // Each segment with an attachment yields one reference whose parent is the cable.
                // For example, three segments with two attached give two nodes. Two segments
                // attached to the same object give two references, because nothing removes
                // duplicates.
                return (parent as Cable).Segments.Where(s => { return s.AttachedTo != null; }).Select(s => { return s.AttachedTo; }).Select(a => { return new SpecialNodeReference(parent, a); });
            }

            return Enumerable.Empty<object>();
        }

        public override string GetNodeImageKey(object obj)
        {
            if (obj is PhysicsTreeNodeConstraints || obj is PhysicsTreeNodeRigidBodies)
            {
                return "Folder";
            }
            else if (obj is PhysicsConstraint)
            {
                return "NotDefined";
            }

            return base.GetNodeImageKey(obj);
        }

        protected override bool StartExpanded(object obj)
        {
            if (obj is PhysicsTreeNodeConstraints || obj is PhysicsTreeNodeRigidBodies)
            {
                return true;
            }

            return base.StartExpanded(obj);
        }

        protected override string GetNodeText(object obj)
        {
            var constraint = obj as PhysicsConstraint;

            if (constraint != null)
            {
                // An empty or null name shows as "Unnamed", followed by the constraint type's
                // ToString in parentheses.
                return string.Format("{0} ({1})", string.IsNullOrEmpty(constraint.Name) ? "Unnamed" : constraint.Name, constraint.ConstraintType.ToString());
            }

            return base.GetNodeText(obj);
        }

        protected override string GetNodeToolTip(object obj)
        {
            var graphicComponent = obj as GraphicComponent;

            // Components whose motion control is NotDefined are not treated as physics bodies and
            // get the base tooltip. For the others, the physics service is queried each time a
            // tooltip is requested.
            if (graphicComponent != null && graphicComponent.PhysicsMotionControl != PhysicsMotionControl.NotDefined)
            {
                RigidBodyInformation physicsInformation = ApiServices.Physics.GetRigidBodyInformation(graphicComponent);

                // Mass and velocity use their default string forms, on two lines separated by
                // CRLF.
                return string.Format("Mass: {0}\r\nVelocity: {1}", physicsInformation.Mass, physicsInformation.Velocity);
            }

            return base.GetNodeToolTip(obj);
        }
    }
}
