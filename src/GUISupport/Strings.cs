/*
 * Fixed English texts for the user interface. The two filter texts are already in the WinForms
 * "description|pattern" form.
 */
namespace ValleTia.GUISupport
{
    /// <summary>
    /// Shared user interface texts.
    /// </summary>
    public static class Strings
    {
        public static string LoadGeometry { get { return "Load geometry"; } }
        public static string ReadOnly { get { return "Read-only"; } }
        public static string Filter_rsstn { get { return "Station files (*.rsstn)|*.rsstn"; } }
        public static string Filter_rslib { get { return "Library files (*.rslib)|*.rslib"; } }
    }
}
