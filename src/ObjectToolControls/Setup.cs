using System;
using ABB.Robotics.RobotStudio.Environment;
using RobotStudio.API.Internal.Forms;

namespace ValleTia.ObjectToolControls
{
    /// <summary>
    /// The tools of the object browsers' tool strips: the edit commands on the selected objects.
    /// </summary>
    public static class Setup
    {
        private static readonly string[] FreeTools = { "EditCut", "EditCopy", "EditPaste", "EditDelete" };
        private static readonly string[] MoreTools = { "EditRename" };

        public static void RegisterToolsFree(ToolHostControl ctl)
        {
            foreach (string id in FreeTools)
                ctl.AddTool(CommandBarButton.FromID(id));
        }

        public static void RegisterTools(ToolHostControl ctl)
        {
            foreach (string id in MoreTools)
                ctl.AddTool(CommandBarButton.FromID(id));
        }
    }
}
