using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// Common part of the open and save file dialogs, shown through the WinForms dialogs. The
    /// places are offered as the dialog's custom places; the extra controls keep their values.
    /// </summary>
    public abstract class ShellFileDialog
    {
        private readonly List<string> _places = new List<string>();
        private readonly List<DialogControl> _controls = new List<DialogControl>();
        private string[] _fileNames = new string[0];

        public string Title { get; set; }

        internal string Filter { get; private set; }

        public string DefaultExt { get; set; }

        public string DefaultFileName { get; set; }

        public string InitialDirectory { get; set; }

        internal IList<string> Places { get { return _places; } }

        internal IList<DialogControl> Controls { get { return _controls; } }

        public string FileName
        {
            get { return _fileNames.Length > 0 ? _fileNames[0] : null; }
        }

        public string[] FileNames
        {
            get { return (string[])_fileNames.Clone(); }
        }

        public void SetFilter(string filter)
        {
            Filter = filter;
        }

        public void AddPlaces(params string[] places)
        {
            foreach (string place in places)
            {
                if (!string.IsNullOrEmpty(place) && !_places.Contains(place, StringComparer.OrdinalIgnoreCase))
                    _places.Add(place);
            }
        }

        public void AddControl(DialogControl control)
        {
            _controls.Add(control);
        }

        public void AddControls(DialogControl[] controls)
        {
            _controls.AddRange(controls);
        }

        public DialogResult ShowDialog()
        {
            return ShowDialog(null);
        }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            using (FileDialog dlg = CreateDialog())
            {
                if (Title != null)
                    dlg.Title = Title;
                if (!string.IsNullOrEmpty(Filter))
                    dlg.Filter = Filter;
                if (!string.IsNullOrEmpty(DefaultExt))
                {
                    dlg.DefaultExt = DefaultExt.TrimStart('.');
                    dlg.AddExtension = true;
                }
                if (!string.IsNullOrEmpty(DefaultFileName))
                    dlg.FileName = DefaultFileName;
                string initial = InitialDirectory ?? _places.FirstOrDefault();
                if (!string.IsNullOrEmpty(initial) && Directory.Exists(initial))
                    dlg.InitialDirectory = initial;
                try
                {
                    foreach (string place in _places.Where(Directory.Exists))
                        dlg.CustomPlaces.Add(place);
                }
                catch (NotImplementedException)
                {
                }
                dlg.FileOk += (s, e) =>
                {
                    _fileNames = dlg.FileNames;
                    OnFileNameChanged();
                };

                DialogResult result = owner != null ? dlg.ShowDialog(owner) : dlg.ShowDialog();
                _fileNames = result == DialogResult.OK ? dlg.FileNames : new string[0];
                return result;
            }
        }

        protected abstract FileDialog CreateDialog();

        protected virtual void OnFileNameChanged()
        {
        }
    }
}
