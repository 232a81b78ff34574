using System;

namespace ValleTia.SpecialNodes
{
    public class SpecialNodeAttachment
    {
    }
}
