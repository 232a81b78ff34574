/*
 * Turns a combination of ProjectFileTypes flags into a WinForms filter string and sets it on the
 * open dialog at construction.
 */
using System.Collections.Generic;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// An open dialog whose filter offers the given project file types.
    /// </summary>
    public class ShellOpenProjectDialog : ShellOpenFileDialog
    {
        public ShellOpenProjectDialog(ProjectFileTypes types)
        {
            SetFilter(BuildFilter(types));
        }

        /// <summary>
        /// For example, Station | Library gives "All supported files|*.rsstn;*.rslib|Stations
        /// (*.rsstn)|*.rsstn|Libraries (*.rslib)|*.rslib|All files (*.*)|*.*". No flags at all
        /// gives only the all-files entry.
        /// </summary>
        internal static string BuildFilter(ProjectFileTypes types)
        {
            List<string> patterns = new List<string>();
            List<string> groups = new List<string>();
            Add(types, ProjectFileTypes.Station, "Stations", "*.rsstn", patterns, groups);
            // Either Packaged or PackAndGo selects this group, because the test only needs one
            // shared bit.
            Add(types, ProjectFileTypes.Packaged | ProjectFileTypes.PackAndGo, "Pack and Go files", "*.rspag", patterns, groups);
            Add(types, ProjectFileTypes.Solution, "Solutions", "*.rssln", patterns, groups);
            Add(types, ProjectFileTypes.Library, "Libraries", "*.rslib", patterns, groups);
            Add(types, ProjectFileTypes.Program, "Program modules", "*.mod;*.sys;*.txt", patterns, groups);
            Add(types, ProjectFileTypes.Configuration, "Configuration files", "*.cfg", patterns, groups);

            // A combined entry is added only when two or more groups were chosen, and it goes
            // first so that it is the default.
            if (groups.Count > 1)
                groups.Insert(0, "All supported files|" + string.Join(";", patterns));
            groups.Add("All files (*.*)|*.*");
            return string.Join("|", groups);
        }

        private static void Add(ProjectFileTypes types, ProjectFileTypes type, string name, string pattern, List<string> patterns, List<string> groups)
        {
            // Skips the group when the caller's flags share no bit with it.
            if ((types & type) == 0)
                return;
            patterns.Add(pattern);
            groups.Add(name + " (" + pattern + ")|" + pattern);
        }
    }
}
