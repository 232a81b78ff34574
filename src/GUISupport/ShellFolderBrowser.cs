/*
 * Wraps the WinForms FolderBrowserDialog. It keeps a list of places with duplicates removed
 * regardless of case, and starts from the first existing place when SelectedPath is empty.
 * SelectedPath changes only when the user confirms with OK, so cancelling leaves the earlier value
 * in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// Folder selection through the WinForms folder browser. It starts at SelectedPath, or at
    /// the first place added when there is none.
    /// </summary>
    public class ShellFolderBrowser
    {
        private readonly List<string> _places = new List<string>();

        public string SelectedPath { get; set; }

        public void AddPlaces(params string[] places)
        {
            foreach (string place in places)
            {
                if (!string.IsNullOrEmpty(place) && !_places.Contains(place, StringComparer.OrdinalIgnoreCase))
                    _places.Add(place);
            }
        }

        public DialogResult ShowDialog()
        {
            return ShowDialog(null);
        }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                // SelectedPath is used as given even if the folder does not exist, while a place
                // is used only if it exists. With neither, the dialog keeps its own default.
                string start = !string.IsNullOrEmpty(SelectedPath) ? SelectedPath : _places.FirstOrDefault(Directory.Exists);
                if (!string.IsNullOrEmpty(start))
                    dlg.SelectedPath = start;

                DialogResult result = owner != null ? dlg.ShowDialog(owner) : dlg.ShowDialog();
                if (result == DialogResult.OK)
                    SelectedPath = dlg.SelectedPath;
                return result;
            }
        }
    }
}
