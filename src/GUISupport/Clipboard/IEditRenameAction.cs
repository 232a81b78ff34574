using System;

namespace ValleTia.GUISupport.Clipboard
{
    public interface IEditRenameAction
    {
    }
}
