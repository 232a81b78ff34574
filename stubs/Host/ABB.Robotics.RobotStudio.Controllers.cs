// Host stand-in: controller user interface entry points the add-in uses.
using System;
using System.IO;
using System.Windows.Forms;

namespace ABB.Robotics.RobotStudio.Controllers
{

    public static class ControllerManager
    {
        /// <summary>Opens a controller file (RAPID module, configuration) in a read-only viewer window.</summary>
        public static void ShowControllerUserInterface(string fileName)
        {
            var form = new Form { Text = Path.GetFileName(fileName), Width = 640, Height = 480 };
            form.Controls.Add(new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Both,
                Dock = DockStyle.Fill,
                Text = File.ReadAllText(fileName)
            });
            form.Show();
        }
    }
}
