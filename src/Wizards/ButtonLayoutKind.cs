using System;

namespace ValleTia.Wizards
{
    public class ButtonLayoutKind
    {
    }
}
