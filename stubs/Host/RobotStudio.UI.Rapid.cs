// Host stand-in: the program editor document window of a controller.
using System;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Environment;
using RobotStudio.Services.RobApi;

namespace RobotStudio.UI.Rapid
{

    /// <summary>A text editor of one controller's program, shown as a document.</summary>
    public class RapidControllerTextEditorWindow : DocumentWindow
    {
        public RapidControllerTextEditorWindow(RobControllerConnection connection, string caption)
            : base(null, caption)
        {
            Connection = connection;
            SyntaxEditor = new RichTextBox { Dock = DockStyle.Fill, AcceptsTab = true, WordWrap = false, Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9f) };
            SyntaxEditor.TextChanged += (s, e) => Modified = true;
            Control = SyntaxEditor;
        }

        public RobControllerConnection Connection { get; }

        public RichTextBox SyntaxEditor { get; }

        /// <summary>The RAPID address ("RAPID/task/module/name") the editor was last opened at.</summary>
        public string Url { get; set; }

        /// <summary>True when the text changed since it was loaded or saved.</summary>
        public bool Modified { get; set; }

        /// <summary>Closes the editor; with unsaved changes the user is asked first, and No keeps it open.</summary>
        public override bool Close()
        {
            if (Modified && MessageBox.Show(UIEnvironment.MainWindow, "Discard the changes in " + Caption + "?", Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return false;
            return base.Close();
        }
    }
}
