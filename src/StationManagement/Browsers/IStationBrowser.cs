/*
 * Browser window contract that also lets the caller switch the active project.
 */
using ABB.Robotics.RobotStudio;
using ValleTia.GUISupport;

namespace ValleTia.StationManagement.Browsers
{
    public interface IStationBrowser : IDelayLoadedWindowControl, IObjectBrowser
    {
        void SetActiveProject(Project prj);
    }
}
