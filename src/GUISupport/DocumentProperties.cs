/*
 * Shows the given DocumentInfo's properties through a property grid that fills the control, with
 * its toolbar and description pane hidden.
 */
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// Lists the properties of a document.
    /// </summary>
    public class DocumentProperties : UserControl
    {
        public DocumentProperties(DocumentInfo info)
        {
            // Gives DialogBox the initial size it reads before docking.
            Size = new System.Drawing.Size(360, 320);
            PropertyGrid grid = new PropertyGrid
            {
                Dock = DockStyle.Fill,
                ToolbarVisible = false,
                HelpVisible = false,
                SelectedObject = info,
                Name = "propertyGrid"
            };
            Controls.Add(grid);
        }
    }
}
