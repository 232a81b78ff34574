using System;

namespace ValleTia.Wizards
{
    public class PageChangedEventArgs : EventArgs
    {
    }
}
