/*
 * Builds the layout tree that a station browser shows, on top of StationTreeModel. GetNodeChildren
 * decides what each object lists beneath it. A station's graphic components, frames and collision
 * sets are grouped, and synthetic special nodes are inserted for mechanism links, model frames,
 * conveyor connections, collision object sets and attachments. Those special nodes are created on
 * first request and cached per owning object, so repeated child queries return the same instances.
 * OnProjectObjectChanged turns project change events into node invalidations so the affected parts
 * of the tree are re-queried. Node text, tooltip and drag-and-drop overrides add conveyor,
 * attachment and library details, and fall back to the base model otherwise.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Quantity;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.UI;
using ValleTia.AttachmentManager;
using ValleTia.SpecialNodes;
using ValleTia.StationManagement.Browsers;
using RobotStudio.API.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using Path = System.IO.Path;

namespace ValleTia.ProjectBrowser
{

    class LayoutTreeModel : StationTreeModel
    {
        /// <summary>
        /// Caches of special nodes, keyed by the object they belong to. They are filled lazily by
        /// the GetSpecialNode helpers below, and only _attachmentMap entries are ever removed in
        /// this class.
        /// </summary>
        private Dictionary<Mechanism, SpecialNodeLinks> _mechLinkMap = new Dictionary<Mechanism, SpecialNodeLinks>();
        private Dictionary<CollisionSet, SpecialNodeCollisionObjects[]> _collisionObjectMap = new Dictionary<CollisionSet, SpecialNodeCollisionObjects[]>();
        private Dictionary<Mechanism, SpecialNodeModelFrames> _modelFrameMap = new Dictionary<Mechanism, SpecialNodeModelFrames>();
        /// <summary>
        /// Keyed by the attached child, not the parent, so each child has at most one attachment
        /// node; a cached node keeps the parent it was first created with.
        /// </summary>
        private Dictionary<ProjectObject, SpecialNodeAttachment> _attachmentMap = new Dictionary<ProjectObject, SpecialNodeAttachment>();
        private Dictionary<Conveyor, SpecialNodeCnvConnections> _cnvToConnectionMap = new Dictionary<Conveyor, SpecialNodeCnvConnections>();

        public LayoutTreeModel(Station stn)
            : base(stn)
        {
        }

        /// <inheritdoc />
        protected override void OnProjectObjectChanged(ProjectObjectChangedEventArgs e)
        {
            // The base handling runs first; the cases below only add extra invalidations that the
            // base model does not know about.
            base.OnProjectObjectChanged(e);

            switch (e.ChangeType)
            {
                case ProjectObjectChangeType.AddChild:
                    // A new child under a mechanism can change its link or model frame nodes, so
                    // the mechanism node itself is invalidated.
                    if (e.ChangedObject.Parent is Mechanism)
                        InvalidateNode(e.ChangedObject.Parent);
                    break;
                case ProjectObjectChangeType.Disposing:
                    if (e.ChangedObject is Attachment attachment)
                    {
                        // Re-querying the parent's children drops the disposed attachment's node
                        // from under it.
                        if (attachment.AttachmentParent != null)
                            InvalidateNodeChildren(attachment.AttachmentParent);
                        // Only attachments from a project other than the active one have their
                        // cached node disposed and evicted; for the active project the cached node
                        // stays in the map.
                        if (attachment.ContainingProject != Project.ActiveProject &&
                            attachment.AttachmentChild != null)
                        {
                            SpecialNodeAttachment node;
                            if (_attachmentMap.TryGetValue(attachment.AttachmentChild, out node))
                            {
                                node.Dispose();
                                _attachmentMap.Remove(attachment.AttachmentChild);
                            }
                        }
                    }
                    break;
                case ProjectObjectChangeType.Updated:
                    // Some shared objects are referenced directly from a mechanism.
                    foreach (object obj in SpecialNodes.SpecialNodeReference.References(e.ChangedObject))
                        InvalidateNode(obj);
                    // A graphic component can change anything below it and how its ancestors
                    // display, so the whole subtree and the full ancestor chain are invalidated.
                    if (e.ChangedObject is GraphicComponent)
                    {
                        InvalidateAllChildrenRec(e.ChangedObject);
                        InvalidateParents(e.ChangedObject);
                    }
                    else
                    {
                        // For new parts the lib is updated on drop (using StationBrowserBase.Drop),
                        // but for existing parts the lib is only updated at frame start or by using undo/redo,
                        // so need to invalidate also here.
                        Body parentBody = null;
                        // Faces and wires are resolved to their owning body, and the body's parent
                        // component and every ancestor above it are refreshed.
                        if (e.ChangedObject is Body)
                            parentBody = e.ChangedObject as Body;
                        else if (e.ChangedObject is Face)
                            parentBody = (e.ChangedObject as Face).Body;
                        else if(e.ChangedObject is Wire)
                            parentBody = (e.ChangedObject as Wire).Body;

                        if (parentBody != null && parentBody.Parent != null)
                        {
                            InvalidateNode(parentBody.Parent);
                            InvalidateParents(parentBody.Parent);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Depth-first invalidation. When InvalidateNode returns false the walk does not descend
        /// into that object's children. GetNodeChildren is called for each visited object, so the
        /// walk can also create and cache special nodes.
        /// </summary>
        private void InvalidateAllChildrenRec(object obj)
        {
            if (obj == null)
                return;

            if (!InvalidateNode(obj))
                return;

            IEnumerable<object> children = GetNodeChildren(obj);
            if (children == null)
                return;
            foreach (object child in children)
                InvalidateAllChildrenRec(child);
        }

        /// <summary>
        /// Walks the Parent chain up to the root, invalidating every ancestor but not obj itself;
        /// obj must not be null.
        /// </summary>
        private void InvalidateParents(ProjectObject obj)
        {
            while (obj.Parent != null)
            {
                InvalidateNode(obj.Parent);
                obj = obj.Parent;
            }
        }

        protected override IEnumerable<object> GetNodeChildren(object obj)
        {
            // A null object asks for the root level, which holds only the station.
            if (obj == null)
                return new object[] { _station };
            List<object> ret = new List<object>();

            if (obj is Station stn)
            {
                // The query is lazy, so it is evaluated again both when it is added and when it is
                // used by Except on the next line.
                var mechanismsAndConveyors = stn.GraphicComponents.Where(gc => gc is Mechanism || gc is Conveyor);
                AddVisibleChildren(ret, mechanismsAndConveyors, StationManagement.Resources.Mechanisms);
                // Except removes mechanisms and conveyors, so every graphic component appears
                // under exactly one of the two groups.
                AddVisibleChildren(ret, stn.GraphicComponents.Except(mechanismsAndConveyors), StationManagement.Resources.Components);
                AddVisibleChildren(ret, stn.Frames, StationManagement.Resources.Frames);
                AddVisibleChildren(ret, stn.CollisionSets, StationManagement.Resources.CollisionSets);
            }
            else if (obj is Mechanism mech)
            {
                ret.Add(GetSpecialNodeLink(mech));
                // Serial devices show only the links node; every other mechanism type also gets a
                // model frame node.
                if (mech.MechanismType != MechanismType.SerialDevice)
                    ret.Add(GetSpecialNodeModelFrame(mech));
            }
            else if (obj is Conveyor cnv)
            {
                ret.Add(GetSpecialNodeCnvConnections(cnv));
                // The object source is listed only when the conveyor has a layout that has one.
                if (cnv.Layout != null && cnv.Layout.ObjectSource != null)
                    ret.Add(cnv.Layout.ObjectSource);
            }
            else if (obj is ConveyorObjectSource objectSource)
            {
                ret.AddRange(objectSource.Children);
            }
            else if (obj is CollisionSet collisionSet)
            {
                // Both the A and B nodes are listed, sorted by name with natural ordering, so
                // "Objects2" sorts before "Objects10".
                ret.AddRange(GetSpecialNodeCollisionObjects(collisionSet).OrderBy(o => o.Name, UIServices.NaturalOrderSorter));
            }
            else if (obj is SpecialNodeBase special)
            {
                object[] children = special.GetNodeChildren();
                // A special node may return null for no children, which is treated as an empty
                // list.
                if (children != null)
                    ret.AddRange(children);
            }
            else
            {
                SmartComponent sc = obj as SmartComponent;
                // Graphic components of a protected smart component are hidden, but its frames are
                // still listed by the next check.
                if (obj is IHasGraphicComponents hgc && (sc == null || !sc.IsProtected))
                    ret.AddRange(GetUIVisibleObjects(hgc.GraphicComponents).OrderBy(o => o.DisplayName, UIServices.NaturalOrderSorter));

                if (obj is IHasFrames hasFrames)
                    ret.AddRange(GetUIVisibleObjects(hasFrames.Frames).OrderBy(o => o.DisplayName, UIServices.NaturalOrderSorter));
            }

            // Add any attachments
            if (obj is ProjectObject projectObject)
            {
                // Attachment nodes are appended after the type-specific children for any project
                // object, including the station and mechanisms.
                ret.AddRange(GetAttachments(projectObject));
            }

            return ret;
        }

        private IEnumerable<object> GetAttachments(ProjectObject parent)
        {
            // Only first-level attachments are shown, and entries that are not project objects are
            // dropped. Each child is wrapped in its cached attachment node and the list is sorted
            // by node name.
            return AttachmentSupport.GetFirstLevelAttachments(parent).OfType<ProjectObject>().Select(obj => GetSpecialNodeAttachment(parent, obj)).OrderBy(o => o.Name, UIServices.NaturalOrderSorter);
        }

        private SpecialNodeAttachment GetSpecialNodeAttachment(ProjectObject parent, ProjectObject child)
        {
            SpecialNodeAttachment specialNode;
            // The cache lookup uses the child alone, so a later call with a different parent still
            // returns the node built with the first parent.
            if (!_attachmentMap.TryGetValue(child, out specialNode))
            {
                specialNode = new SpecialNodeAttachment(parent, child);
                _attachmentMap.Add(child, specialNode);
            }
            return specialNode;
        }

        private SpecialNodeCnvConnections GetSpecialNodeCnvConnections(Conveyor cnv)
        {
            SpecialNodeCnvConnections specialNode;
            // Creates, names and caches the connections node the first time a conveyor is
            // expanded; later calls return the same node.
            if (!_cnvToConnectionMap.TryGetValue(cnv, out specialNode))
            {
                specialNode = new SpecialNodeCnvConnections(cnv);
                specialNode.Name = StationManagement.Browsers.ProjectBrowser.CNV_CONNECTIONS_NODE_NAME;
                _cnvToConnectionMap.Add(cnv, specialNode);
            }
            return specialNode;
        }

        private SpecialNodeLinks GetSpecialNodeLink(Mechanism mech)
        {
            SpecialNodeLinks specialNode;
            // Same lazy create-and-cache pattern, with one links node per mechanism.
            if (!_mechLinkMap.TryGetValue(mech, out specialNode))
            {
                specialNode = new SpecialNodeLinks(mech);
                specialNode.Name = StationManagement.Browsers.ProjectBrowser.LINK_NODE_NAME;
                _mechLinkMap.Add(mech, specialNode);
            }
            return specialNode;
        }

        private SpecialNodeModelFrames GetSpecialNodeModelFrame(Mechanism mech)
        {
            SpecialNodeModelFrames specialNode;
            // Same pattern, with one model frame node per mechanism.
            if (!_modelFrameMap.TryGetValue(mech, out specialNode))
            {
                specialNode = new SpecialNodeModelFrames(mech);
                specialNode.Name = StationManagement.Browsers.ProjectBrowser.TOOLMODELFRAME_NODE_NAME;
                _modelFrameMap.Add(mech, specialNode);
            }
            return specialNode;
        }

        private SpecialNodeCollisionObjects[] GetSpecialNodeCollisionObjects(CollisionSet collisionSet)
        {
            SpecialNodeCollisionObjects[] storedNodes;
            if (!_collisionObjectMap.TryGetValue(collisionSet, out storedNodes))
            {
                // The array length is 2 and it is indexed by the enum values cast to int, so A and
                // B must map to 0 and 1.
                storedNodes = new SpecialNodeCollisionObjects[2];
                storedNodes[(int)CollisionSetObjectType.A] = new SpecialNodeCollisionObjects(collisionSet, CollisionSetObjectType.A);
                storedNodes[(int)CollisionSetObjectType.B] = new SpecialNodeCollisionObjects(collisionSet, CollisionSetObjectType.B);

                storedNodes[(int)CollisionSetObjectType.A].Name = StationManagement.Browsers.ProjectBrowser.COLLISION_OBJECTSA_NODE_NAME;
                storedNodes[(int)CollisionSetObjectType.B].Name = StationManagement.Browsers.ProjectBrowser.COLLISION_OBJECTSB_NODE_NAME;

                _collisionObjectMap.Add(collisionSet, storedNodes);
            }
            return storedNodes;
        }

        /// <inheritdoc />
        public override object GetSelectionTypeForObject(object obj)
        {
            // The station node gets its own selection type string; every other object uses the
            // base mapping.
            if (obj is Station)
                return "ContextMenuStationObjectBrowser";
            else
                return base.GetSelectionTypeForObject(obj);
        }

        /// <inheritdoc />
        protected override bool CanEditNodeText(object obj)
        {
            return base.CanEditNodeText(obj);
        }

        /// <inheritdoc />
        protected override string GetNodeText(object obj)
        {
            // The pitch is stored in SI metres and shown converted to the active length unit in
            // brackets after the prototype's graphic component text.
            if (obj is ConveyorObjectPrototype p)
                return GetNodeText(p.GraphicComponent) + $" [{Length.ActiveMeasuringUnit.ConvertFromSIToDisplayString(p.Pitch)}]";

            return base.GetNodeText(obj);
        }

        /// <inheritdoc />
        protected override string GetNodeToolTip(object obj)
        {
            if (obj is ProjectObject documentPart)
            {
                if (documentPart is Station stn)
                {
                    // A station without file info yields an empty tooltip instead of a path.
                    if (stn.FileInfo == null)
                        return "";
                    return stn.FileInfo.FullName; 
                }
                else if (obj is GraphicComponent gfxComp)
                {
                    string tooltip = GetGraphicComponentToolTipName(gfxComp);
                    string attachText = GetAttachedToText(gfxComp);
                    // Name and attachment text are joined with a space, so an unattached component
                    // ends with a trailing space.
                    string result = tooltip + " " + attachText;

                    if (obj is Part part)
                    {
                        string source = part.Source;
                        // Parts with a non-empty Source get it on a second line, in parentheses.
                        if (!string.IsNullOrEmpty(source))
                            result += "\r\n(" + source + ")";
                    }

                    return result;
                }
                else if (obj is ConveyorConnection conn)
                    return conn.GetTooltip();
                else
                    return documentPart.ToString();
            }
            else if (obj is SpecialNodeBase)
                return ((SpecialNodeBase)obj).Name;
            else
                return base.GetNodeToolTip(obj);
        }

        /// <summary>
        /// Builds a name followed by the library file name in brackets, the task in angle brackets
        /// for mechanisms, and a smart component's description on a new line, for example "Tool
        /// [Tool.lib] &lt;T1&gt;".
        /// </summary>
        private string GetGraphicComponentToolTipName(GraphicComponent gfxComp)
        {
            string tooltip = gfxComp.Name;

            GraphicComponentLibrary gfxLib = gfxComp.Library;

            if (gfxLib != null && gfxLib.FileInfo != null)
            {
                tooltip += $" [{Path.GetFileName(gfxLib.FileInfo.FullName)}]";
            }

            if (gfxComp is Mechanism mech && mech.Task != null)
            {
                var taskName = mech.Task.ToString();
                // A task whose ToString is empty is shown with the NO_TASK text instead of empty
                // brackets.
                if (taskName.Length == 0)
                    taskName = StationManagement.Browsers.ProjectBrowser.NO_TASK;

                tooltip += $" <{taskName}>";
            }

            if (gfxComp is SmartComponent sc)
            {
                var description = sc.Description;
                if (!string.IsNullOrEmpty(description))
                    tooltip += Environment.NewLine + description;
            }

            return tooltip;
        }

        private string GetAttachedToText(GraphicComponent obj)
        {
            // Attachments are looked up in the active station, not in the component's own station,
            // and the first matching attachment decides the text.
            Station stn = Station.ActiveStation;
            if (stn == null)
                return "";

            foreach (var att in stn.Attachments)
            {
                if (att.AttachmentChild == obj &&
                    att.AttachmentParent != null)
                {
                    // When the attachment parent's own parent is a mechanism, the mechanism's name
                    // is shown instead of the parent's name.
                    if (att.AttachmentParent.Parent is Mechanism parentMech)
                    {
                        return string.Format(StationManagement.Browsers.ProjectBrowser.ATTACHED_TO, parentMech.Name);
                    }
                    return string.Format(StationManagement.Browsers.ProjectBrowser.ATTACHED_TO, att.AttachmentParent.Name);
                }
            }
            return "";
        }

        protected override DropTargetFeedback GetDropTargetFeedback(
            object target,
            object[] draggedObjects,
            bool copy)
        {
            if (target is ConveyorObjectSource)
            {
                // A conveyor object source accepts a move only when every dragged object is a
                // graphic component; anything else gets the base feedback.
                if (draggedObjects.All(obj => obj is GraphicComponent))
                    return DropTargetFeedback.Move;
            }
            
            return base.GetDropTargetFeedback(target, draggedObjects, copy);
        }

        /// <inheritdoc />
        protected override void Drop(object target, object[] objects, bool copy)
        {
            // A drop that mixes object types does nothing at all, not even the base handling.
            var typesList = objects.Select(o => o.GetType()).Distinct().ToList();
            if (typesList.Count != 1)
                return;

            Type type = typesList[0];

            bool isGroupOrSmartComponent = target is GraphicComponentGroup || target is SmartComponent;
          
            // Frames try to attach on any target, and other types try to attach only when the
            // target is neither a group nor a smart component. If attaching is not possible, the
            // drop falls through to the checks below.
            if (type == typeof(Frame) || !isGroupOrSmartComponent)
            {
                if (AttachHandler.CanAttach(objects, target))
                {
                    AttachHandler.DoAttach(objects, target, false);
                    return;
                }
            }
            if(target is ConveyorObjectSource)
            {
                if (objects.All(obj => obj is GraphicComponent))
                {
                    // All AddPart calls share one undo step, and the finally block closes that
                    // step even if AddPart throws.
                    Project.UndoContext.BeginUndoStep(StationManagement.Browsers.ProjectBrowser.DRAG_DROP_OPERATION);
                    try
                    {
                        var objectSource = (ConveyorObjectSource)target;
                        foreach (GraphicComponent gfxComp in objects)
                        {
                            objectSource.AddPart(gfxComp); 
                        }
                    }
                    finally
                    {
                        Project.UndoContext.EndUndoStep();
                    }
                    return;
                }
            }

            // Any drop not handled above, including graphic components dropped on groups or smart
            // components, goes to the base model.
            base.Drop(target, objects, copy);
        }
    }
}
