using System;

namespace ValleTia.Controller.SystemFromLayout
{
    public class CreateSystemCtrl
    {
    }
}
