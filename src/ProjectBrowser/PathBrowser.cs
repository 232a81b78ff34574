/*
 * Hosts the path tree browser. It has the same structure as the layout browser, but its tree model
 * is a PathTreeModel. At construction it registers the free tools, plus the full tool set at debug
 * feature level. It answers the collapse and show-hidden commands by refreshing the tree, and for
 * show-hidden it first flips the model's flag.
 */
namespace ValleTia.ProjectBrowser
{
  using ValleTia.ElementToolControls;
  using ValleTia.GUISupport;
  using ValleTia.StationManagement.Browsers;
  using RobotStudio.API.Internal.Forms;
  using ABB.Robotics.RobotStudio.Environment;

  class PathBrowser : StationBrowserBase, IStationBrowser, IDelayLoadedWindowControl
  {
    public PathBrowser() : base("ElementBrowser", (stn)=>new PathTreeModel(stn)) { }

    protected override void InitToolHostControl(ToolHostControl ctl)
    {
      Setup.RegisterToolsFree(ctl);
      if (AppConfiguration.FeatureLevel == FeatureLevel.Debug)
      {
        // Errors from the debug-only tool registration are ignored, so the free tools stay
        // registered.
        try
        {
          Setup.RegisterTools(ctl);
        }
        catch { }
      }
    }

    public string[] GetSubscribedCommands()
    {
      return new string[] {
        "BrowserCollapse",
        "BrowserShowHidden"
      };
    }
    public void OnUpdateCommand(ABB.Robotics.RobotStudio.Environment.UpdateCommandUIEventArgs e)
    {
      PathTreeModel model = (PathTreeModel)_treeView.TreeModel;
      // Without an active station there is no model, so neither command's state is updated.
      if (model == null)
        return;

      switch (e.Id)
      {
        case "BrowserCollapse":
          e.Enabled = true;
          break;
        case "BrowserShowHidden":
          // Only at debug feature level is show-hidden enabled, and it shows as checked while the
          // model already shows hidden nodes.
          e.Enabled = AppConfiguration.FeatureLevel == FeatureLevel.Debug;
          e.Checked = model.ShowHidden;
          break;
      }
    }

    public void OnExecuteCommand(ABB.Robotics.RobotStudio.Environment.ExecuteCommandEventArgs e)
    {
      PathTreeModel model = (PathTreeModel)_treeView.TreeModel;
      switch (e.Id)
      {
        case "BrowserCollapse":
          _treeView.Refresh(false);
          break;
        case "BrowserShowHidden":
          model.ShowHidden = !model.ShowHidden;
          _treeView.Refresh(true);
          break;
      }
    }
  }
}
