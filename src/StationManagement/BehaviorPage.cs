using System;

namespace ValleTia.StationManagement
{
    public class BehaviorPage
    {
    }
}
