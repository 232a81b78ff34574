/*
 * Wires two command bar buttons that move between RAPID code in the controller text editor and the
 * matching objects in the active station. Each button's update handler decides enablement by
 * running the same lookups its execute handler will run, so a button is only enabled when
 * execution can find a target. UrlFromObject maps a selected station object to its controller and
 * a RAPID URL that the editor can open. ObjectFromUrl works the other way, resolving a RAPID
 * symbol from the editor to a station object through the controller's system id, the task and the
 * module. Register must run before either button does anything.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.AppFramework;
using ValleTia.ProjectBrowser;
using RobotStudio.Services.Controller;
using RobotStudio.Services.Rapid;
using RobotStudio.Services.Rapid.Language;
using RobotStudio.Services.RobApi;
using RobotStudio.UI.Graphics;
using RobotStudio.UI.Rapid;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ValleTia.StationManagement
{
    internal class StationRapidCommands
    {
        /// <summary>
        /// Each call attaches another pair of handlers to every button it finds, so a second call
        /// would run each handler twice.
        /// </summary>
        internal static void Register()
        {
            RegisterCommand("GoToRapidDeclaration");
            RegisterCommand("RapidEditorGoToVisualization");
        }

        /// <summary>
        /// A button id that FromID cannot resolve is skipped silently, leaving that command
        /// unhandled.
        /// </summary>
        private static void RegisterCommand(string id)
        {
            CommandBarButton btn = CommandBarButton.FromID(id);
            if (btn != null)
            {
                // The update result becomes the button's enabled state, and the execute handler's
                // task is handed back through CompletionTask so the command completes when the
                // async work does.
                btn.UpdateCommandUI += (s, e) => e.Enabled = OnUpdateCommandUI(e);
                btn.ExecuteCommand += (s, e) => e.CompletionTask = OnExecuteCommand(e);
            }
        }

        /// <summary>
        /// Mirrors the checks in OnExecuteCommand without acting on them, returning false at the
        /// first lookup that fails.
        /// </summary>
        private static bool OnUpdateCommandUI(UpdateCommandUIEventArgs e)
        {
            switch (e.Id)
            {
                case "RapidEditorGoToVisualization":
                    RapidControllerTextEditorWindow textEditorWnd = DocumentWindow.ActiveDocumentWindow as RapidControllerTextEditorWindow;
                    if (textEditorWnd == null)
                    {
                        return false;
                    }

                    var ctx = RapidCodeContext.Create(textEditorWnd.SyntaxEditor);
                    if (ctx == null)
                    {
                        return false;
                    }

                    // Enabled only when the editor symbol resolves to a data declaration, target
                    // or path procedure in the active station.
                    return ObjectFromUrl(textEditorWnd.Connection, ctx.Symbol) != null;

                case "GoToRapidDeclaration":
                    // The selection must be one ProjectObject that UrlFromObject can map to a
                    // RAPID URL.
                    ProjectObject po = Selection.SelectedObjects.SingleSelectedObject as ProjectObject;
                    if (po == null)
                        return false;
                    if(UrlFromObject(po) == null)
                        return false;
                    return true;
            }

            // Ids other than the two registered commands stay disabled.
            return false;
        }

        /// <summary>
        /// Repeats the update handler's lookups because the editor, selection or station may have
        /// changed since the button was last enabled.
        /// </summary>
        private static async Task OnExecuteCommand(ExecuteCommandEventArgs e)
        {
            switch (e.Id)
            {
                case "RapidEditorGoToVisualization":
                    RapidControllerTextEditorWindow textEditorWnd = DocumentWindow.ActiveDocumentWindow as RapidControllerTextEditorWindow;
                    if (textEditorWnd == null)
                    {
                        return;
                    }

                    var ctx = RapidCodeContext.Create(textEditorWnd.SyntaxEditor);
                    if (ctx == null)
                    {
                        return;
                    }

                    var obj = ObjectFromUrl(textEditorWnd.Connection, ctx.Symbol);

                    if(obj == null)
                    {
                        return;
                    }

                    // Switching to the Home tab and activating the PathBrowser window makes the
                    // new selection visible in the browser.
                    UIEnvironment.ActiveRibbonTab = UIEnvironment.RibbonTabs["Home"];
                    var browserWindow = UIEnvironment.Windows.FindWindows(w => w.Control is PathBrowser).FirstOrDefault();
                    if (browserWindow != null)
                        browserWindow.ActiveTab = true;

                    Selection.SelectedObjects.Clear();
                    Selection.SelectedObjects.Add(obj);

                    // Only a graphic window whose root object is the object's containing project
                    // is focused; with none, the selection still changes but no view moves.
                    var graphicWindow = UIEnvironment.Windows.OfType<GraphicWindow>().FirstOrDefault(w => w.GraphicControl.RootObject == obj.ContainingProject);
                    if(graphicWindow != null)
                    {
                        DocumentWindow.ActiveDocumentWindow = graphicWindow;
                        graphicWindow.GraphicControl.ExamineObject(obj, 0.5f);
                    }

                    break;

                case "GoToRapidDeclaration":
                    var url = UrlFromObject(Selection.SelectedObjects.SingleSelectedObject as ProjectObject);
                    // Item1 supplies the controller connection and Item2 the RAPID URL to open.
                    await RapidEditorPresenter.OpenFromUrl(url.Item1.GetControllerConnection(), url.Item2.Url, true);
                    break;
            }
        }

        /// <summary>
        /// Returns null when the object has no RsIrc5Controller ancestor or is not a data
        /// declaration or path procedure. A URL is built from "RAPID", the declaration's parent
        /// name, its module name and its own name.
        /// </summary>
        private static Tuple<RsIrc5Controller, RapidUrl> UrlFromObject(ProjectObject projObj)
        {
            var controller = projObj.GetInternalParentOfType<RsIrc5Controller>();
            if (controller == null)
            {
                return null;
            }

            // A target is not a declaration itself, so its RobTarget stands in for it and the URL
            // points at the robtarget data.
            if (projObj is RsTarget)
            {
                projObj = ((RsTarget)projObj).RobTarget;
            }

            if(projObj is RsDataDeclaration dd)
            {
                return Tuple.Create(controller, new RapidUrl("RAPID", dd.Parent.Name, dd.ModuleName, dd.Name));
            }

            if(projObj is RsPathProcedure pp)
            {
                return Tuple.Create(controller, new RapidUrl("RAPID", pp.Parent.Name, pp.ModuleName, pp.Name));
            }

            return null;
        }

        private static ProjectObject ObjectFromUrl(RobControllerConnection conn, RapidSymbol symbol)
        {
            Station stn = Station.ActiveStation;
            if (stn == null || symbol == null)
            {
                return null;
            }

            // The station controller is matched to the editor's connection by system id, ignoring
            // case.
            var controller = stn.Irc5Controllers.FirstOrDefault(c => string.Equals(c.SystemId, conn.ControllerInfo.SystemId, StringComparison.OrdinalIgnoreCase));
            if (controller == null)
            {
                return null;
            }
            
            // The symbol's scope URL supplies the task name; a symbol without one cannot be placed
            // in a task.
            RapidUrl scopeUrl = new RapidUrl(symbol.ScopeUrl);
            if (string.IsNullOrEmpty(scopeUrl.TaskName))
            {
                return null;
            }

            RsTask task = controller.Tasks[scopeUrl.TaskName];
            if (task == null)
            {
                return null;
            }

            RapidUrl url = new RapidUrl(symbol.Url);
            ProjectObject obj = null;
            if(symbol is RapidSymbolDataDeclaration)
            {
                obj = task.FindDataDeclarationFromModuleScope(symbol.Name, url.ModuleName);
                // Reverses the RsTarget to RobTarget step of UrlFromObject: a robtarget
                // declaration maps to the first target using it, or to null if none does.
                if (obj is RsRobTarget rsRobTarget)
                {
                    obj = task.FindTargetsByRobTarget(rsRobTarget).FirstOrDefault();
                }
            }
            else if(symbol is RapidSymbolProcedure)
            {
                obj = task.FindPathProcedureFromModuleScope(symbol.Name, url.ModuleName);
            }

            // Symbols that are neither data declarations nor procedures give null.
            return obj;
        }
    }
}
