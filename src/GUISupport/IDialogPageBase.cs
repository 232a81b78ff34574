using System;

namespace ValleTia.GUISupport
{
    public interface IDialogPageBase
    {
    }
}
