/*
 * Hosts the layout tree browser, with a LayoutTreeModel built for each station by the base class.
 * It registers the free tools on the tool host, and more tools at debug feature level. It handles
 * two ribbon commands: collapse refreshes the tree, and show-hidden flips the model's flag and
 * then refreshes.
 */
namespace ValleTia.ProjectBrowser
{
  using ABB.Robotics.RobotStudio.Environment;
  using ValleTia.GUISupport;
  using ValleTia.ObjectToolControls;
  using ValleTia.StationManagement.Browsers;
  using RobotStudio.API.Internal.Forms;

  class LayoutBrowser : StationBrowserBase, IStationBrowser, IDelayLoadedWindowControl
  {
    public LayoutBrowser() : base("ObjectBrowser", (stn) => new LayoutTreeModel(stn)) { }

    protected override void InitToolHostControl(ToolHostControl ctl)
    {
      Setup.RegisterToolsFree(ctl);
      if (AppConfiguration.FeatureLevel == FeatureLevel.Debug)
      {
        // A failure while registering the debug-only tools is swallowed, so the browser is still
        // built with the free tools.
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
    public void OnUpdateCommand(UpdateCommandUIEventArgs e)
    {
      LayoutTreeModel model = (LayoutTreeModel)_treeView.TreeModel;
      // No model exists while no station is active, so the command state is left as it is.
      if (model == null)
        return;

      switch (e.Id)
      {
        case "BrowserCollapse":
          e.Enabled = true;
          break;
        case "BrowserShowHidden":
          // Show-hidden can be toggled only at debug feature level, and its check mark follows the
          // model's flag.
          e.Enabled = AppConfiguration.FeatureLevel == FeatureLevel.Debug;
          e.Checked = model.ShowHidden;
          break;
      }
    }

    public void OnExecuteCommand(ExecuteCommandEventArgs e)
    {
      LayoutTreeModel model = (LayoutTreeModel)_treeView.TreeModel;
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
