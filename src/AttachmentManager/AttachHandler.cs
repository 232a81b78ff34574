using System;

namespace ValleTia.AttachmentManager
{
    public class AttachHandler
    {
    }
}
