using System;
using System.Linq;
using System.Collections.Generic;

using ValleTia.GUISupport.Clipboard;
using ValleTia.SpecialNodes;
using ValleTia.StationManagement.Clipboard;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;

using RobotStudio.API.Internal;
using Logger = ABB.Robotics.RobotStudio.Logger;
using System.Windows.Forms;
using ValleTia.GUISupport;
using static ABB.Robotics.RobotStudio.Project;


namespace ValleTia.ClipboardManager
{
    /// <summary>
    /// Class to act as common location for GraphicComponent object 
    /// copy paste and move functionality as well as a few special cases 
    /// </summary>
    public static class ProjectObjectClipboardHandler
    {
        /// <summary>
        /// Registers new object fuctionality to the ClipboardManager
        /// this needs to be called to enable actions for copy,cut and paste of all 
        /// special node elements  
        /// </summary>
        public static void Register()
        {
            ClipboardHandler.RegisterAction(typeof(RsActionInstruction), new InstructionHandler());
            ClipboardHandler.RegisterAction(typeof(RsMoveInstruction), new InstructionHandler());
            ClipboardHandler.RegisterAction(typeof(RsPathCallInstruction), new InstructionHandler());
            ClipboardHandler.RegisterAction(typeof(RsJointTarget), new JointTargetHandler());
            ClipboardHandler.RegisterAction(typeof(RsPathProcedure), new PathProcedureHandler());
            ClipboardHandler.RegisterAction(typeof(RsTarget), new TargetHandler());
            ClipboardHandler.RegisterAction(typeof(RsTask), new TaskHandler());
            ClipboardHandler.RegisterAction(typeof(RsToolData), new ToolDataHandler());
            ClipboardHandler.RegisterAction(typeof(RsWorkObject), new WorkObjectHandler());
            ClipboardHandler.RegisterAction(typeof(SpecialNodeDataDeclarations), new SpecialNodeDataDeclarationsHandler());
            ClipboardHandler.RegisterAction(typeof(SpecialNodeJointTargets), new SpecialNodesJointtargetsHandler());
            ClipboardHandler.RegisterAction(typeof(SpecialNodePaths), new SpecialNodePathsHandler());
            ClipboardHandler.RegisterAction(typeof(SpecialNodeTargets), new SpecialNodeTargetsHandler());
            ClipboardHandler.RegisterAction(typeof(SpecialNodeWobjObjectFrame), new WorkObjectHandler());
            ClipboardHandler.RegisterAction(typeof(ConveyorConnection), new ConveyorConnectionHandler());
            // Deletes started elsewhere through StationsHelper go through the same checks and
            // steps as this class.
            StationsHelper.OnDeleteSelection += new EventHandler(StationServices_OnDeleteSelection);
        }

