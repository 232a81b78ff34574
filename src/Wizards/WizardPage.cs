using System;

namespace ValleTia.Wizards
{
    public class WizardPage
    {
    }
}
