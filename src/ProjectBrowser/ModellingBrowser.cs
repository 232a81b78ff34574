/*
 * Provides the modelling browser: the base browser builds its tree from a ModellingTreeModel for
 * each station. Modeling tools are registered in the tool host only at the PowerPac feature level.
 * The browser exposes four view filter commands, reports their enabled and checked state from the
 * tree model's flags, and flips those flags when a command runs.
 */
using ABB.Robotics.RobotStudio.Environment;
using RobotStudio.UI.Modeling;
using ValleTia.GUISupport;
using ValleTia.StationManagement.Browsers;
using RobotStudio.API.Internal.Forms;

namespace ValleTia.ProjectBrowser
{
  public class ModellingBrowser : StationBrowserBase, IStationBrowser, IObjectBrowser
  {
    public ModellingBrowser()
      : base("ModelingBrowser",
             stn => new ModellingTreeModel(stn)
        )
    {
    }

    protected override void InitToolHostControl(ToolHostControl ctl)
    {
      if (AppConfiguration.FeatureLevel == FeatureLevel.RobotStudioWithPowerPac)
      {
        // Any exception from tool registration is swallowed so the browser still opens without the
        // modeling tools.
        try
        {
          Setup.RegisterTools(ctl);
        }
        catch
        {
          // do nothing if modeling add-in not available,
          // as this can only be disabled be uninstalling this plugin (PowerPac)
        }
      }
    }

    #region IObjectBrowser implementations
    public string[] GetSubscribedCommands()
    {
      return new string[]
      {
        "BrowserShowHidden",
        "ViewModelingFilter_ShowGroups",
        "ViewModelingFilter_ShowBodies",
        "ViewModelingFilter_ShowFaces"
      };
    }

    public void OnUpdateCommand(UpdateCommandUIEventArgs e)
    {
      // A direct cast, so a tree model of another type throws; a missing model leaves the command
      // state unchanged.
      ModellingTreeModel modelTreeModel = (ModellingTreeModel) _treeView.TreeModel;
      
      if (modelTreeModel == null)
        return;

      e.Enabled = true;
      
      switch (e.Id)
      {
        case "BrowserShowHidden":
          {
            // Show hidden is enabled only at the PowerPac feature level, while the other three
            // filters stay enabled.
            e.Enabled = AppConfiguration.FeatureLevel == FeatureLevel.RobotStudioWithPowerPac;
            e.Checked = modelTreeModel.ShowHidden;
            break;
          }
        case "ViewModelingFilter_ShowGroups":
          {
            e.Checked = modelTreeModel.ShowGroups;
            break;
          }
        case "ViewModelingFilter_ShowBodies":
          {
            e.Checked = modelTreeModel.ShowBodies;
            break;
          }
        case "ViewModelingFilter_ShowFaces":
          {
            e.Checked = modelTreeModel.ShowFaces;
            break;
          }
      }
    }

    public void OnExecuteCommand(ExecuteCommandEventArgs e)
    {
      ModellingTreeModel modelTreeModel = (ModellingTreeModel)_treeView.TreeModel;
      
      if (modelTreeModel == null)
        return;
      
      switch (e.Id)
      {
        case "BrowserShowHidden":
          {
            modelTreeModel.ShowHidden = !modelTreeModel.ShowHidden;
            // Only this toggle refreshes the tree view here; the other filters just flip the
            // model's flag.
            _treeView.Refresh(true);
            break;
          }
        case "ViewModelingFilter_ShowGroups":
          {
            modelTreeModel.ShowGroups = !modelTreeModel.ShowGroups;
            break;
          }
        case "ViewModelingFilter_ShowBodies":
          {
            modelTreeModel.ShowBodies = !modelTreeModel.ShowBodies;
            break;
          }
        case "ViewModelingFilter_ShowFaces":
          {
            modelTreeModel.ShowFaces = !modelTreeModel.ShowFaces;
            break;
          }
      }
    }
    #endregion
  }
}