        /// <summary>
        /// Checks if the selected objects can be cut and moved to the clipboard.
        /// </summary>
        /// <param name="selection">The selected objects</param>
        /// <returns>True if the selection of objects is valid and can be cut and moved to the clipboard</returns>
        public static bool CanCutSelectionAndMoveToClipboard(IEnumerable<object> selection)
        {
            // Editing is refused while the station is locked or a simulation is running or paused.
            if (StationOperation.Locked || Simulator.State == SimulationState.Running || Simulator.State == SimulationState.Paused)
                return false;

            // An empty selection cannot be cut.
            if (!selection.Any())
                return false;

            foreach (object o in selection)
            {
                if (!CanCutObject(o))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Cuts the supplied selection and moves it to the clipboard. Does not check if selection can be cut.
        /// </summary>
        /// <param name="selection">The objects to Cut</param>
        public static void CutSelectionAndMoveToClipboard(IEnumerable<object> selection)
        {
            // A null selection is ignored.
            if (selection == null)
                return;

            ClipboardHandler.CutSelectionAndMoveToClipboard(selection);
        }

        /// <summary>
        /// Checks if the selected objects can be copied and moved to the clipboard.
        /// </summary>
        /// <param name="selection">The objects to copy</param>
        /// <returns>True if the selection of objects is valid and can be copied and moved to the clipboard</returns>
        public static bool CanCopySelectionAndMoveToClipboard(IEnumerable<object> selection)
        {
            if (StationOperation.Locked || Simulator.State == SimulationState.Running || Simulator.State == SimulationState.Paused)
                return false;

            // An empty selection cannot be copied.
            if (!selection.Any())
                return false;

            foreach (object o in selection)
            {
                if (!CanCopyObject(o))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the supplied selection and moves it to the clipboard. Does not check if selection can be copied.
        /// </summary>
        /// <param name="selection">The objects to copy</param>
        public static void CopySelectionAndMoveToClipboard(IEnumerable<object> selection)
        {
            ClipboardHandler.CopySelectionAndMoveToClipboard(selection);
        }

        /// <summary>
        /// Checks if the CurrentSelection can be deleted.
        /// </summary>
        /// <returns>True if the CurrentSelection can be deleted.</returns>
        public static bool CanDeleteSelection()
        {
            if (StationOperation.Locked || Simulator.State == SimulationState.Running || Simulator.State == SimulationState.Paused)
                return false;

            var currentSelection = Selection.SelectedObjects;

            // A null or empty selection cannot be deleted.
            if (currentSelection == null || currentSelection.Count == 0)
                return false;

            // Every selected object must pass; one refusal blocks the whole delete. Types handled
            // above the final check skip ClipboardHandler.CanDeleteObject.
            foreach (object o in currentSelection)
            {
                //You can never delete a ProjectObject in Basic feature level.
                if (AppConfiguration.FeatureLevel == FeatureLevel.Basic &&
                    o is ProjectObject)
                {
                    return false;
                }

                if (o is Station)
                    return false;

                if (o is GraphicComponent)
                {
                    if (GraphicComponentHandler.CanDelete(o as GraphicComponent))
                        continue;
                    return false;
                }

                if (o is Body)
                {
                    if (GraphicComponentHandler.CanDelete(o as Body))
                        continue;
                    return false;
                }

                // A controller cannot be recreated, so deleting it here is never allowed.
                if (o is RsIrc5Controller)
                {
                    //Deleting a controller is not handled nicely by the system, since it can't be recreated. As such - deleting a controller outside undo is
                    // not allowed.
                    return false;
                }

                if (o is Frame)
                {
                    if (FrameHandler.CanDelete(o as Frame))
                        continue;
                    return false;
                }

                if (o is SpecialNodeAttachment)
                {
                    var attachment = o as SpecialNodeAttachment;
                    if (AttachmentHandler.CanDelete(attachment))
                        continue;
                    return false;
                }

                if (o is CollisionSet)
                {
                    if (CollisionSetHandler.CanDelete(o as CollisionSet))
                        continue;
                    return false;
                }

                if (o is SpecialNodeCollisionObject)
                {
                    if (((SpecialNodeCollisionObject)o).CanDelete())
                        continue;
                    return false;
                }
                if (o is Camera)
                    continue;

                if (o is Markup)
                    continue;

                if (o is ProjectObjectTag)
                    continue;

                if (o is ClipPlane)
                    continue;

                if (o is PointCloud)
                    continue;

                if (o is Light)
                {
                    //Can not delete default light
                    if (((Light)o).Type == LightType.Default)
                        return false;
                    else
                        continue; //next iteration
                }

                if (o is PhysicsConstraint)
                {
                    //Can not delete temporary PhysicsConstraint
                    GraphicComponent parentComponent = ((PhysicsConstraint)o).Parent as GraphicComponent;
                    // A constraint whose parent component has a library is taken as temporary and
                    // cannot be deleted.
                    if (parentComponent != null && parentComponent.Library != null)
                        return false;
                    else
                        continue; //next iteration
                }

                //Check if delete is allowed
                if (!ClipboardHandler.CanDeleteObject(o))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes the CurrentSelection. Does not check if selection can be deleted.
        /// </summary>
        public static void DeleteSelection()
        {
            // The selection is copied to an array first because it is cleared before deleting;
            // iterating the live collection after Clear would see nothing.
            object[] objects = Selection.SelectedObjects.ToArray();
            if (objects.Length == 0)
                return;
            if (!AcknowledgeDelete(objects))
                return;

            Selection.SelectedObjects.Clear();

            Dictionary<Type, List<object>> divided = new Dictionary<Type, List<object>>();
            foreach (object obj in objects)
            {
                List<object> list;

                if (!divided.TryGetValue(obj.GetType(), out list))
                {
                    list = new List<object>();
                    divided.Add(obj.GetType(), list);
                }

                list.Add(obj);
            }

            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Objects without a registered edit action are removed one at a time here and
                // taken out of their type group, so the grouped delete below only gets objects a
                // handler is registered for.
                for (int i = 0; i < objects.Length; ++i)
                {
                    if (!ClipboardHandler.IsEditActionRegistered(objects[i]))
                    {
                        RemoveObject(false, objects[i]);
                        divided[objects[i].GetType()].Remove(objects[i]);
                    }
                }

                // One Delete call per runtime type, so each registered handler receives all of its
                // objects in one batch. A group emptied by the loop above is still passed, as an
                // empty list.
                foreach (List<object> divObjs in divided.Values)
                    ClipboardHandler.Delete(false, divObjs);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Checks if we can Paste the objects on the clipboard into a specified node
        /// in the object tree. All handled via the ClipboardManager now.
        /// </summary>
        /// <param name="target">The target.</param>
        public static bool CanPasteClipboardObjectsToSelectedNode(object target)
        {
            if (target == null)
                return false;

            var objectsToPaste = ClipboardHandler.GetClipboardObjects();
            if (objectsToPaste.Length == 0)
                return false;

            // A clipboard that keeps its objects means the paste is a move, not a copy.
            bool copy = !ClipboardHandler.ClipboardKeepsObjects;

            return CanPaste(objectsToPaste, target, copy, true);
        }
        
        /// <summary>
        /// Pastes the objects that are on the clipboard into the selected node.
        /// </summary>
        /// <param name="targetObject">The target object.</param>
        public static void PasteClipboardObjectsToSelectedNode(object targetObject)
        {
            if (targetObject == null)
                return;

            PasteInfo pasteInfo = new PasteInfo(!ClipboardHandler.ClipboardKeepsObjects, true);

            // When the clipboard keeps its objects the undo step gets an empty text; otherwise it
            // is labelled as a paste.
            string undoText = ClipboardHandler.ClipboardKeepsObjects ? String.Empty : ClipboardRes.UNDO_PASTE;
            UndoContext.BeginUndoStep(undoText);
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // The registered handlers get the first chance; only when they decline is each
                // clipboard object pasted one by one.
                if (!ClipboardHandler.TryPasteClipboard(targetObject, pasteInfo))
                {
                    foreach (PasteObjectData paste in ClipboardHandler.GetClipboardObjects())
                        PasteObject(paste, targetObject, pasteInfo);
                }
            }
            catch (Exception ex)
            {
                // On failure the whole undo step is rolled back, so a partly done paste leaves no
                // changes; EndUndoStep still runs in finally.
                UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
                Logger.AddMessage(new ExceptionLogMessage(ClipboardRes.PASTE_FAILED, ex));
            }
            finally
            {
                UndoContext.EndUndoStep();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Moves objects to a target catching exceptions.
        /// </summary>
        public static void MoveObjects(object[] objectsToMove, object targetObject)
        {
            // An empty move opens no undo step.
            if (objectsToMove.Length == 0)
                return;

            UndoContext.BeginUndoStep(ClipboardRes.UNDO_MOVE_OBJECTS);
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                if (!ClipboardHandler.TryMoveObjects(objectsToMove, targetObject))
                {
                    PasteInfo pasteInfo = new PasteInfo(false);
                    foreach (object o in objectsToMove)
                    {
                        // The parent is read before RemoveObject, because after removal the object
                        // may no longer have one; it is passed on as the original parent for the
                        // paste.
                        object parent = TryGetParent(o);
                        // GraphicComponents are not removed before pasting, so their RobotSystem
                        // links survive the move; other objects are removed first and then pasted
                        // under the target.
                        if (!(o is GraphicComponent)) //To prevent RobotSystem links from being lost
                            RemoveObject(true, o);
                        PasteObject(new PasteObjectData(o, parent), targetObject, pasteInfo);
                    }
                }
            }
            catch (Exception)
            {
                // Rolls back every removal and paste made so far in this move, so a failure part
                // way leaves nothing half moved.
                UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
                Logger.AddMessage(new LogMessage(ClipboardRes.MOVE_FAILED, LogMessageSeverity.Error));
            }
            finally
            {
                UndoContext.EndUndoStep();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Copies objects to a target catching exceptions.
        /// </summary>
        public static void CopyObjects(object[] objects, object target)
        {
            UndoContext.BeginUndoStep(ClipboardRes.UNDO_COPY_OBJECTS);
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                if (!ClipboardHandler.TryCopyObjects(objects, target))
                {
                    PasteInfo pasteInfo = new PasteInfo(true);
                    foreach (object o in objects)
                        PasteObject(new PasteObjectData(o, TryGetParent(o)), target, pasteInfo);
                }
            }
            catch (Exception)
            {
                UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
                Logger.AddMessage(new LogMessage(ClipboardRes.COPY_FAILED, LogMessageSeverity.Error));
            }
            finally
            {
                UndoContext.EndUndoStep();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Every object must be pasteable for the whole set to be allowed; an empty array returns
        /// true.
        /// </summary>
        public static bool CanPaste(object[] objects, object target, bool copy, bool fromClipboard)
        {
            PasteInfo pasteInfo = new PasteInfo(copy, fromClipboard);

            for (int i = 0; i < objects.Length; ++i)
            {
                if (!CanPaste(new PasteObjectData(objects[i], null), target, pasteInfo))
                    return false;
            }
            return true;
        }

        //This method may not throw exceptions since it is currently called in controlled environment,
        //i.e. all exceptions are caught and handled.
        public static bool CanPaste(PasteObjectData objectToPaste, object target, PasteInfo pasteInfo)
        {
            if (StationOperation.Locked || Simulator.State == SimulationState.Running || Simulator.State == SimulationState.Paused)
                return false;

            // A target whose own chain of parents, itself included, holds a cut object cannot take
            // a paste, since that object is waiting to be moved.
            if (target is ProjectObject)
            {
                //we can't paste to an object at the moment it is cut.
                var parents = ((ProjectObject)target).GetAllParents(true);
                if (parents.Any(po => ClipboardHandler.IsCut(po)))
                    return false;
            }

            if (objectToPaste.Object is Station)
                return false;

            if (objectToPaste.Object is GraphicComponent)
                return GraphicComponentHandler.CanPaste(objectToPaste.Object as GraphicComponent, target, pasteInfo.Copy, pasteInfo.FromClipboard);

            if (objectToPaste.Object is Body)
                return GraphicComponentHandler.CanPaste(objectToPaste.Object as Body, target, pasteInfo.Copy, pasteInfo.FromClipboard);

            if (objectToPaste.Object is Frame)
                return FrameHandler.CanPaste(objectToPaste.Object as Frame, target, pasteInfo.Copy, pasteInfo.FromClipboard);

            return ClipboardHandler.CanPaste(objectToPaste, target, pasteInfo);
        }

        //----------------------------------------------------------------------------------- 
        // Support methods
        //-----------------------------------------------------------------------------------

        //This method could be part of RS Core. If developers only need a default behaviour on delete,
        //it's easier to put them in RS Core
        private static bool AcknowledgeDelete(object[] selection)
        {
            //Confirm (if option is set) deletion of Robot Targets
            if (selection.Any(o => o is RsTarget || o is RsJointTarget))
            {
                // When the option is off, targets are deleted without asking; when on, only a Yes
                // answer lets the delete go ahead.
                bool confirmOption = (bool)Options.GetValue("RobotStudio", "Clipboard.AckDeleteTargetDialog");
                return (!confirmOption || 
                    ProjectObjectClipboardUI.ConfirmDeleteTargetDialog() == DialogResult.Yes);
            }

            //Use standard behaviour (in all other cases).
            return ClipboardHandler.AcknowledgeDelete();
        }

        private static bool CanCopyObject(object objectToCopy)
        {
            // At the Basic feature level no ProjectObject may be copied.
            if (AppConfiguration.FeatureLevel == FeatureLevel.Basic && objectToCopy is ProjectObject)
                return false;

            if (objectToCopy is SpecialNodeLinks ||
                objectToCopy is SpecialNodePaths ||
                objectToCopy is SpecialNodeDataDeclarations ||
                objectToCopy is SpecialNodeJointTargets ||
                objectToCopy is SpecialNodeModelFrames ||
                objectToCopy is SpecialNodeTargets ||
                objectToCopy is SpecialNodeDefaultElements ||
                objectToCopy is RsIrc5Controller ||
                objectToCopy is RsTask ||
                objectToCopy is Mechanism ||
                objectToCopy is Station)
            {
                return false;
            }

            if (objectToCopy is RsToolData)
                return ToolDataHandler.CanCopyAndMoveToClipboard(objectToCopy as RsToolData);

            return ClipboardHandler.CanCopyObject(objectToCopy);
        }

        private static bool CanCutObject(object objectToCut)
        {
            // At the Basic feature level no ProjectObject may be cut.
            if (AppConfiguration.FeatureLevel == FeatureLevel.Basic && objectToCut is ProjectObject)
                return false;

            if (objectToCut is SpecialNodeLinks ||
                objectToCut is SpecialNodePaths ||
                objectToCut is SpecialNodeDataDeclarations ||
                objectToCut is SpecialNodeJointTargets ||
                objectToCut is SpecialNodeModelFrames ||
                objectToCut is SpecialNodeTargets ||
                objectToCut is SpecialNodeDefaultElements ||
                objectToCut is RsTarget ||
                objectToCut is RsIrc5Controller ||
                objectToCut is RsTask ||
                objectToCut is Station)
            {
                return false;
            }

            if (objectToCut is GraphicComponent)
                return GraphicComponentHandler.CanCutAndMoveToClipboard(objectToCut as GraphicComponent);

            if (objectToCut is Body)
                return GraphicComponentHandler.CanCutAndMoveToClipboard(objectToCut as Body);

            if (objectToCut is RsToolData)
                return ToolDataHandler.CanCutAndMoveToClipboard(objectToCut as RsToolData);

            return ClipboardHandler.CanCutObject(objectToCut);
        }

        private static bool CanPaste(PasteObjectData[] objectsToPaste, object target, bool copy, bool fromClipboard)
        {
            PasteInfo pasteInfo = new PasteInfo(copy, fromClipboard);

            for (int i = 0; i < objectsToPaste.Length; ++i)
            {
                if (!CanPaste(objectsToPaste[i], target, pasteInfo))
                    return false;
            }
            return true;
        }

        private static void PasteObject(PasteObjectData objectToPaste, object targetObject, PasteInfo pasteInfo)
        {
            if (objectToPaste.Object is GraphicComponent)
                GraphicComponentHandler.Paste(objectToPaste.Object as GraphicComponent, targetObject, pasteInfo.Copy, objectToPaste.OriginalParent);
            else if (objectToPaste.Object is Body)
                GraphicComponentHandler.Paste(objectToPaste.Object as Body, targetObject, pasteInfo, objectToPaste.OriginalParent);
            else if (objectToPaste.Object is Frame)
                FrameHandler.Paste(objectToPaste.Object as Frame, targetObject, pasteInfo.Copy);
            else
                ClipboardHandler.PasteObject(objectToPaste, targetObject, pasteInfo);
        }

        //GraphicComponents have to be deleted one by one, since there could be dependencies (joints) between them
        //Notice that since this method (possibly) can cause an exception, in the event where GraphicComponent X
        //depends on GraphicComponent Y, then we cannot guarantee that Y has not been removed if X has not.
        private static void RemoveObject(bool isMoving, object obj)
        {
            // This is an if, not the start of the else-if chain, so a GraphicComponent still falls
            // through to the chain below and then to ClipboardHandler.RemoveObject.
            if (obj is GraphicComponent)
                GraphicComponentHandler.Remove(obj as GraphicComponent);

            if (obj is Body)
                GraphicComponentHandler.Remove(obj as Body);
            else if (obj is CollisionSet)
                CollisionSetHandler.Remove(obj as CollisionSet);
            else if (obj is Frame)
                FrameHandler.Remove(obj as Frame);
            else if (obj is SpecialNodeAttachment)
                AttachmentHandler.Remove(obj as SpecialNodeAttachment);
            else if (obj is SpecialNodeCollisionObject)
                ((SpecialNodeCollisionObject)obj).Delete();
            else if (obj is Camera)
            {
                Station station = ((Camera)obj).Parent as Station;
                if (station != null)
                    station.Cameras.Remove((Camera)obj);
            }
            else if (obj is Markup)
            {
                Station station = ((Markup)obj).Parent as Station;
                if (station != null)
                    station.Markups.Remove((Markup)obj);
            }
            else if (obj is Light)
            {
                Station station = ((Light)obj).Parent as Station;
                if (station != null)
                    station.Lights.Remove((Light)obj);
            }
            else if (obj is ProjectObjectTag)
            {
                Station station = ((ProjectObjectTag)obj).Parent as Station;
                if (station != null)
                    station.Tags.Remove((ProjectObjectTag)obj);
            }
            else if (obj is ClipPlane)
            {
                ClipPlane cp = (ClipPlane)obj;
                Station station = cp.Parent as Station;
                if (station != null)
                {
                    station.ClipPlanes.Remove(cp);
                }
                // Every graphic view showing this clip plane has it cleared, so no view still uses
                // a plane that has left the station.
                foreach (var graphicControl in GraphicControl.GetAllGraphicControls())
                {
                    if (graphicControl.ClipPlane == cp)
                        graphicControl.ClipPlane = null;
                }
            }
            else if (obj is PointCloud)
            {
                PointCloud pc = (PointCloud)obj;
                Station station = pc.Parent as Station;
                if (station != null)
                {
                    station.PointClouds.Remove(pc);
                }
            }
            else if (obj is PhysicsConstraint)
            {
                var parent = ((PhysicsConstraint)obj).Parent;
                if (parent is Station)
                    ((Station)parent).PhysicsConstraints.Remove((PhysicsConstraint)obj);
            }

            // Always runs after any type-specific removal above, whatever the object type.
            ClipboardHandler.RemoveObject(isMoving, obj);
        }

        private static ProjectObject TryGetParent(object o)
        {
            if (o is ProjectObject)
                return ((ProjectObject)o).Parent;
            return null;
        }

        private static void StationServices_OnDeleteSelection(object sender, EventArgs e)
        {
            // The delete runs only when the current selection passes the delete checks.
            if (CanDeleteSelection())
                DeleteSelection();
        }
    }
}
