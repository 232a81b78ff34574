using System;
using ABB.Robotics.RobotStudio.Environment;
using RobotStudio.API.Internal.Forms;

namespace ValleTia.ElementToolControls
{
    /// <summary>
    /// The tools of the path browser's tool strip: the edit commands on the selected RAPID elements.
    /// </summary>
    public static class Setup
    {
        private static readonly string[] FreeTools = { "EditCopy", "EditPaste", "EditDelete", "EditRename" };
        private static readonly string[] MoreTools = { "EditCut" };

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
