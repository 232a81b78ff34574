/*
 * Static helpers that decide whether a graphic component or a body may be cut, deleted or pasted,
 * and that carry out the remove and paste steps. The cut and delete checks refuse anything inside
 * a library or a mechanism, and mechanisms themselves go to MechanismHandler for delete and paste.
 * Paste copies or moves the object under the target and, unless the user answers otherwise in the
 * reposition dialog, restores the global pose it had under its old parent.
 */
using ABB.Robotics.RobotStudio.Stations;
using System.Windows.Forms;
using ValleTia.StationLogic;

using MathRep = ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using RobotStudio.API.Internal;

namespace ValleTia.ClipboardManager
{
    public class GraphicComponentHandler
    {
        #region IMPLEMENTATION
        
        public static void Remove(GraphicComponent gfx)
        {
            // A component whose parent does not hold graphic components is left in place; nothing
            // is removed and no error is raised.
            IHasGraphicComponents parent = gfx.Parent as IHasGraphicComponents;
            if(null != parent)
            {
                #region InvokeDelete
                parent.GraphicComponents.Remove(gfx, true);
                #endregion
            }
        }
        
        public static void Remove(Body bdy)
        {
            #region InvokeDelete
            (bdy.Parent as Part).Bodies.Remove(bdy);
            #endregion
        }

        //-- CanCut

        public static bool CanCutAndMoveToClipboard(GraphicComponent gfx)
        {
            // Refused when the component sits inside a library or inside a mechanism; CanDelete
            // uses the same test for components that are not mechanisms.
            return !(
              ObjectServices.IsLibraryChild(gfx)
              ||
              ObjectServices.IsMechanismChild(gfx)
                );
        }

        public static bool CanCutAndMoveToClipboard(Body bdy)
        {
            return !(
              ObjectServices.IsLibraryChild(bdy)
              ||
              ObjectServices.IsMechanismChild(bdy)
                );
        }

        public static bool CanDelete(GraphicComponent gfx)
        {

            // A mechanism is judged by MechanismHandler alone, so the library and mechanism-child
            // test below does not apply to it.
            Mechanism mech = gfx as Mechanism;

            if (mech != null)
            {
                return MechanismHandler.CanDelete(mech);
            }
            
            return !(
              ObjectServices.IsLibraryChild(gfx)
              ||
              ObjectServices.IsMechanismChild(gfx)
                );
        }

        public static bool CanDelete(Body bdy)
        {
            return !(
              ObjectServices.IsLibraryChild(bdy)
              ||
              ObjectServices.IsMechanismChild(bdy)
                );
        }

        //-- CanPaste

        public static bool CanPaste(GraphicComponent gfxComp, object target, bool copy, bool fromClipboard)
        {
            if (false == copy) // See if the component is trying to be pasted inside itself.
            {
                // Walks from the target up through its parents, so a move into the component
                // itself or any of its descendants is refused, e.g. cutting a group and pasting it
                // into a child of that group.
                for (ProjectObject ancestor = target as ProjectObject; ancestor != null; ancestor = ancestor.Parent)
                {
                    if (ancestor == gfxComp)
                    {
                        return false;
                    }
                }
            }

            // Order matters here: mechanisms go to MechanismHandler before any target type is
            // looked at, and a Station target then accepts every other component.
            if (gfxComp is Mechanism)
            {
                return MechanismHandler.CanPaste(gfxComp as Mechanism, target, copy, fromClipboard);  
            }

            if (target is Station)
            {
                return true;
            }

            if (target is SmartComponent)
            {
                if ((target as SmartComponent).Library == null)
                {
                    return true;
                }
                return false;
            }

            if (target is GraphicComponentGroup)
            {
                if (ObjectServices.IsLibraryOrChild(target))
                {
                    return false;
                }
                return true;
            }
            // A mechanism target, like the plain graphic component target in the last check, is
            // accepted only on a cut-paste within the session (not a copy, not from the
            // clipboard), and then only if the attach handler allows it.
            if ((target is Mechanism) && !copy && (!fromClipboard))//Check target mechanisms only on cut-paste
            {
                return AttachmentManager.AttachHandler.CanAttach(gfxComp, target);
            }

            // A Conveyor with no library is refused here; one with a library goes on to the last
            // check.
            if (target is Conveyor && (target as Conveyor).Library == null)
            {
                return false;
            }

            return target is GraphicComponent && !copy && !fromClipboard && AttachmentManager.AttachHandler.CanAttach(gfxComp, target);
        }

