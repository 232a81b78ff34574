using System;

namespace ValleTia.Wizards
{
    public class WizardEventArgs : EventArgs
    {
    }
}
