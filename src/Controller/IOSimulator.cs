/*
 * Shows a name-sorted list of the I/O signals of one controller, or of all controllers of a
 * station, and lets the user flip a signal's value by double-clicking it. SetController stores the
 * source and rebuilds the list through RefreshSignals. Each list item keeps its signal in Tag,
 * which the double-click handler reads back to write the new value. The list is not reread
 * automatically, so values changed elsewhere appear only after RefreshSignals runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.Controller
{
    /// <summary>
    /// Lists the I/O signals of a controller (or of every controller of a station) with their
    /// values; double-clicking a signal toggles it between 0 and 1.
    /// </summary>
    public class IOSimulator : UserControl
    {
        private readonly ListView _list;

        public IOSimulator()
        {
            _list = new ListView();
            _list.Dock = DockStyle.Fill;
            _list.View = View.Details;
            _list.FullRowSelect = true;
            _list.Columns.Add("Signal", 160);
            _list.Columns.Add("Value", 80);
            _list.DoubleClick += List_DoubleClick;
            Controls.Add(_list);
        }

        /// <summary>
        /// The controller or station shown; null before one is set.
        /// </summary>
        public ProjectObject Controller { get; private set; }

        public void SetController(ProjectObject controller)
        {
            Controller = controller;
            RefreshSignals();
        }

        public void RefreshSignals()
        {
            var signals = new List<RsSignal>();
            // Any other object, or null, leaves the list empty after the clear below.
            if (Controller is RsIrc5Controller ctrl)
                signals.AddRange(ctrl.IOSignals);
            else if (Controller is Station station)
                signals.AddRange(station.Irc5Controllers.Cast<RsIrc5Controller>().SelectMany(c => c.IOSignals));

            _list.BeginUpdate();
            try
            {
                _list.Items.Clear();
                // Names are compared ignoring case, so "di1" comes before "DI2".
                foreach (RsSignal signal in signals.OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase))
                {
                    ListViewItem item = new ListViewItem(new[] { signal.Name, signal.Value.ToString() });
                    item.Tag = signal;
                    _list.Items.Add(item);
                }
            }
            finally
            {
                _list.EndUpdate();
            }
        }

        private void List_DoubleClick(object sender, EventArgs e)
        {
            // With no row or several rows selected, a double-click does nothing.
            if (_list.SelectedItems.Count != 1)
                return;
            ListViewItem item = _list.SelectedItems[0];
            RsSignal signal = (RsSignal)item.Tag;
            // Zero becomes 1 and any other value becomes 0. For example, a value of 5 is written
            // as 0.
            signal.Value = signal.Value == 0 ? 1 : 0;
            // Only the clicked row's text is updated; the other rows are not reread.
            item.SubItems[1].Text = signal.Value.ToString();
        }
    }
}
