/*
 * Edit handler that passes cut, copy, paste and delete, along with their checks, straight to
 * ProjectObjectClipboardHandler, and decides by itself whether an object may be renamed. Register
 * adds an instance of it to EditCommands.
 */
using System.Collections.Generic;
using ValleTia.GUISupport.Clipboard;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;

namespace ValleTia.ClipboardManager
{
    public class ProjectObjectEditHandler : DefaultEditHandler
    {
        public static void Register()
        {
            EditCommands.AddHandler(new ProjectObjectEditHandler());
        }

        public override bool CanCutSelectionAndMoveToClipboard(IEnumerable<object> objs)
        {
            return ProjectObjectClipboardHandler.CanCutSelectionAndMoveToClipboard(objs);
        }

        public override bool CanCopySelectionAndMoveToClipboard(IEnumerable<object> objs)
        {
            return ProjectObjectClipboardHandler.CanCopySelectionAndMoveToClipboard(objs);
        }

        public override bool CanPasteClipboardObjectsToSelectedNode(object obj)
        {
            return ProjectObjectClipboardHandler.CanPasteClipboardObjectsToSelectedNode(obj);
        }

        public override bool CanDeleteSelection()
        {
            return ProjectObjectClipboardHandler.CanDeleteSelection();
        }

        public override bool CanRename(object obj)
        {
            // At the Basic feature level no project object may be renamed, whatever its type.
            if (GUISupport.AppConfiguration.FeatureLevel == GUISupport.FeatureLevel.Basic &&
                obj is ProjectObject)
            {
                return false;
            }

            // A missing active window, or one whose control is not a station browser, refuses the
            // rename, so renaming works only from a station browser.
            if (ABB.Robotics.RobotStudio.Environment.Window.ActiveWindow == null ||
                ABB.Robotics.RobotStudio.Environment.Window.ActiveWindow.Control as ValleTia.StationManagement.Browsers.IStationBrowser == null)
            {
                return false;
            }

            // Renaming is also blocked while the station is locked or the simulator is in any
            // state other than stopped or paused.
            if (StationOperation.Locked ||
                (Simulator.State != SimulationState.Stopped &&
                Simulator.State != SimulationState.Paused))
            {
                return false;
            }

            if (obj is GraphicComponent || obj is Body)
            {
                // Graphic components and bodies may be renamed unless they belong to a library.
                return !ValleTia.StationLogic.ObjectServices.IsLibraryChild(obj);
            }

            if (obj is Frame)
            {
                // Only frames directly under the station may be renamed; any other frame falls
                // through to the final false.
                if ((obj as Frame).Parent is Station)
                {
                    return true;
                }
            }
            else if (obj is CollisionSet) 
            { 
                return true; 
            }
            else if (obj is RsDataDeclaration)
            {
                string name = (obj as RsDataDeclaration).Name;
                // The declarations named wobj0 and tool0 keep their names; any other declaration
                // may be renamed.
                if (name != "wobj0" && name != "tool0")
                {
                    return true; 
                }
            }
            else if (obj is RsPathProcedure)
            {
                return true;
            }
            else if (obj is RsTarget)
            {
                return true;
            }
            else if (obj is Camera)
            {
                return true;
            }
            else if (obj is Markup)
            {
                return true;
            }
            else if (obj is Light)
            {
                // The default light cannot be renamed.
                return (obj as Light).Type != LightType.Default;
            }
            else if (obj is ProjectObjectTag) 
            { 
                return true;
            }
            else if (obj is ClipPlane)
            {
                return true;
            }
            else if (obj is PointCloud)
            {
                return true;
            }
            else if (obj is RobotStudio.API.Internal.PhysicsConstraint)
            {
                return true;
            }

            // Any type not listed above cannot be renamed.
            return false;
        }

        /// <summary>
        /// The operations below only delegate and hold no state of their own.
        /// </summary>
        public override void CutSelectionAndMoveToClipboard(IEnumerable<object> objs)
        {
            ProjectObjectClipboardHandler.CutSelectionAndMoveToClipboard(objs);
        }

        public override void CopySelectionAndMoveToClipboard(IEnumerable<object> objs)
        {
            ProjectObjectClipboardHandler.CopySelectionAndMoveToClipboard(objs);
        }

        public override void PasteClipboardObjectsToSelectedNode(object obj)
        {
            ProjectObjectClipboardHandler.PasteClipboardObjectsToSelectedNode(obj);
        }

        public override void DeleteSelection()
        {
            ProjectObjectClipboardHandler.DeleteSelection();
        }
    }
}
