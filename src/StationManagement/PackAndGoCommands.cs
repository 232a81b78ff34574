/*
 * Connects the pack and unpack command-bar buttons to shared handlers that branch on the command
 * id. It also opens the unpack wizard directly with a preset source path. InitializeFree wires
 * only the unpack button and InitializeFull only the pack button. Neither command is enabled while
 * the simulation is running or tracing.
 */
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport;
using ValleTia.StationManagement.PackAndGo;


namespace ValleTia.StationManagement
{
  static class PackAndGoCommands
  {

    /// <summary>
    /// The wizard is shown modally over the main window, and the using block disposes it after the
    /// dialog closes.
    /// </summary>
    public static void LaunchUnpackWizard(string path, bool loadGeo)
    {
      using (UnpackWizard wiz = new UnpackWizard())
      {
        wiz.SourcePath = path;
        wiz.LoadGeometry = loadGeo;
        wiz.ShowDialog(UIEnvironment.MainWindow);
      }
    }

    #region Initialize

    public static void InitializeFree()
    {
      CommandBarButton cmd = CommandBarButton.FromID("FileUnpackAndWork");
      cmd.UpdateCommandUI += cmd_UpdateCommandUI;
      cmd.ExecuteCommand += cmd_ExecuteCommand;
    }

    public static void InitializeFull()
    {
      CommandBarButton cmd = CommandBarButton.FromID("FilePackAndGo");
      cmd.UpdateCommandUI += cmd_UpdateCommandUI;
      cmd.ExecuteCommand += cmd_ExecuteCommand;
    }
    #endregion

    static void cmd_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
    {
      // Starts disabled, so any id not matched below stays disabled.
      e.Enabled = false;

      Station station = Station.ActiveStation;

      switch (e.Id)
      {
        case "FilePackAndGo":
          // Packing also needs an active station that has FileInfo.
          e.Enabled = (station != null
            && station.FileInfo != null
            && Simulator.State != SimulationState.Running
            && Simulator.State != SimulationState.Trace);
          break;

        case "FileUnpackAndWork":
          e.Enabled = (Simulator.State != SimulationState.Running
            && Simulator.State != SimulationState.Trace);
          break;
      }
    }

    static void cmd_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
    {
      switch (e.Id)
      {
        case "FilePackAndGo":
          DialogBox.Show(new PackAndGoCtrl());
          break;

        case "FileUnpackAndWork":
          using (UnpackWizard wiz = new UnpackWizard())
          {
            // Unlike LaunchUnpackWizard, no source path or geometry flag is preset here.
            wiz.ShowDialog(UIEnvironment.MainWindow);
          }
          break;
      }
    }
  }
}
