using System;
using System.IO;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.Controller
{
    /// <summary>
    /// Helpers for the station's virtual controllers.
    /// </summary>
    public static class VcUtils
    {
        /// <summary>
        /// The controller the selection is in: the first selected object that is a controller or
        /// lies below one.
        /// </summary>
        public static RsIrc5Controller GetSelectedController()
        {
            foreach (object obj in Selection.SelectedObjects)
            {
                for (ProjectObject po = obj as ProjectObject; po != null; po = po.Parent)
                {
                    if (po is RsIrc5Controller ctrl)
                        return ctrl;
                }
            }
            return null;
        }

        /// <summary>
        /// The controller's system name: the name of its system folder, else the controller name.
        /// </summary>
        public static string GetSystemNameFromController(RsIrc5Controller controller)
        {
            if (controller == null)
                return string.Empty;
            string path = controller.SystemPath;
            if (!string.IsNullOrEmpty(path))
            {
                string name = Path.GetFileName(path.TrimEnd('\\', '/'));
                if (!string.IsNullOrEmpty(name))
                    return name;
            }
            return controller.Name;
        }
    }
}
