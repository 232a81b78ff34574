using ValleTia.Controller.SystemFromLayout;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.ClipboardManager
{
    public class MechanismHandler
    {
        public static bool CanDelete(Mechanism mech)
        {
            // Mechanisms bound to a task of an IRC5 controller are part of a robot system and
            // cannot be deleted here.
            if (mech.Task != null && mech.Task.Parent is RsIrc5Controller)
            {
                // -- Not allowed to delete component if its Task belongs to a controller
                return false;
            }

            // The layout wizard builds the system from the current components, so deletes are
            // blocked while it runs.
            if (SystemFromLayoutWizard.Working)
            {
                //Not allowed to modify components
                return false;
            }

            return true;
        }


        public static bool CanPaste(Mechanism obj, object target, bool copy, bool fromClipboard)
        {
            if (target is Station)
            {
                return true;
            }
            else if ((target is Mechanism) && !copy && (!fromClipboard)) //Check target mechanisms only on cut-paste
            { 
                return AttachmentManager.AttachHandler.CanAttach(obj, target);
            }
            if (target is SmartComponent)
            {
                return true;
            }
            return false;
        }
    }
}
