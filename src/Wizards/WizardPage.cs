/*
 * Holds the header settings of one wizard page on a panel: whether the header and its image show,
 * the title and subtitle text, their fonts and the header background colour. Each of the seven
 * header setters stores its value and then raises the internal HeaderChanged event, so code in the
 * same assembly can redraw the header after any change. PreviousPage only keeps the index it is
 * given.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ValleTia.Wizards
{
    /// <summary>
    /// One page of an AdvancedWizard. The wizard shows the page's header (title and subtitle)
    /// above it.
    /// </summary>
    [ToolboxItem(false)]
    public class WizardPage : Panel
    {
        private bool _header = true;
        private Color _headerBackgroundColor = Color.White;
        /// <summary>
        /// Both fonts start as null, and their setters accept null.
        /// </summary>
        private Font _headerFont;
        private bool _headerImageVisible = true;
        private string _headerTitle = string.Empty;
        private string _subTitle = string.Empty;
        private Font _subTitleFont;

        internal event EventHandler HeaderChanged;

        public bool Header
        {
            get { return _header; }
            // The event is raised on every assignment, even when the new value equals the old one.
            set { _header = value; OnHeaderChanged(); }
        }

        public Color HeaderBackgroundColor
        {
            get { return _headerBackgroundColor; }
            set { _headerBackgroundColor = value; OnHeaderChanged(); }
        }

        public Font HeaderFont
        {
            get { return _headerFont; }
            set { _headerFont = value; OnHeaderChanged(); }
        }

        public bool HeaderImageVisible
        {
            get { return _headerImageVisible; }
            set { _headerImageVisible = value; OnHeaderChanged(); }
        }

        [Localizable(true)]
        public string HeaderTitle
        {
            get { return _headerTitle; }
            // Null is stored as an empty string, so this getter and SubTitle's never return null.
            set { _headerTitle = value ?? string.Empty; OnHeaderChanged(); }
        }

        [Localizable(true)]
        public string SubTitle
        {
            get { return _subTitle; }
            set { _subTitle = value ?? string.Empty; OnHeaderChanged(); }
        }

        public Font SubTitleFont
        {
            get { return _subTitleFont; }
            set { _subTitleFont = value; OnHeaderChanged(); }
        }

        /// <summary>
        /// Index of the page the wizard came from to this one.
        /// </summary>
        public int PreviousPage { get; set; }

        private void OnHeaderChanged()
        {
            // Nothing is raised while no handler is attached.
            if (HeaderChanged != null)
                HeaderChanged(this, EventArgs.Empty);
        }
    }
}
