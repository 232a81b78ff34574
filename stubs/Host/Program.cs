using System;
namespace Host
{
    static class Program
    {
        [STAThread]
        static void Main() { }
    }
}