        public static bool CanPaste(Body bdy, object target, bool copy, bool fromClipboard)
        {
            // A body goes only into a Part that is neither a library nor inside one.
            if (ObjectServices.IsLibraryOrChild(target))
            {
                return false;
            }

            return target is Part;
        }

        //-- Paste

        public static void Paste(GraphicComponent gfx, object target, bool copy, object oldParent)
        {
            // No is the default, so when no dialog is shown the old global pose is restored at the
            // end.
            DialogResult dr = DialogResult.No;
            MathRep.Matrix4 globalMatrix = gfx.Transform.GlobalMatrix;

            if (oldParent is IHasTransform)
            {
                IHasTransform oldPt = oldParent as ABB.Robotics.RobotStudio.Stations.IHasTransform;
                IHasTransform newPt = target as IHasTransform;

                if (oldPt != null && newPt != null)
                {
                    if (!oldPt.Transform.GlobalMatrix.AlmostEquals(newPt.Transform.GlobalMatrix))
                    {
                        dr = GUISupport.Clipboard.ClipboardUI.DialogRepositionObject(gfx.Name);
                    }
                    // Composes the old parent's global matrix with the component's local matrix to
                    // get the pose it had under oldParent. Example: old parent at x=100 and a
                    // local offset of x=10 give a global x=110; with the new parent at x=500 the
                    // frames differ, so the user is asked.
                    globalMatrix = oldPt.Transform.GlobalMatrix * gfx.Transform.Matrix;
                }
            }

            if (target is IHasGraphicComponents)
            {
                // Perform copy first if necessary.
                if (copy)
                {
                    // This is a copy action - create new gfx
                    gfx = StationsHelper.CopyComponent(gfx);
                    gfx.Name = NamingManager.GetUniqueNameFromBaseName(gfx.Name, gfx.GetType(), target);
                }

                // Move the gfx to its destination (if new, this is its real destination
                (target as IHasGraphicComponents).GraphicComponents.Add(gfx);
            }

            // Only a No answer writes back the saved global pose, and on a copy it is written to
            // the new copy; any other answer keeps the pose the component has after the Add.
            if (dr == DialogResult.No)
            {
                gfx.Transform.GlobalMatrix = globalMatrix;
            }
        }

        public static void Paste(Body bdy, object target, ValleTia.GUISupport.Clipboard.PasteInfo pi, object oldParent)
        {
            MathRep.Matrix4 globalMatrix = MathRep.Matrix4.Identity;

            if (oldParent is IHasTransform)
            {
                IHasTransform oldPt = oldParent as ABB.Robotics.RobotStudio.Stations.IHasTransform;
                IHasTransform newPt = target as IHasTransform;

                if (oldPt != null && newPt != null)
                {
                    if (!oldPt.Transform.GlobalMatrix.AlmostEquals(newPt.Transform.GlobalMatrix))
                    {
                        // The answer is stored on PasteInfo and the dialog is shown only while it
                        // is still None, so bodies pasted with the same PasteInfo are asked only
                        // once.
                        if (pi.RepositionAnswer == DialogResult.None)
                        {
                            pi.RepositionAnswer = GUISupport.Clipboard.ClipboardUI.DialogRepositionObjects();
                        }
                    }
                    globalMatrix = oldPt.Transform.GlobalMatrix * bdy.Transform.Matrix;
                }
            }

            if (pi.Copy && bdy == null)
            {
                //no bodies... skip
                return;
            }

            // On a copy a new body is made and added; on a move the same body is added to the
            // target Part.
            Body pastedBody = pi.Copy ? bdy.Copy() as Body : bdy;

            (target as Part).Bodies.Add(pastedBody);

            if (pi.RepositionAnswer == DialogResult.No)
            {
                pastedBody.Transform.GlobalMatrix = globalMatrix;
            }
        }
        #endregion
    }
}
