using System;

namespace ValleTia.GUISupport
{
    public class ProgressDialog
    {
    }
}
