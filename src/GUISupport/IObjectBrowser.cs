using System;

namespace ValleTia.GUISupport
{
    public interface IObjectBrowser
    {
    }
}
