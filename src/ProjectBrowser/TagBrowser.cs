/*
 * Presents station tags as a browsable tree. The station is the root, its tags sit below it in
 * natural sort order, and each tagged object appears under its tag wrapped in a
 * SpecialNodeReference, so one object can show up under several tags. Dragging, pasting and the
 * clipboard edit action all use the same static checks and the same add routine, so drop and paste
 * follow identical rules. The model tracks selected reference nodes in its own list and also
 * selects the underlying object in the base model. The browser window hosts this model, registers
 * tool controls and handles a collapse command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.UI;
using ValleTia.GUISupport;
using ValleTia.GUISupport.Clipboard;
using ValleTia.SpecialNodes;
using ValleTia.StationManagement.Browsers;
using RobotStudio.API.Internal;
using RobotStudio.API.Internal.Forms;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio;

namespace ValleTia.ProjectBrowser
{
    class TagTreeModel : StationTreeModel
    {
        /// <summary>
        /// Holds the references selected under tags. The base selection only receives the
        /// referenced object, so without this list it would be lost which tag's entry was picked.
        /// </summary>
        List<SpecialNodeReference> _selNodes = new List<SpecialNodeReference>();

        public TagTreeModel(Station stn) : base(stn)
        {
        }

        /// <summary>
        /// Builds the tree on demand. A null parent yields the single station root, a station
        /// yields its tags, a tag yields its objects, and anything else is a leaf.
        /// </summary>
        protected override IEnumerable<object> GetNodeChildren(object parent)
        {
            switch (parent)
            {
                case null:
                    return new object[] { _station };
                case Station st:
                    return st.Tags.OrderBy(t => GetNodeText(t), UIServices.NaturalOrderSorter);
                case ProjectObjectTag tag:
                    // Each object is wrapped together with its tag as the parent, so an object in
                    // two tags becomes two distinct nodes.
                    return tag.GetObjects().OrderBy(po => GetNodeText(po), UIServices.NaturalOrderSorter)
                    .Select(po => new SpecialNodeReference(parent, po));
                default:
                    return Enumerable.Empty<object>();
            }
        }

        protected override void OnProjectObjectChanged(ProjectObjectChangedEventArgs e)
        {
            base.OnProjectObjectChanged(e);

            // For tags, the children and the tag's own node are invalidated, which refreshes
            // membership and label; other changes get only the base handling.
            if (e.ChangedObject is ProjectObjectTag)
            {
                InvalidateNodeChildren(e.ChangedObject);
                InvalidateNode(e.ChangedObject);
            }
        }

        public override object GetSelectionTypeForObject(object obj)
        {
            switch (obj)
            {
                // The station node gets its own context menu id. Reference nodes resolve to the
                // menu of the object they point at.
                case Station _:
                    return "ContextMenuStationTagBrowser";
                case SpecialNodeReference sRef:
                    return base.GetSelectionTypeForObject(sRef.ReferencedObject);
                default:
                    return base.GetSelectionTypeForObject(obj);
            }
        }

        /// <summary>
        /// A tag cannot itself be tagged, and neither can an object that has a SmartComponent
        /// anywhere among its parents.
        /// </summary>
        internal static bool CanTag(object obj)
        {
            return obj is ProjectObject po && !(po is ProjectObjectTag) &&
                !po.GetAllParents(false).Any(p => p is SmartComponent);
        }

         internal static bool CanDropOrPaste(object target, IEnumerable<object> objects)
        {
            // All returns true for an empty sequence, so any tag target accepts an empty set of
            // objects.
            return target is ProjectObjectTag && objects.All(CanTag);
        }

        internal static void DoDropOrPaste(object target, IEnumerable<object> objects, bool copy)
        {
            // Returns without doing anything for a non-tag target. Callers check CanDropOrPaste
            // first.
            if (!(target is ProjectObjectTag tagParent))
                return;

            var stn = tagParent.ContainingProject as Station;

            // Items that are not ProjectObjects are skipped.
            foreach (var po in objects.OfType<ProjectObject>())
            {
                // A move first strips the object from every station tag, including the target, and
                // then adds it to the target. A copy keeps the object's existing memberships.
                if (!copy)
                {
                    foreach (var t in stn.Tags)
                        t.RemoveObject(po);
                }

                tagParent.AddObject(po);
            }
        }

        protected override DropTargetFeedback GetDropTargetFeedback(object target, object[] draggedObjects, bool copy)
        {
            if (!CanDropOrPaste(target, draggedObjects))
                return DropTargetFeedback.NoFeedback;

            // The feedback is always Copy, even when the drop will run as a move.
            return DropTargetFeedback.Copy;
        }

        public override IEnumerable<object> GetSelectedObjects()
        {
            // From the base selection only station and tag nodes are kept, and then the tracked
            // references are appended. A tagged object therefore appears as its reference, not as
            // the raw object.
            return base.GetSelectedObjects().Where(o => o is Station || o is ProjectObjectTag).Concat(_selNodes);
        }

        protected override bool IsNodeSelected(object obj)
        {
            return base.IsNodeSelected(obj) || _selNodes.Contains(obj);
        }

        protected override void ClearSelection()
        {
            _selNodes.Clear();
            base.ClearSelection();
        }

        protected override void SetNodeSelected(object obj, bool selected)
        {
            if (obj is SpecialNodeReference sRef)
            {
                if (selected)
                    _selNodes.Add(sRef);
                else
                    _selNodes.Remove(sRef);

                base.SetNodeSelected(sRef.ReferencedObject, selected);
            }
            else
            {
                base.SetNodeSelected(obj, selected);
            }
        }


        protected override void Drop(object target, object[] objects, bool copy)
        {
            try
            {
                // The whole drop forms one undo step. On an exception the step is logged and
                // rolled back, and the finally block closes it in every case.
                Project.UndoContext.BeginUndoStep(StationManagement.Browsers.ProjectBrowser.DRAG_DROP_OPERATION);

                DoDropOrPaste(target, objects, copy);
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex);
                Project.UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
        }
    }

    public class TagBrowser : StationBrowserBase, IStationBrowser
    {
        /// <summary>
        /// Registers the clipboard edit action for tags once, before the first browser is created.
        /// </summary>
        static TagBrowser()
        {
            ClipboardHandler.RegisterAction(typeof(ProjectObjectTag), new TagEditAction());
        }

        public TagBrowser() : base("TagBrowser", stn => new TagTreeModel(stn))
        {
        }

        public bool CanRemoveSelectedItems()
        {
            // Only entries directly under a tag count; selecting a tag node alone does not enable
            // removal.
            return TreeView.GetSelectedNodes().Where(tn => tn.Parent?.Object is ProjectObjectTag).Any();
        }

        public void RemoveSelectedItems()
        {
            // Takes a snapshot of the selection so the loop does not read the live selection while
            // removals run.
            foreach (var tn in TreeView.GetSelectedNodes().ToArray())
            {
                // This detaches the object from this one tag only. It stays in the station and in
                // any other tags.
                if (tn.Parent?.Object is ProjectObjectTag tag &&
                    tn.Object is SpecialNodes.SpecialNodeReference sRef && sRef.ReferencedObject is ProjectObject po)
                    tag.RemoveObject(po);
            }
        }

        protected override void InitToolHostControl(ToolHostControl ctl)
        {
            ObjectToolControls.Setup.RegisterToolsFree(ctl);
            ElementToolControls.Setup.RegisterToolsFree(ctl);

            // The full tool sets are added only at the internal feature level. Failures there are
            // swallowed, and the free tools registered above remain.
            if (AppConfiguration.FeatureLevel == FeatureLevel.Internal)
            {
                try
                {
                    ObjectToolControls.Setup.RegisterTools(ctl);
                    ElementToolControls.Setup.RegisterTools(ctl);
                }
                catch
                {
                }
            }
        }

        public string[] GetSubscribedCommands()
        {
            return new string[] { "BrowserCollapse" };
        }

        public void OnUpdateCommand(UpdateCommandUIEventArgs e)
        {
            switch (e.Id)
            {
                case "BrowserCollapse":
                    // Collapse is enabled only once a tree model exists.
                    e.Enabled = _treeView.TreeModel != null;
                    break;
            }
        }

        public void OnExecuteCommand(ExecuteCommandEventArgs e)
        {
            switch (e.Id)
            {
                case "BrowserCollapse":
                    _treeView.Refresh(false);
                    break;
            }
        }
    }


    class TagEditAction : IEditAction
    {
        public bool CanPaste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
        {
            return TagTreeModel.CanDropOrPaste(pasteTarget, objectsToPaste.Select(pd => pd.Object));
        }

        public void Paste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
        {
            TagTreeModel.DoDropOrPaste(pasteTarget, objectsToPaste.Select(pd => pd.Object), pasteInfo.Copy);
        }

        public bool CanDelete(List<object> objectsToDelete)
        {
            // Delete applies only when every item is a tag; an empty list also passes.
            return objectsToDelete.All(o => o is ProjectObjectTag);
        }

        public void Delete(bool isMoving, List<object> objectsToDelete)
        {
            foreach (var tag in objectsToDelete.OfType<ProjectObjectTag>())
            {
                // Only tags whose parent is a station are removed; any other tags are ignored.
                if (tag.Parent is Station stn)
                    stn.Tags.Remove(tag);
            }
        }
    }
}
