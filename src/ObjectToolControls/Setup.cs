using System;

namespace ValleTia.ObjectToolControls
{
    public class Setup
    {
    }
}
