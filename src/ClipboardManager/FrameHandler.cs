/*
 * Deletes, checks and pastes Frame objects for clipboard operations, and acts only when a Station
 * is the parent or the target. CanDelete and CanPaste decide whether Remove and Paste may run.
 * Paste either builds a fresh copy with a unique name or adds the same frame instance to the
 * target station's Frames.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.AttachmentManager;
using ValleTia.StationLogic;

namespace ValleTia.ClipboardManager
{
    public class FrameHandler
    {
        public static void Remove(Frame frame)
        {
            ProjectObject parent = frame.Parent;
            // A frame whose parent is not a Station is left untouched, and CanDelete returns false
            // for exactly these frames.
            if (parent is Station)
            {
                ((Station)parent).Frames.Remove(frame);
            }
        }

        public static bool CanDelete(Frame frame)
        {
            if (frame.Parent is Station)
                return true;
            return false;
        }

        public static bool CanPaste(Frame frame, object target, bool copy, bool fromClipboard)
        {
            // A Station target is accepted at once; any other target is allowed only for a plain
            // move that is neither a copy nor from the clipboard, and attachment rules decide that
            // case.
            if (target is Station)
                return true;
            if (copy == true)
                return false;
            if (fromClipboard == true)
                return false;
            return AttachHandler.CanAttach(frame, target);
        }

        public static void Paste(Frame frame, object target, bool copy)
        {
            if (target is Station)
            {
                if (copy)
                {
                    //Create new instance
                    Frame fr = new Frame();
                    //Adjust pos and size
                    fr.Transform.GlobalMatrix = frame.Transform.GlobalMatrix;
                    fr.FrameSize = frame.FrameSize;
                    fr.ShowName = frame.ShowName;
                    fr.Visible = frame.Visible;

                    //Add attributes
                    AttributeCollection attributeCollection = frame.Attributes;
                    foreach (string sKey in attributeCollection.GetAttributeKeys())
                    {
                        object value = attributeCollection[sKey];

                        //Do not copy if owned by commands
                        if (!attributeCollection.HasAttributeAccessId(sKey) && value != null)
                        {
                            fr.Attributes.Add(sKey, value);
                        }
                    }

                    // The name is derived from the source frame's name and made unique within the
                    // target before the copy is added.
                    fr.Name = NamingManager.GetUniqueNameFromBaseName(frame.Name, typeof(Frame), target);
                    ((Station)target).Frames.Add(fr);
                }
                else
                    //Not all frames are allowed to move...
                {
                    ((Station)target).Frames.Add(frame);
                }

            }

        }

    }
}
