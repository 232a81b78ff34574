using System;

namespace ValleTia.Controller
{
    public class StationVirtualControllerManager
    {
    }
}
