using System;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.AttachmentManager
{
    /// <summary>
    /// Removes the attachment that holds an object; the object stays where it is.
    /// </summary>
    public static class DetachHandler
    {
        public static void DoDetach(object obj)
        {
            ProjectObject child = obj as ProjectObject;
            Attachment attachment = child != null ? AttachmentSupport.GetAttachment(child) : null;
            if (attachment == null)
                return;
            AttachmentSupport.GetStation(child).Attachments.Remove(attachment);
        }
    }
}
