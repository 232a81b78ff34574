using System;

namespace ValleTia.ElementToolControls
{
    public class Setup
    {
    }
}
