/*
 * Base Windows Forms control for station browsers. It hosts a WPF tree view in an ElementHost that
 * fills the control, with a tool host docked below. Subclasses pass a name, used for the tool host
 * and the host control, and a factory that builds a tree model for a station. SetActiveProject
 * disposes the old model and builds a new one when the station changes. When the control is hidden
 * while the Controller or RAPID tab is active, the tree's selected objects may be removed from the
 * global selection.
 */
using ABB.Robotics.RobotStudio.Environment;
using RobotStudio.API.Internal.Forms;
using System;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.UI;
using System.Linq;
using ABB.Robotics.RobotStudio.Stations;
using System.Windows.Forms.Integration;

namespace ValleTia.StationManagement.Browsers
{
  public abstract class StationBrowserBase : Control
  {
    protected WpfTreeView _treeView;

    protected Station _station;
    private ToolHostControl _toolHostControl;
    private ElementHost _elemHost;

    /// <summary>
    /// Called once for each station change to build the model for the new station.
    /// </summary>
    private Func<Station, TreeModel> _modelFactory;

    abstract protected void InitToolHostControl(ToolHostControl ctl);

    public StationBrowserBase(string name, Func<Station, TreeModel> modelFactory)
    {
      this._modelFactory = modelFactory;
      this._treeView = new WpfTreeView();
      this._elemHost = new ElementHost()
      {
        Child = _treeView
      };

      _toolHostControl = (ToolHostControl)ToolControlManager.CreateToolHost(name);

      SuspendLayout();

      _elemHost.BackColor = System.Drawing.SystemColors.Window;
      _elemHost.AllowDrop = true;
      
      _elemHost.Dock = DockStyle.Fill;
      _elemHost.TabIndex = 0;
      _elemHost.Name = name;
     

      _toolHostControl.Dock = DockStyle.Bottom;
      _toolHostControl.TabIndex = 1;

      Controls.Add(_elemHost);
      Controls.Add(_toolHostControl);
      ResumeLayout(false);

      // Runs inside the base constructor, so a subclass override executes before the subclass
      // constructor body.
      InitToolHostControl(_toolHostControl);

      VisibleChanged += StationBrowserBase_VisibleChanged;
    }

    public WpfTreeView TreeView { get { return this._treeView; } }

    private void StationBrowserBase_VisibleChanged(object sender, EventArgs e)
    {
      string cur_tab_id = UIEnvironment.ActiveRibbonTab == null ? null : UIEnvironment.ActiveRibbonTab.Id;
      if (!Visible && _treeView.TreeModel != null)
      {
        if (cur_tab_id == "Controller" || cur_tab_id == "RAPID")
        {
          var tabGroup = RibbonContextTabGroup.FromSelectionType(UIEnvironment.RibbonSelectionType);
          // Objects are removed only when the active tab is not among the context tabs for the
          // current selection type.
          if (tabGroup != null && !tabGroup.RibbonTabs.Contains(UIEnvironment.ActiveRibbonTab))
            _treeView.TreeModel.GetSelectedObjects().ToList().ForEach(o => Selection.SelectedObjects.Remove(o));
        }
      }
    }

    public void SetActiveProject(Project prj)
    {
      // A project that is not a Station gives null, which clears the tree.
      Station newstn = prj as Station;
      // If the station is the same, the existing model is kept and nothing is disposed.
      if (this._station != newstn)
      {
        this._station = newstn;

        var disposable = this._treeView.TreeModel as IDisposable;
        if (disposable != null)
          disposable.Dispose();
        if (this._station != null)
          this._treeView.TreeModel = this._modelFactory(this._station);
        else
          this._treeView.TreeModel = null;
      }
    }

    public void RenameSelectedObject()
    {
      this._treeView.RenameSelectedNode();
    }
  }
}
