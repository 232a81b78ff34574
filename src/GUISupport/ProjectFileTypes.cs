/*
 * Bit flags for project file kinds; callers combine them with OR to choose which filters an open
 * dialog offers.
 */
using System;

namespace ValleTia.GUISupport
{
    [Flags]
    public enum ProjectFileTypes
    {
        Station = 1,
        Packaged = 2,
        PackAndGo = 4,
        Program = 8,
        Configuration = 16,
        Solution = 32,
        Library = 64
    }
}
