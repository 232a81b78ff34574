/*
 * Hosts the graphics tree browser: the base class builds the tree view and tool host, and gives
 * each active station its own GraphicTreeModel. It registers no tools and subscribes to no
 * commands, and its command handlers are empty.
 */
namespace ValleTia.ProjectBrowser
{
  using ABB.Robotics.RobotStudio.Stations;
  using ValleTia.GUISupport;
  using ValleTia.StationManagement.Browsers;
  using RobotStudio.API.Internal.Forms;
  using ABB.Robotics.RobotStudio.Stations.Forms;
  using ABB.Robotics.RobotStudio.Environment;

  class GraphicBrowser : StationBrowserBase, IStationBrowser, IDelayLoadedWindowControl
  {
    public GraphicBrowser() : base("GraphicsBrowser",(stn)=>new GraphicTreeModel(stn)) { }

    protected override void InitToolHostControl(ToolHostControl ctl)
    {
    }

    public string[] GetSubscribedCommands()
    {
      return new string[] { };
    }

    public void OnUpdateCommand(UpdateCommandUIEventArgs e)
    {
    }

    public void OnExecuteCommand(ExecuteCommandEventArgs e)
    {
    }
  }
}
