using System;

namespace ValleTia.Controller
{
    public interface IOSimulator
    {
    }
}
