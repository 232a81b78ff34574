/*
 * Supplies the shared tree model for station browsers: node text, icons and overlays, selection,
 * in-place rename and drag-and-drop over station objects. The constructor subscribes to global
 * project-object, selection, undo/redo and clipboard-cut events and to the station's UCS change.
 * Dispose removes each of these, so subclasses that override it must call the base. Incoming
 * events become InvalidateNode or InvalidateNodeChildren calls, or a full Refresh. Selection is
 * kept in the application-wide SelectedObjects collection, not in the tree. Renames and
 * special-node drops run inside an undo step that is rolled back if an exception occurs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using ValleTia.ClipboardManager;
using ValleTia.EnvironmentAPI;
using ValleTia.GUISupport;
using ValleTia.GUISupport.Clipboard;
using ValleTia.SpecialNodes;
using ValleTia.StationLogic;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using static ABB.Robotics.RobotStudio.Selection;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using static ABB.Robotics.RobotStudio.Project;
using ABB.Robotics.RobotStudio.UI;
using RobotStudio.API.Internal;

namespace ValleTia.ProjectBrowser
{
    using ProjectBrowser = ValleTia.StationManagement.Browsers.ProjectBrowser;

    public abstract class StationTreeModel : TreeModel, IDisposable
    {
        protected Station _station;
        /// <summary>
        /// Caches the node that currently shows the UCS overlay, so that the previous holder can be
        /// invalidated when the UCS moves.
        /// </summary>
        private object _ucsNode;

        public StationTreeModel(Station stn)
        {
            _station = stn;

            // These are static events, so each handler keeps this model reachable until Dispose
            // removes it.
            ProjectObject.ProjectObjectChanged += ProjectObject_ProjectObjectChanged;
            SelectedObjects.ObjectAdded += SelectedObjects_ObjectAdded;
            SelectedObjects.ObjectRemoved += SelectedObjects_ObjectRemoved;
            UndoContext.Undone += UndoContext_UndoRedo;
            UndoContext.Redone += UndoContext_UndoRedo;

            ClipboardHandler.ObjectCut += ClipboardHandler_ObjectCut;
            stn.UCSChanged += stn_UCSChanged;

            // Fills the cache for the first time, so the first UCS change knows which node to
            // clear.
            _ucsNode = GetUCSNode();
        }

        public virtual void Dispose()
        {
            ProjectObject.ProjectObjectChanged -= ProjectObject_ProjectObjectChanged;
            SelectedObjects.ObjectAdded -= SelectedObjects_ObjectAdded;
            SelectedObjects.ObjectRemoved -= SelectedObjects_ObjectRemoved;
            UndoContext.Undone -= UndoContext_UndoRedo;
            UndoContext.Redone -= UndoContext_UndoRedo;

            ClipboardHandler.ObjectCut -= ClipboardHandler_ObjectCut;
            _station.UCSChanged -= stn_UCSChanged;
        }

        private void stn_UCSChanged(object sender, EventArgs e)
        {
            // The old holder is invalidated first so it drops its UCS overlay. The new holder is
            // then looked up and invalidated so it gains the overlay. If both are the same node,
            // it is simply invalidated twice.
            if (_ucsNode != null)
            {
                InvalidateNode(_ucsNode);
            }

            // get the new UCS node (This will also cache it for later use)
            _ucsNode = GetUCSNode();

            if (_ucsNode != null)
            {
                InvalidateNode(_ucsNode);
            }
        }

        private void UndoContext_UndoRedo(object sender, EventArgs e)
        {
            // Undo or redo can change any part of the station, so the whole tree is refreshed
            // instead of individual nodes.
            Refresh(true);
        }

        private void ClipboardHandler_ObjectCut(object sender, EventArgs e)
        {
            // The sender is the object that was cut; invalidating it makes the tree ask
            // GetNodeIsCut again.
            InvalidateNode(sender);
        }

        /// <summary>
        /// When false, both GetUIVisibleObjects overloads drop objects that are hidden in the UI or
        /// hidden by their tag.
        /// </summary>
        public bool ShowHidden
        {
            get;
            set;
        }

        protected IEnumerable<ProjectObject> GetUIVisibleObjects(IEnumerable<ProjectObject> objects)
        {
            if (!ShowHidden)
            {
                return objects.Where(obj => obj.UIVisible && obj.TagVisible());
            }
            else
            {
                return objects;
            }
        }

        protected IEnumerable<object> GetUIVisibleObjects(object[] objects)
        {
            if (!ShowHidden)
            {
                // Entries that are not ProjectObjects, such as special nodes, are always kept;
                // only ProjectObjects are filtered.
                return objects.Where(obj => { var po = obj as ProjectObject;

                                              return (po == null) || (po.UIVisible && po.TagVisible());
                                            });
            }
            else
            {
                return objects;
            }
        }

        protected void AddVisibleChildren(ICollection<object> arr, IEnumerable<ProjectObject> objs, string header)
        {
            // The filtered sequence is enumerated twice, once by Count and once by OrderBy, so the
            // visibility checks run twice.
            objs = GetUIVisibleObjects(objs);

            if (objs.Count() > 0)
            {
                // The header is added only when at least one visible object follows it, and only
                // if header is non-empty.
                if (!string.IsNullOrEmpty(header))
                {
                    arr.Add(new TreeHeader(header, null));
                }

                // Children are sorted by their displayed text, using UIServices.NaturalOrderSorter
                // as the comparer.
                foreach (var c in objs.OrderBy(o => GetNodeText(o), UIServices.NaturalOrderSorter))
                {
                    arr.Add(c);
                }
            }
        }

        private void ProjectObject_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
        {
            OnProjectObjectChanged(e);
        }

        protected virtual void OnProjectObjectChanged(ProjectObjectChangedEventArgs e)
        {
            // A tag's property or state change can change TagVisible for many objects at once, so
            // the whole tree is refreshed and the per-object handling is skipped.
            if (e.ChangedObject is ProjectObjectTag)
            {
                if (e.ChangeType == ProjectObjectChangeType.PropertyChange
                  || e.ChangeType == ProjectObjectChangeType.StateChanged)
                {
                    Refresh(true);
                    return;
                }
            }

            switch (e.ChangeType)
            {
                // A change to children or state can alter both the node's own display and its
                // child list, so both are invalidated.
                case ProjectObjectChangeType.ChildrenChanged:
                case ProjectObjectChangeType.StateChanged:
                    InvalidateNodeChildren(e.ChangedObject);
                    InvalidateNode(e.ChangedObject);
                    break;
                case ProjectObjectChangeType.UIVisibleChanged:
                case ProjectObjectChangeType.ParentChanged:
                    // A visibility or parent change alters the parent's child list. Objects
                    // without a parent, as reported by GetNodeParent, only have themselves
                    // invalidated.
                    object parent = GetNodeParent(e.ChangedObject);
                    if (parent != null)
                    {
                        InvalidateNodeChildren(parent);
                    }
                    InvalidateNode(e.ChangedObject);
                    break;
                default:
                    InvalidateNode(e.ChangedObject);
                    break;
            }
        }

        void SelectedObjects_ObjectAdded(object sender, SelectionEventArgs e)
        {
            // SetNodeSelected adds objects with SelectionReason.Alternate, and those additions
            // pass false here. Additions made elsewhere with any other reason pass true.
            OnSelectionStateChanged(e.SelectionObject, (e.Reason != SelectionReason.Alternate));
        }

        void SelectedObjects_ObjectRemoved(object sender, SelectionEventArgs e)
        {
            OnSelectionStateChanged(e.SelectionObject, false);
        }
        
        public override IEnumerable<object> GetSelectedObjects()
        {
            // Returns the application-wide selection itself; this model keeps no copy of its own.
            return SelectedObjects;
        }

        protected override bool IsNodeSelected(object obj)
        {
            return SelectedObjects.Contains(obj);
        }

        protected override void ClearSelection()
        {
            SelectedObjects.Clear();
        }

        protected override void SetNodeSelected(object obj, bool selected)
        {
            // CanSelectObject returns true for every object, so selected=true always adds.
            // Deselecting removes the object from the shared selection.
            if (selected && CanSelectObject(obj))
            {
                // Alternate is the reason that the ObjectAdded handler above checks, which lets it
                // tell this tree's own selections apart from others.
                SelectedObjects.Add(obj, SelectionReason.Alternate);
            }
            else
            {
                SelectedObjects.Remove(obj);
            }
        }

        private bool CanSelectObject(object obj)
        {
            return true;
        }

        protected override object GetNodeParent(object obj)
        {
            ProjectObject projectObject = obj as ProjectObject;

            if (projectObject != null)
            {
                // Only ProjectObjects report a parent. Special nodes and other objects return
                // null, which OnProjectObjectChanged treats as having no parent to invalidate.
                return projectObject.Parent;
            }

            return null;
        }

        /// <summary>
        /// Example: a saved, read-only, modified station file named Cell gives "Cell (" +
        /// Strings.ReadOnly + ")*". An unsaved, modified station gives the UNSAVED_STATION text in
        /// brackets followed by "*". The read-only suffix is added only for saved stations.
        /// </summary>
        internal static string GetStationText(Station stn)
        {
            FileInfo fileInfo = stn.FileInfo;
            string result;
            if (fileInfo == null)
            {
                result = "[" + ProjectBrowser.UNSAVED_STATION + "]";
            }
            else
            {
                result = Path.GetFileNameWithoutExtension(fileInfo.FullName);
                if (stn.ReadOnly)
                {
                    result = result + " (" + Strings.ReadOnly + ")";
                }
            }
            if (stn.IsDirty)
            {
                result += "*";
            }
            return result;
        }

        protected override string GetNodeText(object obj)
        {
            // Checks are made in a fixed order: station, conveyor object source, ProjectObject
            // display name, special node name. Anything else gets an empty string.
            Station stn = obj as Station;

            if (stn != null)
            {
                return GetStationText(stn);
            }
            else if (obj is ConveyorObjectSource)
            {
                return ProjectBrowser.CONVEYOR_OBJECT_SOURCE_NODE_NAME;
            }
            else
            {
                ProjectObject projectObject = obj as ProjectObject;

                if (projectObject != null)
                {
                    return projectObject.DisplayName;
                }
                else
                {
                    SpecialNodeBase specialNode = obj as SpecialNodeBase;

                    if (specialNode != null)
                    {
                        return specialNode.Name;
                    }
                }
            }

            return "";
        }

        public virtual string GetNodeImageKey(object obj)
        {
            // The first matching rule wins. Mechanisms that are neither serial devices nor
            // tool-data providers, and parts without geometry, fall through to the runtime type
            // name at the end.
            if (obj is IMechanismLink)
            {
                return "Link";
            }

            Mechanism mechanism = obj as Mechanism;

            if (mechanism != null)
            {
                if (mechanism.MechanismType == MechanismType.SerialDevice)
                {
                    return "Robot";
                }
                else if(mechanism.MechanismType == MechanismType.TooldataProvider)
                {
                    return "Tool";
                }
            }

            Part part = obj as Part;

            if (part != null && part.HasGeometry)
            {
                return "PartWithGeo";
            }

            if (obj is ConveyorObjectPrototype)
            {
                // A prototype takes its graphic component's key, which goes through these same
                // rules.
                return GetNodeImageKey((obj as ConveyorObjectPrototype).GraphicComponent);
            }

            return obj.GetType().Name;
        }

        public virtual TreeImageOverlay GetNodeImageOverlay(object obj)
        {
            // Overlay flags are combined with OR, so one object can carry several flags, for
            // example Hidden together with FromLibrary.
            TreeImageOverlay overlay = TreeImageOverlay.None;
            PropertyInfo pi;
            bool isVisible;

            // Any object with a public property named Visible is read by reflection. The value is
            // unboxed as bool, which throws if the property has a different type.
            pi = obj.GetType().GetProperty("Visible");

            if (pi != null)
            {
                isVisible = (bool)pi.GetValue(obj, null);

                if (!isVisible)
                {
                    overlay |= TreeImageOverlay.Hidden;
                }
            }

            // Calls GetUCSNode afresh rather than using the cache. A station never gets the UCS
            // overlay, even when it is the UCS node.
            if (obj == GetUCSNode() && !(obj is Station))
                overlay |= TreeImageOverlay.Ucs;

            GraphicComponent gc = obj as GraphicComponent;

            if (gc != null)
            {
                if (gc.Library != null)
                {
                    overlay |= TreeImageOverlay.FromLibrary;
                }

                if (gc.ClipPlane != null)
                {
                    overlay |= TreeImageOverlay.HasClipPlane;
                }
            }

            SmartComponent sc = obj as SmartComponent;

            if (sc != null && sc.IsProtected)
            {
                overlay |= TreeImageOverlay.Protected;
            }

            CollisionSet cs = obj as CollisionSet;

            if (cs != null && cs.Active)
            {
                overlay |= TreeImageOverlay.Active;
            }
            
            Light light = obj as Light;

            if (light != null && light.Enabled)
            {
                overlay |= TreeImageOverlay.Active;
            }
            
            ClipPlane clipPlane = obj as ClipPlane;

            if (clipPlane != null)
            {
                GraphicControl activeGC = GraphicControl.ActiveGraphicControl;

                // A clip plane is marked active only when it is the plane of the currently active
                // graphic control; with no active control it gets no Active flag.
                if (activeGC != null && activeGC.ClipPlane == clipPlane)
                {
                    overlay |= TreeImageOverlay.Active;
                }
            }

            if (obj is ConveyorObjectPrototype)
            {
                overlay |= TreeImageOverlay.Special;
            }

            if (obj is RsActionInstruction)
            {
                TrigValidity val = (obj as RsActionInstruction).TrigValidity;

                // Valid takes precedence. Without Valid, NotValidated or SignalNotFound gives
                // NotSet; any other combination adds no flag.
                if (val.HasFlag(TrigValidity.Valid))
                {
                    overlay |= TreeImageOverlay.Set;
                }
                else if (val.HasFlag(TrigValidity.NotValidated)
                         || val.HasFlag(TrigValidity.SignalNotFound))
                {
                    overlay |= TreeImageOverlay.NotSet;
                }
            }

            return overlay;
        }

        protected sealed override System.Windows.Media.ImageSource GetNodeImage(object obj)
        {
            TreeImageOverlay overlay;

            // A reference node is drawn with the referenced object's icon, but with only the
            // Special overlay; that object's own overlays are not computed.
            if (obj is SpecialNodes.SpecialNodeReference)
            {
                obj = (obj as SpecialNodeReference).ReferencedObject;
                overlay = TreeImageOverlay.Special;
            }
            else
            {
                overlay = GetNodeImageOverlay(obj);
            }

            return TreeImageHelper.GetImage(GetNodeImageKey(obj), overlay);
        }

        protected override bool GetNodeIsCut(object obj)
        {
            return ClipboardHandler.IsCut(obj);
        }

        public virtual object GetSelectionTypeForObject(object obj)
        {
            // The runtime type is the default selection type. It is used both to pick the context
            // menu and to find the default command in ActivateObject.
            return obj.GetType();
        }

        protected override void ContextMenu(int x, int y)
        {
            // The context menu is requested with one selection type for each selected object, in
            // selection order.
            UIEnvironment.ShowContextMenu(SelectedObjects.Select(obj => GetSelectionTypeForObject(obj)).ToArray(), x, y);
        }

        protected override bool CanEditNodeText(object obj)
        {
            return EditCommands.CanRename(obj);
        }

        /// <summary>
        /// Editing starts from Name, while the node shows DisplayName, so the edit text can differ
        /// from the displayed text.
        /// </summary>
        protected override string GetNodeEditText(object obj)
        {
            ProjectObject projectObject = obj as ProjectObject;

            if (projectObject != null)
            {
                return projectObject.Name;
            }

            return base.GetNodeEditText(obj);
        }

        protected override void SetNodeText(object obj, string text)
        {
            ProjectObject projectObject = obj as ProjectObject;

            if (projectObject == null)
            {
                return;
            }

            UndoContext.BeginUndoStep(ProjectBrowser.RENAME_OBJECT);

            try
            {
                // Assigning only when the text has changed avoids setting the name to the same
                // value inside the undo step.
                if (text != projectObject.Name)
                {
                    projectObject.Name = text;
                }
            }
            catch (System.Exception)
            {
                Logger.AddMessage(new LogMessage(ProjectBrowser.RENAME_FAILED, LogMessageSeverity.Warning));
                UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
            }
            finally
            {
                UndoContext.EndUndoStep();
            }
        }

        protected override DropTargetFeedback GetDropTargetFeedback(object target, IDataObject dataObj, bool copy)
        {
            // Checks external data drops first: if ComponentServices accepts the data for this
            // target, the drop is allowed. Otherwise the base class decides. A target without
            // graphic components is passed as null.
            if (ComponentServices.CanDrop(dataObj, target as IHasGraphicComponents))
            {
                return DropTargetFeedback.Allowed;
            }

            return base.GetDropTargetFeedback(target, dataObj, copy);
        }

        protected override void Drop(object target, IDataObject dataObj, bool copy)
        {
            if (ComponentServices.CanDrop(dataObj, target as IHasGraphicComponents))
            {
                ComponentServices.HandleDrop(dataObj, target as IHasGraphicComponents);
            }
            else
            {
                base.Drop(target, dataObj, copy);
            }
        }

        protected override DropTargetFeedback GetDropTargetFeedback(object target, object[] draggedObjects, bool copy)
        {
            SpecialNodeBase targetNode = target as SpecialNodeBase;

            if (targetNode != null)
            {
                // A special node target decides entirely by its own CanDrop, without the clipboard
                // checks below.
                if (!targetNode.CanDrop(draggedObjects, copy))
                {
                    return DropTargetFeedback.NotAllowed;
                }

                return DropTargetFeedback.Allowed;
            }
            else if (IsAllowedToDrop(target, draggedObjects, copy))
            {
                return DropTargetFeedback.Allowed;
            }
            else
            {
                return DropTargetFeedback.NotAllowed;
            }
        }

        private bool IsAllowedToDrop(object target, object[] objects, bool copy)
        {
            if (objects == null || objects.Length == 0)
            {
                return false;
            }

            // A move (copy false) also requires that the objects can be cut; a copy skips that
            // check. Null or empty arrays are always refused.
            if (!copy && !ProjectObjectClipboardHandler.CanCutSelectionAndMoveToClipboard(objects))
            {
                return false;
            }

            if (ProjectObjectClipboardHandler.CanPaste(objects, target, copy, false))
            {
                return true;
            }

            return false;
        }

        protected override void Drop(object target, object[] objects, bool copy)
        {
            if (target is SpecialNodeBase)
            {
                // The special-node drop runs in its own undo step, and the finally block closes it
                // even on the early return.
                UndoContext.BeginUndoStep(ProjectBrowser.DRAG_DROP_OPERATION);

                try
                {
                    if ((target as SpecialNodeBase).DropObjects(objects, copy))
                    {
                        // If DropObjects returns false or throws, control continues to the
                        // ordinary copy or move below, which runs outside that undo step.
                        return;
                    }
                }
                catch (System.Exception)
                {
                    Logger.AddMessage(new LogMessage(ProjectBrowser.DRAG_DROP_OPERATION_FAILED, LogMessageSeverity.Warning));
                    UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
                }
                finally
                {
                    UndoContext.EndUndoStep();
                }
            }

            if (copy)
            {
                ProjectObjectClipboardHandler.CopyObjects(objects, target);
            }
            else
            {
                ProjectObjectClipboardHandler.MoveObjects(objects, target);
            }
        }

        /// <summary>
        /// The UCS node is the parent of the station's UCS object, or null when the station has no
        /// UCS. Subclasses may override this to choose a different node.
        /// </summary>
        protected virtual object GetUCSNode()
        {
            if (_station.UCS == null)
                return null;
            
            return _station.UCS.Parent;
        }

        protected override bool ActivateObject(object obj)
        {
          // Activation runs the default button of the context menu for the object's selection
          // type, without waiting for it to finish. It returns false when there is no type, no
          // menu or no default button.
          object selType = GetSelectionTypeForObject(obj);

          if (selType == null)
            return false;

          CommandBarContextPopup popup = UIEnvironment.GetContextMenu(selType);

          if (popup == null || popup.DefaultButton == null)
            return false;

          EventDispatcher.RaiseExecuteCommandAsync(popup.DefaultButton, ExecuteCommandReason.Activator, null);
          return true;
        }
    }
}
