using System;

namespace ValleTia.StationLogic
{
    public class ObjectServices
    {
    }
}
