using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.AttachmentManager
{
    /// <summary>
    /// Lookups in a station's attachments.
    /// </summary>
    public static class AttachmentSupport
    {
        public static Station GetStation(object obj)
        {
            return (obj as ProjectObject)?.ContainingProject as Station ?? obj as Station;
        }

        /// <summary>
        /// The objects attached directly to the parent.
        /// </summary>
        public static IEnumerable<object> GetFirstLevelAttachments(ProjectObject parent)
        {
            Station station = GetStation(parent);
            if (station == null)
                return Enumerable.Empty<object>();
            return station.Attachments.Cast<Attachment>()
                .Where(a => a.AttachmentParent == parent && a.AttachmentChild != null)
                .Select(a => (object)a.AttachmentChild)
                .ToList();
        }

        /// <summary>
        /// The attachment that holds the child, or null.
        /// </summary>
        public static Attachment GetAttachment(ProjectObject child)
        {
            Station station = GetStation(child);
            if (station == null)
                return null;
            return station.Attachments.Cast<Attachment>().FirstOrDefault(a => a.AttachmentChild == child);
        }

        /// <summary>
        /// True when the object is the ancestor itself or attached below it, at any depth.
        /// </summary>
        public static bool IsAttachedBelow(ProjectObject obj, ProjectObject ancestor)
        {
            for (ProjectObject current = obj; current != null; )
            {
                if (current == ancestor)
                    return true;
                Attachment a = GetAttachment(current);
                current = a != null ? a.AttachmentParent : null;
            }
            return false;
        }
    }
}
