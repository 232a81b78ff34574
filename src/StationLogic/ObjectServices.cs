using System;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.StationLogic
{
    /// <summary>
    /// Where an object sits in the station tree: inside a library, inside a mechanism.
    /// </summary>
    public static class ObjectServices
    {
        /// <summary>
        /// True when an ancestor of the object is a component loaded from a library.
        /// </summary>
        public static bool IsLibraryChild(object obj)
        {
            ProjectObject po = obj as ProjectObject;
            return po != null && IsLibraryOrChild(po.Parent);
        }

        /// <summary>
        /// True when the object, or one of its ancestors, is a component loaded from a library.
        /// </summary>
        public static bool IsLibraryOrChild(object obj)
        {
            for (ProjectObject po = obj as ProjectObject; po != null; po = po.Parent)
            {
                GraphicComponent gc = po as GraphicComponent;
                if (gc != null && gc.Library != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when an ancestor of the object is a mechanism.
        /// </summary>
        public static bool IsMechanismChild(object obj)
        {
            ProjectObject po = obj as ProjectObject;
            for (ProjectObject parent = po != null ? po.Parent : null; parent != null; parent = parent.Parent)
            {
                if (parent is Mechanism)
                    return true;
            }
            return false;
        }
    }
}
