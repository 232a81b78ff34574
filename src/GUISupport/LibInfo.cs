using System;

namespace ValleTia.GUISupport
{
    public class LibInfo
    {
    }
}
