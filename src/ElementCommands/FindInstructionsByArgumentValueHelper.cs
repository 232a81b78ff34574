using System;

namespace ValleTia.ElementCommands
{
    public class FindInstructionsByArgumentValueHelper
    {
    }
}
