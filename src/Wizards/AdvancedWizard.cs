/*
 * Hosts a sequence of wizard pages in one control. The page collection reports every insert,
 * remove, replace and clear back to the wizard, which keeps a current page, shows only that page
 * and refreshes the header and button states. The Back and Next buttons, and Enter when
 * ProcessKeys is set, raise Back or Next with the current index. A handler can refuse the move;
 * otherwise the neighbouring page is shown and PageChanged is raised. Pages appear only when they
 * are also added as child controls, where they are docked to fill the space between header and
 * buttons.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ValleTia.Wizards
{
    /// <summary>
    /// A wizard: a header showing the current page's title and subtitle, the current page, and
    /// a row of Cancel/Back/Next/Finish buttons. Next on the finish page (the last one, unless
    /// a separate Finish button is shown) raises Finish.
    /// </summary>
    public class AdvancedWizard : UserControl
    {
        /// <summary>
        /// Next's caption, swapped for FinishText on a finish page when no separate Finish button
        /// is shown.
        /// </summary>
        private const string NextText = "&Next >";
        private const string FinishText = "&Finish";

        private readonly WizardPageCollection _pages;
        private readonly Panel _headerPanel;
        private readonly Label _titleLabel;
        private readonly Label _subTitleLabel;
        private readonly PictureBox _headerImage;
        private readonly FlowLayoutPanel _buttonPanel;
        private readonly Button _backButton;
        private readonly Button _nextButton;
        private readonly Button _finishButton;
        private readonly Button _cancelButton;
        private readonly Button _helpButton;
        private ButtonLayoutKind _buttonLayout;
        private FlatStyle _flatStyle = FlatStyle.Standard;
        private WizardPage _current;
        /// <summary>
        /// Set through CurrentPageIsFinishPage and cleared by ShowPage on every page change.
        /// </summary>
        private bool _currentIsFinishPage;
        private bool _showFinishButton;
        private bool _showHelpButton;

        public AdvancedWizard()
        {
            // Created first so the collection can call back into OnPagesChanged.
            _pages = new WizardPageCollection(this);

            _titleLabel = new Label { AutoSize = true, Location = new Point(12, 10), Font = new Font(Font, FontStyle.Bold), Name = "labelTitle" };
            _subTitleLabel = new Label { AutoSize = true, Location = new Point(24, 32), Name = "labelSubTitle" };
            _headerImage = new PictureBox { Dock = DockStyle.Right, Width = 64, SizeMode = PictureBoxSizeMode.CenterImage, Image = new Bitmap(48, 48) };
            _headerPanel = new Panel { Dock = DockStyle.Top, Height = 64, BackColor = Color.White };
            _headerPanel.Controls.Add(_titleLabel);
            _headerPanel.Controls.Add(_subTitleLabel);
            _headerPanel.Controls.Add(_headerImage);

            _backButton = NewButton("< &Back", "buttonBack");
            _nextButton = NewButton(NextText, "buttonNext");
            _finishButton = NewButton(FinishText, "buttonFinish");
            _cancelButton = NewButton("Cancel", "buttonCancel");
            _helpButton = NewButton("&Help", "buttonHelp");
            _backButton.Click += (s, e) => GoBack();
            _nextButton.Click += (s, e) => GoNext();
            _finishButton.Click += (s, e) => OnFinish();
            _cancelButton.Click += (s, e) => OnCancel();
            _helpButton.Click += (s, e) => OnHelpRequested(new HelpEventArgs(MousePosition));
            // Finish and Help stay hidden until the FinishButton or HelpButton property turns them
            // on.
            _finishButton.Visible = false;
            _helpButton.Visible = false;

            _buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
            // Fills the button row using the default ButtonLayout value.
            ArrangeButtons();

            Controls.Add(_headerPanel);
            Controls.Add(_buttonPanel);
        }

        public event EventHandler Cancel;

        public event EventHandler Finish;

        public event EventHandler<WizardEventArgs> Next;

        public event EventHandler<WizardEventArgs> Back;

        public event EventHandler<PageChangedEventArgs> PageChanged;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public WizardPageCollection WizardPages
        {
            get { return _pages; }
        }

        [Browsable(false)]
        public WizardPage CurrentPage
        {
            get { return _current; }
        }

        public ButtonLayoutKind ButtonLayout
        {
            get { return _buttonLayout; }
            set { _buttonLayout = value; ArrangeButtons(); }
        }

        /// <summary>
        /// Makes the current page a finish page even when it is not the last one.
        /// </summary>
        public bool CurrentPageIsFinishPage
        {
            // Example: with three pages and the third one current, its index 2 equals Count - 1,
            // so this is true even without the flag.
            get { return _currentIsFinishPage || (_current != null && _pages.IndexOf(_current) == _pages.Count - 1); }
            set { _currentIsFinishPage = value; UpdateButtons(); }
        }

        /// <summary>
        /// Shows a separate Finish button instead of turning Next into Finish.
        /// </summary>
        public bool FinishButton
        {
            get { return _showFinishButton; }
            set
            {
                _showFinishButton = value;
                _finishButton.Visible = value;
                // Refreshes the Next caption, which switches between NextText and FinishText
                // depending on this setting.
                UpdateButtons();
            }
        }

        public FlatStyle FlatStyle
        {
            get { return _flatStyle; }
            set
            {
                _flatStyle = value;
                // Applies to all five buttons, including hidden ones.
                foreach (Button button in new[] { _backButton, _nextButton, _finishButton, _cancelButton, _helpButton })
                    button.FlatStyle = value;
            }
        }

        public bool HelpButton
        {
            get { return _showHelpButton; }
            set
            {
                _showHelpButton = value;
                _helpButton.Visible = value;
            }
        }

        /// <summary>
        /// Enter presses Next and Escape presses Cancel.
        /// </summary>
        public bool ProcessKeys { get; set; }

        public bool BackButtonEnabled
        {
            get { return _backButton.Enabled; }
            set { _backButton.Enabled = value; }
        }

        public bool NextButtonEnabled
        {
            get { return _nextButton.Enabled; }
            set { _nextButton.Enabled = value; }
        }

        public bool CancelButtonEnabled
        {
            get { return _cancelButton.Enabled; }
            set { _cancelButton.Enabled = value; }
        }

        public string NextButtonText
        {
            get { return _nextButton.Text; }
            set { _nextButton.Text = value; }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            WizardPage page = e.Control as WizardPage;
            if (page != null)
            {
                page.Dock = DockStyle.Fill;
                // A page added before it becomes current starts hidden.
                page.Visible = page == _current;
                page.HeaderChanged += Page_HeaderChanged;
                // The page is docked after the header and the buttons, so it fills the space between.
                page.BringToFront();
            }
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);
            WizardPage page = e.Control as WizardPage;
            // Unsubscribed so a removed page no longer updates this header.
            if (page != null)
                page.HeaderChanged -= Page_HeaderChanged;
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (ProcessKeys)
            {
                // Enter acts only while Next is enabled, and returning true stops the key from
                // being passed on.
                if (keyData == Keys.Enter && _nextButton.Enabled)
                {
                    GoNext();
                    return true;
                }
                if (keyData == Keys.Escape && _cancelButton.Enabled)
                {
                    OnCancel();
                    return true;
                }
            }
            return base.ProcessDialogKey(keyData);
        }

        internal void OnPagesChanged()
        {
            // Keeps the current page if the collection still holds it; otherwise falls back to the
            // first page, or to none when the list is empty.
            if (_current == null || !_pages.Contains(_current))
                _current = _pages.Count > 0 ? _pages[0] : null;
            // Only pages that are also child controls are shown or hidden here.
            foreach (Control control in Controls)
            {
                if (control is WizardPage)
                    control.Visible = control == _current;
            }
            UpdateHeader();
            UpdateButtons();
        }

        private void GoNext()
        {
            if (_current == null)
                return;
            // On a finish page Next raises Finish instead of moving; with a separate Finish
            // button, Next keeps moving forward and finishing is left to that button.
            if (CurrentPageIsFinishPage && !FinishButton)
            {
                OnFinish();
                return;
            }

            int index = _pages.IndexOf(_current);
            WizardEventArgs args = new WizardEventArgs(index);
            if (Next != null)
                Next(this, args);
            // The move happens only if AllowPageChange is still true after the Next handlers ran.
            if (!args.AllowPageChange)
                return;

            // The index is read again because handlers may have changed the page list. On the last
            // page next equals Count and nothing happens: with three pages and current index 2,
            // next is 3.
            int next = _pages.IndexOf(_current) + 1;
            if (next < _pages.Count)
            {
                // Records the page the user came from, using the index taken before the handlers
                // ran.
                _pages[next].PreviousPage = index;
                ShowPage(next);
            }
        }

        private void GoBack()
        {
            if (_current == null)
                return;
            int index = _pages.IndexOf(_current);
            WizardEventArgs args = new WizardEventArgs(index);
            if (Back != null)
                Back(this, args);
            if (!args.AllowPageChange)
                return;

            // Back steps to the preceding index in the list; it does not read PreviousPage.
            int previous = _pages.IndexOf(_current) - 1;
            if (previous >= 0)
                ShowPage(previous);
        }

        private void ShowPage(int index)
        {
            WizardPage old = _current;
            _current = _pages[index];
            // A finish-page flag set for one page does not carry over to the next one.
            _currentIsFinishPage = false;
            if (old != null)
                old.Visible = false;
            _current.Visible = true;
            UpdateHeader();
            // Next is re-enabled on every page change, so a page that disabled it does not leave
            // it disabled for the following page.
            _nextButton.Enabled = true;
            UpdateButtons();
            // Raised last, once the new page is visible and the header and buttons are up to date.
            if (PageChanged != null)
                PageChanged(this, new PageChangedEventArgs(index));
        }

        private void OnFinish()
        {
            if (Finish != null)
                Finish(this, EventArgs.Empty);
        }

        private void OnCancel()
        {
            if (Cancel != null)
                Cancel(this, EventArgs.Empty);
        }

        private void Page_HeaderChanged(object sender, EventArgs e)
        {
            // Header changes of pages that are not current are ignored; they are picked up when
            // that page is shown.
            if (sender == _current)
                UpdateHeader();
        }

        private void UpdateHeader()
        {
            WizardPage page = _current;
            // The header band is hidden when there is no current page or the page turns its header
            // off.
            _headerPanel.Visible = page != null && page.Header;
            if (page == null)
                return;
            _headerPanel.BackColor = page.HeaderBackgroundColor;
            _titleLabel.Text = page.HeaderTitle;
            _subTitleLabel.Text = page.SubTitle;
            // A null font keeps whatever font the label already has.
            if (page.HeaderFont != null)
                _titleLabel.Font = page.HeaderFont;
            if (page.SubTitleFont != null)
                _subTitleLabel.Font = page.SubTitleFont;
            _headerImage.Visible = page.HeaderImageVisible;
        }

        private void UpdateButtons()
        {
            // With no current page the buttons keep their last state.
            if (_current == null)
                return;
            bool finishPage = CurrentPageIsFinishPage;
            if (FinishButton)
            {
                _nextButton.Text = NextText;
                // The separate Finish button is enabled only on a finish page, and Next keeps its
                // normal caption.
                _finishButton.Enabled = finishPage;
            }
            else
            {
                _nextButton.Text = finishPage ? FinishText : NextText;
            }
            // Back is enabled on every page but the first.
            _backButton.Enabled = _pages.IndexOf(_current) > 0;
        }

        private void ArrangeButtons()
        {
            // The panel flows right to left, so the rightmost button is added first.
            _buttonPanel.Controls.Clear();
            // Left to right this shows Help, Cancel, Back, Next, Finish; the other layout shows
            // Help, Back, Next, Finish, Cancel.
            if (_buttonLayout == ButtonLayoutKind.CancelBackNextFinish)
                _buttonPanel.Controls.AddRange(new Control[] { _finishButton, _nextButton, _backButton, _cancelButton, _helpButton });
            else
                _buttonPanel.Controls.AddRange(new Control[] { _cancelButton, _finishButton, _nextButton, _backButton, _helpButton });
        }

        private static Button NewButton(string text, string name)
        {
            return new Button { Text = text, Name = name, Size = new Size(80, 26), UseVisualStyleBackColor = true };
        }
    }

    /// <summary>
    /// The pages of a wizard in the order they are shown.
    /// </summary>
    public class WizardPageCollection : Collection<WizardPage>
    {
        /// <summary>
        /// The wizard notified after every change to the list.
        /// </summary>
        private readonly AdvancedWizard _wizard;

        internal WizardPageCollection(AdvancedWizard wizard)
        {
            _wizard = wizard;
        }

        /// <summary>
        /// Every change, including a page inserted before the current one, makes the wizard
        /// re-check its current page and refresh the header and buttons.
        /// </summary>
        protected override void InsertItem(int index, WizardPage item)
        {
            base.InsertItem(index, item);
            _wizard.OnPagesChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            _wizard.OnPagesChanged();
        }

        protected override void SetItem(int index, WizardPage item)
        {
            base.SetItem(index, item);
            _wizard.OnPagesChanged();
        }

        /// <summary>
        /// After clearing there is no current page, so the header is hidden and UpdateButtons
        /// leaves the buttons as they were.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            _wizard.OnPagesChanged();
        }
    }
}
