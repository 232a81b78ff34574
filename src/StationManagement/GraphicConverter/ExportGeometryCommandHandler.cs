/*
 * Wires up the geometry export command and opens an ExportPane for the selected part, component
 * group or station. Register also fills the extension-to-factory table that ExportPane reads when
 * a format is chosen. The tool window closes from the pane's Close button or when the active
 * project changes. The project handler is removed when the host is disposed.
 */
using System;
using System.Windows.Forms.Integration;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;

namespace ValleTia.StationManagement.GraphicConverter
{
	public class ExportGeometryCommandHandler
	{
		public static void Register()
		{
			CommandBarButton cmd = CommandBarButton.FromID("FileExportGeometry");
			cmd.UpdateCommandUI += new UpdateCommandUIEventHandler(ExportGeometryCommandHandler_UpdateCommandUI);
			cmd.ExecuteCommand += new ExecuteCommandEventHandler(ExportGeometryCommandHandler_ExecuteCommand);

			// Dictionary.Add throws on a duplicate key, so Register can run only once per process.
			RegisterOptionControls();
		}

		private static void RegisterOptionControls()
		{
			// Keys are compared with the default case-sensitive comparer against each converter's
			// first export extension, so they must match it exactly, including the leading dot.
			ExportPane.OptionsControls.Add(".dxf", () =>
			{
				return new ValleTia.StationManagement.GraphicConverter.Options2dControl();
			});
			ExportPane.OptionsControls.Add(".svg", () =>
			{
				return new ValleTia.StationManagement.GraphicConverter.Options2dControl();
			});
			ExportPane.OptionsControls.Add(".sat", () =>
			{
				return new ValleTia.StationManagement.GraphicConverter.ACISOptionsControl();
			});
			ExportPane.OptionsControls.Add(".asat", () =>
			{
				return new ValleTia.StationManagement.GraphicConverter.ACISOptionsControl();
			});
			ExportPane.OptionsControls.Add(".dae", () =>
			{
				return new ValleTia.StationManagement.GraphicConverter.ColladaOptionsControl();
			});
			ExportPane.OptionsControls.Add(".catpart", () =>
			{
				return new ValleTia.StationManagement.GraphicConverter.CatiaOptionsControl();
			});
			ExportPane.OptionsControls.Add(".catproduct", () =>
			{
				return new ValleTia.StationManagement.GraphicConverter.CatiaOptionsControl();
			});
			ExportPane.OptionsControls.Add(".stp", () =>
			{
				return new ValleTia.StationManagement.GraphicConverter.CadOptionsControl();
			});
			ExportPane.OptionsControls.Add(".x", () =>
			{
				// The lambda builds a new settings object on each call, so every panel starts from
				// these defaults.
				return new ValleTia.StationManagement.GraphicConverter.GenericOptionsControl(
					new ABB.Robotics.RobotStudio.Stations.GenericGraphicExportSettings()
					{
						Scale = 1000.0,//Convert to mm
						IncludeInvisibleObjects = false,
						LeftHandedMatrices = true
					});
			});
		}


		private static void ExportGeometryCommandHandler_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
		{
			object obj = ABB.Robotics.RobotStudio.Selection.SelectedObjects.SingleSelectedObject;
			e.Enabled = (obj is ABB.Robotics.RobotStudio.Stations.Part) || (obj is GraphicComponentGroup) || (obj is Station);
		}

		private static void ExportGeometryCommandHandler_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
		{
			// Building the pane binds the current selection; a null BoundObject means there is not
			// a single project object to export.
			ExportPane pane = new ExportPane();
			if (pane.BoundObject == null)
			{
				Logger.AddMessage(Resources.NoExportableObjectsSelected);
				return;
			}

			ElementHost eh = new ElementHost();
			System.Windows.Size size = pane.GetPixelSize();
			// Only the height comes from the pane; the tool window host decides the width.
			eh.Height = (int)size.Height;
			eh.Child = pane;
			string name;
			if (pane.BoundObject is Station)
			{
				name = Resources.Station;
			}
			else
			{
				name = pane.BoundObject.Name;
			}
			eh.Text = string.Format(Resource.ExportGeometryFormat, name); 

			pane.CloseButton.Click += (s, f) => { ToolControlServices.CloseActiveToolControl(); };
			ToolControlServices.ShowToolControl(eh, null, null);
			// The handler closes whatever tool control is active when the project switches.
			EventHandler closeTool = (s, ee) => { ToolControlServices.CloseActiveToolControl(); };
			Project.ActiveProjectChanged += closeTool;
			eh.Disposed += (s, g) => 
			{
				// Unsubscribing here stops a closed pane's handler from closing other tool windows
				// on later project changes.
				Project.ActiveProjectChanged -= closeTool;
			};
		}

	}
}
