using ABB.Robotics.RobotStudio.Environment;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// A browser window control that handles commands while it is the active window.
    /// </summary>
    public interface IObjectBrowser
    {
        /// <summary>
        /// Ids of the commands the browser handles.
        /// </summary>
        string[] GetSubscribedCommands();

        void OnUpdateCommand(UpdateCommandUIEventArgs e);

        void OnExecuteCommand(ExecuteCommandEventArgs e);

        void RenameSelectedObject();
    }
}
