using System;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio.Environment;
using RobotStudio.Services.Rapid;
using RobotStudio.Services.RobApi;
using RobotStudio.UI.Rapid;

namespace ValleTia.AppFramework
{
    /// <summary>
    /// Opens the program editor of a controller at a RAPID symbol.
    /// </summary>
    public static class RapidEditorPresenter
    {
        /// <summary>
        /// Shows the controller's editor window, opening one when there is none, sets its module
        /// scope ("RAPID/task/module") from the URL and selects the first occurrence of the
        /// symbol the URL names.
        /// </summary>
        public static Task OpenFromUrl(RobControllerConnection connection, string url, bool activate)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            RapidUrl rapidUrl = new RapidUrl(url);
            RapidControllerTextEditorWindow window = UIEnvironment.Windows.OfType<RapidControllerTextEditorWindow>().FirstOrDefault(w => w.Connection == connection);
            if (window == null)
            {
                window = new RapidControllerTextEditorWindow(connection, string.IsNullOrEmpty(rapidUrl.ModuleName) ? rapidUrl.Root : rapidUrl.ModuleName);
                UIEnvironment.Windows.Add(window);
            }
            window.Url = rapidUrl.Url;
            if (activate)
                DocumentWindow.ActiveDocumentWindow = window;

            if (!string.IsNullOrEmpty(rapidUrl.ModuleName))
                window.SyntaxEditor.Tag = string.Join("/", rapidUrl.Root, rapidUrl.TaskName, rapidUrl.ModuleName);

            if (!string.IsNullOrEmpty(rapidUrl.Name))
            {
                int index = window.SyntaxEditor.Text.IndexOf(rapidUrl.Name, StringComparison.OrdinalIgnoreCase);
                if (index >= 0)
                {
                    window.SyntaxEditor.Select(index, rapidUrl.Name.Length);
                    window.SyntaxEditor.ScrollToCaret();
                }
            }
            return Task.CompletedTask;
        }
    }
}
