using System;

namespace ValleTia.SpecialNodes
{
    public class SpecialNodeBase
    {
    }
}
