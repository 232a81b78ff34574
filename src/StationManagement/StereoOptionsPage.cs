/*
 * Options page for the Rift mirror, Rift quality and stereo anti-aliasing settings. Reset loads
 * them from the RobotStudio option store into the controls, and Apply writes them back. The
 * control change handlers set Modified, and Apply and Reset clear it. The headset label's designer
 * text serves as a format template, refilled with Yes or No at construction and on each 500 ms
 * status timer tick.
 */
using System;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations.Forms;


namespace ValleTia.StationManagement
{
  public partial class StereoOptionsPage : UserControl, IOptionsPage
  {
    /// <summary>
    /// Holds the label's designer text with its {0} placeholder, so each refresh formats from the
    /// template rather than from the last result.
    /// </summary>
    private string _hmdAvailableText;

    public StereoOptionsPage()
    {
      InitializeComponent();
      // Must run before UpdateRiftStatus, which overwrites the label and would otherwise remove
      // the placeholder.
      _hmdAvailableText = labelHeadset.Text;
      UpdateRiftStatus();
      Reset();
    }
    #region IOptionsPage Members

    public string Caption
    {
      get 
      {
        return OptionStrings.StereoPage;
      }
    }

    public string Description
    {
      get
      {
        return OptionStrings.StereoPage;
      }
    }

    public string GroupCaption
    {
      get
      {
        return OptionStrings.PAGE_GRAPHICS;
      }
    }

    public string Id
    {
      get
      {
        return "Stereo";
      }
    }

    /// <summary>
    /// Set by the control change handlers and by SetDefault; cleared by Apply and Reset.
    /// </summary>
    public bool Modified
    {
      get;
      private set;
    }

    public Control PageControl
    {
      get {
        return this;
      }
    }

    public void Apply()
    {
      Options.SetValue("RobotStudio", "Graphics.Rift.Mirror", checkBoxRiftMirror.Checked);
      Options.SetValue("RobotStudio", "Graphics.Rift.Quality", trackBarRiftQuality.Value);
      Options.SetValue("RobotStudio", "Graphics.Stereo.DisableAA", checkBoxDisableAA.Checked);
      Modified = false;
    }

    public bool HasErrors()
    {
      return false;
    }

    public void Reset()
    {
      checkBoxRiftMirror.Checked = (bool)Options.GetValue("RobotStudio", "Graphics.Rift.Mirror");
      // The track bar only accepts values from 50 to 100, so a stored quality outside that range
      // throws when assigned.
      trackBarRiftQuality.Value = (int)Options.GetValue("RobotStudio", "Graphics.Rift.Quality");
      checkBoxDisableAA.Checked = (bool)Options.GetValue("RobotStudio", "Graphics.Stereo.DisableAA");
      // Assigning the checkboxes above raises CheckedChanged, which sets Modified; clearing it
      // last makes freshly loaded values count as unchanged.
      Modified = false;
    }

    public void SetDefault()
    {
      checkBoxRiftMirror.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Graphics.Rift.Mirror");
      trackBarRiftQuality.Value = (int)Options.GetDefaultValue("RobotStudio", "Graphics.Rift.Quality");
      checkBoxDisableAA.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Graphics.Stereo.DisableAA");
      // Defaults are only shown in the controls until Apply stores them, so the page reports
      // itself as modified.
      Modified = true;
    }

    #endregion

    private void checkBoxRiftMirror_CheckedChanged(object sender, EventArgs e)
    {
      Modified = true;
    }

    private void trackBarRiftQuality_Scroll(object sender, EventArgs e)
    {
      Modified = true;
    }

    private void timerStatus_Tick(object sender, EventArgs e)
    {
      UpdateRiftStatus();
    }

    private void UpdateRiftStatus()
    {
      var rift = GraphicControl.IsStereoModeAvailable(GraphicStereoMode.Rift) ? Resources.Yes : Resources.No;
      labelHeadset.Text = string.Format(_hmdAvailableText, rift);
    }

    private void checkBoxForceAdvLighting_CheckedChanged(object sender, EventArgs e)
    {
      Modified = true;
    }

    private void checkBoxDisableAA_CheckedChanged(object sender, EventArgs e)
    {
      Modified = true;
    }
  }
}
