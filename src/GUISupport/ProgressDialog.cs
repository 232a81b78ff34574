/*
 * Builds a small status window in code with a text label, a marquee bar and a Cancel button; the
 * bar and the button stay hidden until callers turn them on through SupportsProgress and
 * SupportsCancel. ShowThreaded creates the window, shows it without blocking, paints it at once
 * and returns it in a task that has already completed. While the window is shown, a 250 ms timer
 * raises BeforeUpdateProgress on the UI thread and then repaints the label, so handlers can poll
 * the work and call SetState. Cancel trips a CancellationTokenSource, which workers watch through
 * CancellationToken or CancelRequested.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// A small modal window telling what is going on, with an optional progress bar and Cancel
    /// button. While shown it raises BeforeUpdateProgress before each refresh.
    /// </summary>
    public class ProgressDialog : Form
    {
        private readonly Label _stateLabel;
        private readonly ProgressBar _progressBar;
        private readonly Button _cancelButton;
        private readonly System.Windows.Forms.Timer _timer;
        /// <summary>
        /// Created with the dialog and disposed with it. Cancelling cannot be undone, so once
        /// Cancel is pressed, CancelRequested stays true for the rest of the dialog's life.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public ProgressDialog()
        {
            Text = AppConfiguration.ApplicationName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            // Removes the title-bar buttons, so when Cancel is visible it is the user's way to
            // interrupt the work.
            ControlBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(360, 96);

            _stateLabel = new Label { Location = new Point(12, 12), Size = new Size(336, 20), AutoEllipsis = true, Name = "labelState" };
            _progressBar = new ProgressBar { Location = new Point(12, 36), Size = new Size(336, 16), Style = ProgressBarStyle.Marquee, Visible = false };
            _cancelButton = new Button { Text = "Cancel", Location = new Point(273, 62), Name = "buttonCancel", Visible = false };
            _cancelButton.Click += (s, e) => RequestCancel();
            Controls.Add(_stateLabel);
            Controls.Add(_progressBar);
            Controls.Add(_cancelButton);

            // A Windows Forms timer ticks on the UI thread, so BeforeUpdateProgress handlers can
            // touch controls directly without Invoke.
            _timer = new System.Windows.Forms.Timer { Interval = 250 };
            _timer.Tick += (s, e) => UpdateProgress();
        }

        /// <summary>
        /// Raised before the dialog refreshes its progress display.
        /// </summary>
        public event EventHandler BeforeUpdateProgress;

        public bool SupportsCancel
        {
            get { return _cancelButton.Visible; }
            set { _cancelButton.Visible = value; }
        }

        public bool SupportsProgress
        {
            get { return _progressBar.Visible; }
            set { _progressBar.Visible = value; }
        }

        public bool CancelRequested
        {
            get { return _cts.IsCancellationRequested; }
        }

        public CancellationToken CancellationToken
        {
            get { return _cts.Token; }
        }

        /// <summary>
        /// Shows the dialog without blocking the caller and returns it once it is visible.
        /// </summary>
        public static Task<ProgressDialog> ShowThreaded(IWin32Window owner)
        {
            ProgressDialog dlg = new ProgressDialog();
            // CenterParent has nothing to centre on without an owner, so the window is centred on
            // the screen instead.
            dlg.StartPosition = owner != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
            dlg.Show(owner);
            // Paints the new window at once, before the caller starts work that may keep the
            // message loop busy.
            dlg.Update();
            // The task is already complete, so awaiting it waits for nothing.
            return Task.FromResult(dlg);
        }

        public void SetState(string text)
        {
            // Calls from worker threads are queued onto the UI thread with BeginInvoke, which
            // returns at once. The label therefore changes a little later, and the window handle
            // must already exist for the call to work.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(SetState), text);
                return;
            }
            _stateLabel.Text = text;
        }

        protected override void OnShown(EventArgs e)
        {
            // Polling starts only once the window is visible, so handlers never run for a window
            // that has not been shown yet.
            _timer.Start();
            base.OnShown(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _timer.Stop();
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _timer.Dispose();
                _cts.Dispose();
            }
            base.Dispose(disposing);
        }

        private void RequestCancel()
        {
            // Disabling the button makes further clicks impossible. Calling Cancel again would
            // have no further effect anyway.
            _cancelButton.Enabled = false;
            _cts.Cancel();
        }

        private void UpdateProgress()
        {
            if (BeforeUpdateProgress != null)
                BeforeUpdateProgress(this, EventArgs.Empty);
            // Repaints the label immediately instead of waiting for a paint message, so a text set
            // by a handler shows on the same tick.
            _stateLabel.Refresh();
        }
    }
}
