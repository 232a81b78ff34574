/*
 * Builds a modelling browser tree over a station: a null root yields the station, which lists
 * either its top-level components or a flattened list of its reachable parts, followed by its
 * frames. Parts can expand to bodies, and bodies to faces and wires. Three display flags are
 * loaded from stored options at construction; setting any of them writes it back and refreshes the
 * tree. GetNodeChildren and HasNodeChildren read the same flags, so a node shown as expandable
 * yields children. Drops of frames and bodies are routed to the attach handler before the base
 * drop logic.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.UI;
using ValleTia.AttachmentManager;
using ValleTia.StationManagement;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValleTia.ProjectBrowser
{
    /// <summary>
    /// Tree model for the modeling browser. Shows the station's components (or its parts),
    /// frames and, optionally, the bodies, faces and curves of the parts.
    /// </summary>
    internal class ModellingTreeModel : StationTreeModel
    {
        bool _showFaces;
        bool _showBodies = true;
        bool _showGroups = true;
        
        public ModellingTreeModel(Station stn)
            : base(stn)
        {
            // Each flag is unboxed from the persisted options, so a stored value that is not a
            // boxed bool throws here.
            _showGroups = (bool)Options.GetValue("RobotStudio", "Modeling.ShowGroups");
            _showBodies = (bool)Options.GetValue("RobotStudio", "Modeling.ShowBodies");
            _showFaces = (bool)Options.GetValue("RobotStudio", "Modeling.ShowFaces");
        }

        protected override void OnProjectObjectChanged(ABB.Robotics.RobotStudio.ProjectObjectChangedEventArgs e)
        {
            base.OnProjectObjectChanged(e);
            
            var container = e.ChangedObject as IHasGraphicComponents;
            // In the flat part view, changing an attribute on any container can change which parts
            // are reachable, so the station's whole child list is rebuilt rather than only the
            // changed node's.
            if (container != null && e.ChangeType == ProjectObjectChangeType.AttributeChange
                && _station != null && !ShowGroups)
            {
                this.InvalidateNodeChildren(_station);
            }
        }

        internal bool ShowGroups
        {
            get { return _showGroups; }
            set 
            {
                // The new value is persisted before the refresh, so it also applies to trees
                // created later, which read it in the constructor.
                _showGroups = value;
                Options.SetValue("RobotStudio", "Modeling.ShowGroups", value);
                this.Refresh(true); 
            }
        }

        internal bool ShowBodies
        {
            get { return _showBodies; }
            set
            {
                // Body nodes are built only while this flag is set, and it also decides whether a
                // part can expand at all.
                _showBodies = value;
                Options.SetValue("RobotStudio", "Modeling.ShowBodies", value);
                this.Refresh(true);
            }
        }

        internal bool ShowFaces
        {
            get { return _showFaces; }
            set
            {
                // Face and wire nodes under bodies depend on this flag, in both GetNodeChildren
                // and HasNodeChildren.
                _showFaces = value;
                Options.SetValue("RobotStudio", "Modeling.ShowFaces", value);
                this.Refresh(true);
            }
        }

        protected override string GetNodeText(object obj)
        {
            // The direct cast assumes every node is a ProjectObject; any other object throws
            // InvalidCastException.
            var p = (ProjectObject)obj;

            if (p is Body)
            {
                // An unnamed body falls back to a generic label, while faces and wires always get
                // fixed labels.
                if (!string.IsNullOrEmpty(p.Name))
                    return p.Name;
                else
                    return StationManagement.Browsers.ProjectBrowser.BODY;
            }
            else if (p is Face)
                return StationManagement.Browsers.ProjectBrowser.FACE;
            else if (p is Wire)
                return StationManagement.Browsers.ProjectBrowser.CURVE;
            else
                return base.GetNodeText(obj);
        }

        protected override string GetNodeToolTip(object obj)
        {
            // An empty string suppresses tooltips for every node.
            return "";
        }

        protected override System.Collections.Generic.IEnumerable<object> GetNodeChildren(object obj)
        {
            // A null object stands for the hidden root, whose only child is the station.
            if (obj == null)
                return new object[] { _station };

            // Returning null rather than an empty list is how faces and wires are treated as
            // leaves.
            if (obj is Face || obj is Wire)
                return null; //no children

            List<object> children = new List<object>();

            var stn = obj as Station;
            if (stn != null)
            {
                // With groups shown, only direct components that have no library and are not
                // mechanisms are listed. Otherwise GetParts flattens the hierarchy, so a part
                // inside a group inside the station appears directly under the station.
                if (_showGroups)
                    AddVisibleChildren(children, 
                        stn.GraphicComponents.Where(gc => 
                            gc.Library == null && !(gc is Mechanism)), Resources.Components);
                else
                    AddVisibleChildren(children, GetParts(stn), Resources.Parts);
                AddVisibleChildren(children, stn.Frames, Resources.Frames);
            }
            else
            {
                var gr = obj as IHasGraphicComponents;
                if (gr != null)
                {
                    var smart = obj as SmartComponent;
                    // The contents of a protected smart component stay hidden. Its frames are
                    // still listed below.
                    if (smart == null || !smart.IsProtected)
                    {
                        AddVisibleChildren(children, gr.GraphicComponents, string.Empty);
                    }
                }

                var fr = obj as IHasFrames;
                if (fr != null)
                    AddVisibleChildren(children, fr.Frames, string.Empty);
            }

            // Interact with the geometry
            var p = obj as Part;
            // Parts without geometry contribute no bodies, which matches HasNodeChildren.
            if (p != null && _showBodies && p.HasGeometry)
            {
                try
                {
                    // Reading the bodies is enclosed in an undo step, and the finally block closes
                    // that step even when adding the children throws.
                    Project.UndoContext.AppendToUndoStep(null);
                    AddVisibleChildren(children, p.Bodies, string.Empty);
                }
                finally
                {
                    Project.UndoContext.EndUndoStep();
                }
            }

            var b = obj as Body;
            if (b != null && _showFaces)
            {
                try
                {
                    Project.UndoContext.AppendToUndoStep(null);
                    // Faces of every shell come before any wires. For example, a body with two
                    // shells, each holding three faces and one wire, lists six faces and then two
                    // wires.
                    AddVisibleChildren(children, b.Shells.SelectMany(sh => sh.Faces), string.Empty);
                    AddVisibleChildren(children, b.Shells.SelectMany(sh => sh.Wires), string.Empty);
                }
                finally
                {
                    Project.UndoContext.EndUndoStep();
                }
            }

            return children;
        }

        protected override object GetNodeParent(object obj)
        {
            // Faces and wires are parented directly to their owning body, which keeps upward
            // navigation consistent with how they are listed.
            if (obj is Face || obj is Wire)
                return ((RobotStudio.API.Internal.IGeometryObject)obj).Body;
            return base.GetNodeParent(obj);
        }

        private IEnumerable<Part> GetParts(Station stn)
        {
            // This is a lazy breadth-first walk that restarts on each enumeration. Library
            // components and mechanisms are skipped together with their contents, and protected
            // smart components are not entered. A part that also holds components is both yielded
            // and queued.
            var q = new Queue<IHasGraphicComponents>();
            q.Enqueue(stn);
            while (q.Count > 0)
            {
                foreach (GraphicComponent gc in q.Dequeue().GraphicComponents)
                {
                    if (gc.Library != null || gc is Mechanism)
                        continue;
                    if (gc is Part)
                        yield return (Part)gc;
                    IHasGraphicComponents gr = gc as IHasGraphicComponents;
                    if (gr != null)
                    {
                        SmartComponent smart = gc as SmartComponent;
                        if (smart == null || !smart.IsProtected)
                        {
                            q.Enqueue(gr);
                        }
                    }
                }
            }
        }

        protected override DropTargetFeedback GetDropTargetFeedback(object target, object[] draggedObjects, bool copy)
        {
            // A part accepts only bodies, so a single non-body among the dragged objects makes the
            // whole drop invalid.
            if ((target is Part) && (draggedObjects.Where(obj => !(obj is Body)).Any()))
                return DropTargetFeedback.Invalid;

            return base.GetDropTargetFeedback(target, draggedObjects, copy);
        }

        protected override void Drop(object target, object[] objects, bool copy)
        {
            // The count of distinct runtime types decides the path. Mixed types give a count above
            // one, and an empty drop gives zero; both return without attaching or calling base.
            var draggedTypes = objects.Select(o => o.GetType()).Distinct().ToList();

            if (draggedTypes.Count != 1) // Mixed type drag, let base do the complaining
                return;

            Type draggedType = draggedTypes.Single();            
            // Frames always try the attach handler. Other types try it only when the target is
            // neither a group nor a smart component. If attaching is not possible, the base drop
            // runs.
            var targetNotHierarchy = target is GraphicComponentGroup || target is SmartComponent;

            //Special handling is needed when bodies are attached to targets that aren't set up as normal part hierarchies. 
            if (draggedType == typeof(Frame) || !targetNotHierarchy)
            {
                if (AttachHandler.CanAttach(objects, target))
                {
                    AttachHandler.DoAttach(objects, target, false);                                        
                    return;
                }
            }

            base.Drop(target, objects, copy);               
        }


        protected override bool HasNodeChildren(object obj)
        {
            if (obj is GraphicComponent)
            {
                // Library components never expand. Parts expand only while bodies are shown and
                // geometry exists.
                if (((GraphicComponent)obj).Library != null)
                    return false;
                if (obj is Part)
                    return _showBodies && ((Part)obj).HasGeometry;
            }
            else if (obj is Body)
            {
                // Check if body def of this body has any children
                var bd = RobotStudio.API.Internal.AcisObjectManager.GetBodyDefinition((Body)obj);
                // Faces and curves are listed only while faces are shown, as GetNodeChildren does.
                return _showFaces && bd.HasChildren;
            }
            else if (obj is Face || obj is Wire)
                return false;
            // Stations, non-part components and any other objects use the base rule.
            return base.HasNodeChildren(obj);
        }

        protected override bool CanEditNodeText(object obj)
        {
            // Editing permission is left entirely to the base model.
            return base.CanEditNodeText(obj);
        }

        public override object GetSelectionTypeForObject(object obj)
        {
            // Only the station is given the modelling-specific context-menu selection type; every
            // other object uses the base mapping.
            if (obj is Station)
                return "ContextMenuStationModelingBrowser";
            
            return base.GetSelectionTypeForObject(obj);
        }
    }
}
