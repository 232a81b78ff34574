using ValleTia.AttachmentManager;
using ValleTia.SpecialNodes;

namespace ValleTia.ClipboardManager
{
    /// <summary>
    /// This class is trying to remove a Attachment special node.
    /// </summary>
    public class AttachmentHandler
    {

        public AttachmentHandler()
        {

        }

        //Removes a special Attachment node
        public static void Remove(SpecialNodeAttachment node)
        {

            // Detaching needs both the referenced object and a parent; otherwise nothing happens.
            if (node == null)
                return;

            object obj = node.ReferencedObject;
            object parent = node.Parent;
            if (obj == null || parent == null)
                return;

            

            DetachHandler.DoDetach(obj);
        }

        // Checks if the special Attachment node can be deleted.
        public static bool CanDelete(SpecialNodeAttachment node)
        {
            // Mirrors Remove: deletion is allowed only when the node has both a referenced object
            // and a parent.
            if (node == null)
                return false;

            object obj = node.ReferencedObject;
            object parent = node.Parent;

            if (obj != null && parent != null)
                return true;

            return false;
        }

    
    }
}
