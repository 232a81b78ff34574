// Host stand-in: the 3D view document windows and the view commands.
using System;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;

namespace RobotStudio.UI.Graphics
{

    /// <summary>A document window showing one view of a station.</summary>
    public class GraphicWindow : DocumentWindow
    {
        public GraphicWindow(Station station)
            : this(station, 0)
        {
        }

        public GraphicWindow(Station station, int viewIndex)
        {
            ViewIndex = viewIndex;
            Tag = station;
            GraphicControl = new GraphicControl { RootObject = station };
            Control = GraphicControl;
            UpdateCaptionFromProjectName(station?.Name);
            ProjectObject.ProjectObjectChanged += Station_Changed;
        }

        /// <summary>The view closes with its station.</summary>
        private void Station_Changed(object sender, ProjectObjectChangedEventArgs e)
        {
            if (e.ChangeType != ProjectObjectChangeType.Disposing || e.ChangedObject != Tag)
                return;
            ProjectObject.ProjectObjectChanged -= Station_Changed;
            Close();
        }

        public int ViewIndex { get; }

        public GraphicControl GraphicControl { get; }

        /// <summary>The caption is the project name, with the view number when there are more views.</summary>
        public void UpdateCaptionFromProjectName(string projectName)
        {
            string name = string.IsNullOrEmpty(projectName) ? "View" : projectName;
            Caption = ViewIndex == 0 ? name : name + ":" + (ViewIndex + 1);
        }
    }

    /// <summary>The view commands of the free level.</summary>
    public static class Main
    {
        private static readonly string[] s_freehandReferences = { "ViewFreehandRefGlobal", "ViewFreehandRefLocal", "ViewFreehandRefUCS", "ViewFreehandRefWobj", "ViewFreehandRefTool" };

        /// <summary>The id of the active freehand reference command.</summary>
        public static string FreehandReference { get; private set; } = "ViewFreehandRefGlobal";

        /// <summary>Wires the freehand reference commands: one of them is active, shown checked.</summary>
        public static void InitializeFree()
        {
            foreach (string id in s_freehandReferences)
            {
                CommandBarButton btn = CommandBarButton.FromID(id);
                if (btn == null)
                    continue;
                btn.UpdateCommandUI += (s, e) =>
                {
                    e.Enabled = Station.ActiveStation != null;
                    e.Checked = FreehandReference == e.Id;
                };
                btn.ExecuteCommand += (s, e) => FreehandReference = e.Id;
            }
        }
    }
}
