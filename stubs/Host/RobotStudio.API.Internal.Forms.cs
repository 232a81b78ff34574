// Host stand-in: the tool strips the host puts under its browser windows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Environment;

namespace RobotStudio.API.Internal.Forms
{

    /// <summary>A strip of command buttons under a browser; a click runs the button's command.</summary>
    public class ToolHostControl : UserControl
    {
        private readonly ToolStrip _strip = new ToolStrip { Dock = DockStyle.Fill, GripStyle = ToolStripGripStyle.Hidden };
        private readonly List<CommandBarButton> _tools = new List<CommandBarButton>();

        public ToolHostControl(string name)
        {
            Name = name;
            Height = 27;
            Controls.Add(_strip);
            _strip.Paint += (s, e) => UpdateTools();
        }

        public IEnumerable<CommandBarButton> Tools { get { return _tools; } }

        public void AddTool(CommandBarButton button)
        {
            if (button == null || _tools.Contains(button))
                return;
            _tools.Add(button);
            var item = new ToolStripButton(button.Caption, button.Image) { Tag = button, ToolTipText = button.HelpText };
            item.Click += (s, e) => button.Raise(ExecuteCommandReason.User);
            _strip.Items.Add(item);
        }

        private void UpdateTools()
        {
            foreach (ToolStripButton item in _strip.Items.OfType<ToolStripButton>())
            {
                var state = ((CommandBarButton)item.Tag).QueryState();
                if (item.Enabled != state.Enabled) item.Enabled = state.Enabled;
                if (item.Checked != state.Checked) item.Checked = state.Checked;
            }
        }
    }

    public static class ToolControlManager
    {
        /// <summary>Creates the tool strip of one browser.</summary>
        public static Control CreateToolHost(string name)
        {
            if (!ToolControlManagerInternal.IsInitialized)
                throw new InvalidOperationException("The tool control manager is not initialized.");
            return new ToolHostControl(name);
        }
    }

    public static class ToolControlManagerInternal
    {
        internal static bool IsInitialized { get; private set; }

        public static void Initialize()
        {
            IsInitialized = true;
        }
    }
}
