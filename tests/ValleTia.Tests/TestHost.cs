using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// The host and the add-in keep their state in statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValleTia.Tests
{
    /// <summary>
    /// Starts the program once, as the host stand-in starts it, and answers modal dialogs the way a
    /// user would.
    /// </summary>
    public static class TestHost
    {
        static Form _mainWindow;
        static readonly Queue<Action<Form>> _answers = new Queue<Action<Form>>();
        static Timer _timer;

        public static Form Start()
        {
            if (_mainWindow == null)
                _mainWindow = Host.Program.Start();
            return _mainWindow;
        }

        /// <summary>
        /// Queues an answer for the next modal dialog that opens: the action gets the dialog form
        /// (set its values, then set DialogResult or click a button to close it).
        /// </summary>
        public static void Answer(Action<Form> answer)
        {
            _answers.Enqueue(answer);
            if (_timer == null)
            {
                _timer = new Timer { Interval = 100 };
                _timer.Tick += (s, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                    if (dialog != null && _answers.Count > 0)
                        _answers.Dequeue()(dialog);
                };
            }
            _timer.Start();
        }

        /// <summary>Answers the next modal dialog by closing it with the given result.</summary>
        public static void Answer(DialogResult result)
        {
            Answer(f => f.DialogResult = result);
        }

        /// <summary>Fails when answers queued by a test were never used, and clears them.</summary>
        public static void AssertAllAnswered()
        {
            int left = _answers.Count;
            _answers.Clear();
            Assert.Equal(0, left);
        }
    }
}
