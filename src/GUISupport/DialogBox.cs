/*
 * Hosts a caller's control in a modal form with a bottom button row and returns how the form
 * closed. When the control implements a page interface, its CanApplyChanged event keeps OK's
 * enabled state current, its Activated event triggers OK, and OK applies the page synchronously or
 * asynchronously before closing. Show builds the form, runs it, then detaches the control so the
 * caller can still read it after the form is disposed.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// Shows a control in a modal dialog with OK/Cancel (or Close). A control that is a dialog
    /// page gives the caption, enables OK through CanApply and is applied on OK.
    /// </summary>
    public static class DialogBox
    {
        /// <summary>
        /// Default gives OK and Cancel; Close gives a single Close button.
        /// </summary>
        public enum Buttons
        {
            Default,
            Close
        }

        public static DialogResult Show(Control control)
        {
            return Show(UIEnvironment.MainWindow, control, null, Buttons.Default, null);
        }

        public static DialogResult Show(IWin32Window owner, Control control, string caption)
        {
            return Show(owner, control, caption, Buttons.Default, null);
        }

        public static DialogResult Show(IWin32Window owner, Control control, string caption, Buttons buttons)
        {
            return Show(owner, control, caption, buttons, null);
        }

        public static DialogResult Show(IWin32Window owner, Control control, string caption, Buttons buttons, string helpId)
        {
            using (DialogBoxForm form = new DialogBoxForm(control, caption, buttons, helpId))
            {
                DialogResult result = form.ShowDialog(owner);
                // The control belongs to the caller; it leaves the form before the form is disposed.
                form.ReleaseControl();
                return result;
            }
        }

        private class DialogBoxForm : Form
        {
            private readonly Control _control;
            private readonly IDialogPageBase _page;
            private readonly Button _okButton;
            private readonly Button _cancelButton;
            /// <summary>
            /// True while a waited-for ApplyAsync runs; it blocks a second OK and keeps OK
            /// disabled.
            /// </summary>
            private bool _applying;

            public DialogBoxForm(Control control, string caption, Buttons buttons, string helpId)
            {
                _control = control;
                _page = control as IDialogPageBase;

                // Caption precedence: a non-empty argument, then the page's Caption, then the
                // application name.
                Text = !string.IsNullOrEmpty(caption) ? caption : _page != null ? _page.Caption : AppConfiguration.ApplicationName;
                Tag = helpId;
                StartPosition = FormStartPosition.CenterParent;
                MinimizeBox = false;
                ShowInTaskbar = false;

                FlowLayoutPanel buttonPanel = new FlowLayoutPanel
                {
                    Dock = DockStyle.Bottom,
                    FlowDirection = FlowDirection.RightToLeft,
                    AutoSize = true,
                    Padding = new Padding(6)
                };

                if (buttons == Buttons.Close)
                {
                    // The only button carries DialogResult.OK and is both accept and cancel
                    // button, so Enter, Escape and a click all return OK.
                    _cancelButton = new Button { Text = "Close", Name = "buttonClose", DialogResult = DialogResult.OK };
                    buttonPanel.Controls.Add(_cancelButton);
                    AcceptButton = _cancelButton;
                }
                else
                {
                    _cancelButton = new Button { Text = "Cancel", Name = "buttonCancel", DialogResult = DialogResult.Cancel };
                    // OK has no DialogResult of its own; the form closes only when PerformOk sets
                    // one.
                    _okButton = new Button { Text = "OK", Name = "buttonOK" };
                    _okButton.Click += (s, e) => PerformOk();
                    buttonPanel.Controls.Add(_cancelButton);
                    buttonPanel.Controls.Add(_okButton);
                    AcceptButton = _okButton;
                }
                CancelButton = _cancelButton;

                // The size is read before Fill docking changes it. Example: a 200×150 control with
                // a 40-pixel button row gives a 240×190 client area, the width raised to the 240
                // minimum.
                Size size = control.Size;
                control.Dock = DockStyle.Fill;
                Controls.Add(control);
                Controls.Add(buttonPanel);
                ClientSize = new Size(Math.Max(size.Width, 240), size.Height + buttonPanel.PreferredSize.Height);

                if (_page != null)
                {
                    _page.CanApplyChanged += Page_CanApplyChanged;
                    _page.Activated += Page_Activated;
                }
                // Sets OK's initial state from CanApply before the form is shown.
                UpdateOk();
            }

            public void ReleaseControl()
            {
                if (_page != null)
                {
                    // Unsubscribing stops page events from reaching this form once it is disposed.
                    _page.CanApplyChanged -= Page_CanApplyChanged;
                    _page.Activated -= Page_Activated;
                }
                Controls.Remove(_control);
            }

            private void Page_CanApplyChanged(object sender, EventArgs e)
            {
                // CanApplyChanged may be raised on another thread; the update is then marshalled
                // to the form's UI thread.
                if (InvokeRequired)
                    BeginInvoke(new Action(UpdateOk));
                else
                    UpdateOk();
            }

            private void Page_Activated(object sender, EventArgs e)
            {
                // Activation applies only when OK is enabled, so it obeys the same CanApply and
                // busy checks as a click.
                if (_okButton != null && _okButton.Enabled)
                    PerformOk();
            }

            private void UpdateOk()
            {
                if (_okButton != null)
                    _okButton.Enabled = !_applying && (_page == null || _page.CanApply);
            }

            private async void PerformOk()
            {
                if (_applying)
                    return;

                IDialogPage page = _page as IDialogPage;
                IDialogPageAsync asyncPage = _page as IDialogPageAsync;
                if (page != null)
                {
                    // A synchronous page that refuses to apply leaves the dialog open.
                    if (!page.Apply())
                        return;
                }
                else if (asyncPage != null)
                {
                    // Without waiting, the dialog closes at once while ApplyAsync runs; a failure
                    // is only logged and a false result is ignored.
                    if (!asyncPage.WaitForApply)
                    {
                        Task<bool> task = asyncPage.ApplyAsync();
                        DialogResult = DialogResult.OK;
                        try
                        {
                            await task;
                        }
                        catch (Exception ex)
                        {
                            Logger.AddMessage(new LogMessage(ex.Message, LogMessageSeverity.Error));
                        }
                        return;
                    }

                    // While waiting, both buttons are disabled so the user can neither cancel nor
                    // start a second apply; finally restores them even when ApplyAsync throws.
                    _applying = true;
                    _cancelButton.Enabled = false;
                    UpdateOk();
                    bool applied;
                    try
                    {
                        applied = await asyncPage.ApplyAsync();
                    }
                    finally
                    {
                        _applying = false;
                        _cancelButton.Enabled = true;
                        UpdateOk();
                    }
                    if (!applied)
                        return;
                }
                // Reached after a successful apply, or directly when the control is neither kind
                // of page.
                DialogResult = DialogResult.OK;
            }
        }
    }
}
