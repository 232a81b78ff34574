/*
 * Decides whether objects may be attached to a target, and performs the attachment by editing the
 * station's attachment list. CanAttach checks one object at a time. The array overload runs that
 * check on every object, and DoAttach repeats it first, so DoAttach changes nothing unless every
 * object passes. DoAttach then swaps each object's current attachment for a new one to the target,
 * all inside one undo step that is rolled back if any step throws.
 */
using System;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.StationLogic;

namespace ValleTia.AttachmentManager
{
    /// <summary>
    /// Attaches components, mechanisms and frames to a component or mechanism of the same station.
    /// </summary>
    public static class AttachHandler
    {
        public static bool CanAttach(object obj, object target)
        {
            ProjectObject child = obj as ProjectObject;
            ProjectObject parent = target as ProjectObject;
            if (child == null || parent == null || child == parent)
                return false;
            if (!(child is GraphicComponent || child is Frame))
                return false;
            if (!(parent is GraphicComponent))
                return false;
            Station station = AttachmentSupport.GetStation(child);
            // Both objects must resolve to the same non-null station. An object outside any
            // station gives null and is refused.
            if (station == null || station != AttachmentSupport.GetStation(parent))
                return false;
            if (ObjectServices.IsLibraryChild(child) || ObjectServices.IsMechanismChild(child))
                return false;
            Attachment current = AttachmentSupport.GetAttachment(child);
            // An object already attached to this very parent is refused, so attaching it again is
            // not treated as a change.
            if (current != null && current.AttachmentParent == parent)
                return false;
            // No cycles: the target may not hang below the object being attached.
            return !AttachmentSupport.IsAttachedBelow(parent, child);
        }

        public static bool CanAttach(object[] objects, object target)
        {
            // A null or empty array is refused, so DoAttach never opens an undo step with nothing
            // in it.
            return objects != null && objects.Length > 0 && objects.All(o => CanAttach(o, target));
        }

        /// <summary>
        /// Attaches the objects to the target in one undo step; an object attached elsewhere is
        /// detached from there first. With updatePosition, each object moves to the target's place.
        /// </summary>
        public static void DoAttach(object[] objects, object target, bool updatePosition)
        {
            if (!CanAttach(objects, target))
                return;
            ProjectObject parent = (ProjectObject)target;
            Station station = AttachmentSupport.GetStation(parent);
            Project.UndoContext.BeginUndoStep("Attach");
            try
            {
                foreach (ProjectObject child in objects.Cast<ProjectObject>())
                {
                    // The current attachment is removed before the new one is added, so the child
                    // is moved rather than given a second parent. GetAttachment returns the first
                    // attachment holding the child.
                    Attachment old = AttachmentSupport.GetAttachment(child);
                    if (old != null)
                        station.Attachments.Remove(old);
                    // Copying the parent's global matrix puts the child at the parent's origin and
                    // orientation. When updatePosition is false, the child keeps its place in
                    // space.
                    if (updatePosition && child is IHasTransform c && parent is IHasTransform p)
                        c.Transform.GlobalMatrix = p.Transform.GlobalMatrix;
                    Attachment attachment = new Attachment();
                    attachment.AttachmentParent = parent;
                    attachment.AttachmentChild = child;
                    station.Attachments.Add(attachment);
                }
            }
            catch (Exception)
            {
                // Rollback undoes the attachments already changed in this loop before the
                // exception is rethrown. EndUndoStep in finally then closes the step.
                Project.UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
                throw;
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
        }
    }
}
