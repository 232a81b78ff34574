using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.ClipboardManager
{
    /// <summary>
    /// This class is trying to remove a CollisionSet element.
    /// </summary>
    public class CollisionSetHandler
    {
        // Checks if the Collision Set can be deleted.
        // returns true if can be deleted.
        public static bool CanDelete(CollisionSet collset)
        {
            if (collset != null)
                return true;

            return false;
        }

        //Removes a CollisionSet.
        public static void Remove(CollisionSet collset)
        {
            // Only collision sets owned directly by the station are removed; any other parent is
            // ignored.
            ProjectObject parent = collset.Parent;
            if (parent is Station)
            {
                ((Station)parent).CollisionSets.Remove(collset);
            }
        }
    }
}
