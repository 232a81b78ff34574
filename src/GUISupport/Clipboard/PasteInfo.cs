using System;

namespace ValleTia.GUISupport.Clipboard
{
    public class PasteInfo
    {
    }
}
