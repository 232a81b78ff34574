/*
 * Sets up the document library at startup. Initialize registers the error and configuration-dialog
 * handlers and the URL substitutions before calling DocumentManager.Initialize. It then adds
 * locked built-in providers, followed by the user's default providers, attaches the library window
 * and its command buttons, and hooks both shutdown on exit and a local-copy check before each
 * project file loads. ResetLocations removes only unlocked providers and re-adds the defaults, so
 * the built-in providers survive a reset.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Documents;
using ValleTia.GUISupport;
using Project = ABB.Robotics.RobotStudio.Project;
using RobotStudio.API.Internal;

namespace ValleTia.StationManagement.LibraryManager
{
    internal static class Setup
    {
        internal static void Initialize()
        {
            DocumentManager.Error += DocumentManager_Error;
            DocumentProvider.ShowConfigurationDialog += DocumentProvider_ShowConfigurationDialog;
            // Each substitution maps a placeholder token to a folder. The %SOLUTION% entry takes a
            // delegate, so the folder is read when the substitution is used and becomes an empty
            // string when no solution is active.
            DocumentManager.UrlSubstitutions.Add(new UrlSubstitution("%ABBLIBRARY%", AppConfiguration.ABBLibraryDirectory, Resources.ABBLibrary));
            DocumentManager.UrlSubstitutions.Add(new UrlSubstitution("%USERPROJECTS%", AppConfiguration.UserProjectDirectory, Resources.UserProjects));
            DocumentManager.UrlSubstitutions.Add(new UrlSubstitution("%SOLUTION%", () => Solution.ActiveSolutionFolder ?? string.Empty, Resources.Solution));
            DocumentManager.Initialize();

            FileSystemDocumentProvider.InitResources(Resources.FileSystem, Images.Folder_Large, Images.Folder_Remote, Images.Folder_Unavailable);
            OnlineDocumentProvider.InitResources(Resources.Online, Images.InternetFolder_Large, Images.Folder_Link, Images.Folder);

            // Built-ins go in first; the defaults are added only for ids that are not already
            // present.
            AddBuiltinDocumentProviders();
            AddDefaultDocumentProviders();

            // The DocumentManager tool window hosts a LibraryManager control, and both buttons
            // share btn_ExecuteCommand, which dispatches on the command id.
            UIEnvironment.Windows["DocumentManager"].Control = new LibraryManager();
            CommandBarButton button = CommandBarButton.FromID("DocumentManager");

            button.DefaultEnabled = true;
            button.ExecuteCommand += btn_ExecuteCommand;

            CommandBarButton locButton = CommandBarButton.FromID("DocumentLocations");
            locButton.DefaultEnabled = true;
            locButton.ExecuteCommand += btn_ExecuteCommand;

            UIEnvironment.Exited += UIEnvironment_Exited;
            Project.BeforeLoadProjectFile += Project_BeforeLoadProjectFile;
        }

        private static void Project_BeforeLoadProjectFile(object sender, ProjectFileEventArgs e)
        {
            // Only files with a tracked local copy are checked; any other project file loads
            // without a prompt.
            DocumentInfo info = DocumentManager.GetLocalCopyInfo(e.FileName);
            if (info != null)
            {
                LocalCopyStatus status = DocumentManager.GetLocalCopyStatus(info);
                // On Error, a message is logged only when the local copy file exists; on
                // UpdateAvailable, the user decides whether GetLocalCopy is called again.
                if (status == LocalCopyStatus.Error)
                {
                    if (File.Exists(DocumentManager.GetLocalCopy(info)))
                        Logger.AddMessage(new LogMessage(string.Format(Resources.LocalCopyNotFound, info.FileName, info.Provider)));
                }
                else if (status == LocalCopyStatus.UpdateAvailable)
                {
                    if (MessageBox.Show(string.Format(Resources.LocalCopyUpdate, info.FileName, info.Provider), string.Empty, MessageBoxButtons.YesNo) == DialogResult.Yes)
                        DocumentManager.GetLocalCopy(info);
                }
            }
        }

        /// <summary>
        /// Shows the library window or the locations dialog, depending on which button fired; any
        /// other id is ignored.
        /// </summary>
        private static void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            switch (e.Id)
            {
                case "DocumentManager":
                    UIEnvironment.Windows["DocumentManager"].Visible = true;
                    break;
                case "DocumentLocations":
                    DocumentLocations.Show(UIEnvironment.MainWindow);
                    break;
                default:
                    break;
            }
        }

        private static void DocumentManager_Error(object sender, ExceptionEventArgs e)
        {
            // The message is prefixed with the document manager's resource name, and the exception
            // is kept for the log details.
            Logger.AddMessage(new ExceptionLogMessage(string.Format("{0}: {1}", Resources.DocumentManager, e.Exception.Message), e.Exception));
        }

        private static void DocumentProvider_ShowConfigurationDialog(object sender, ConfigurationDialogEventArgs e)
        {
            // Only file-system providers get a configuration dialog here; for any other sender,
            // e.Result is left as it was.
            if (sender is FileSystemDocumentProvider)
            {
                FileSystemDocumentProviderUi ui = new FileSystemDocumentProviderUi(sender as FileSystemDocumentProvider);
                e.Result = DialogBox.Show(e.Owner, ui, string.Empty, DialogBox.Buttons.Default, "DocumentLocations");
            }
        }

        private static void UIEnvironment_Exited(object sender, EventArgs e)
        {
            // Shuts down the document manager when the UI environment exits.
            DocumentManager.Shutdown();
        }

        internal static void ResetLocations()
        {
            // ToList takes a snapshot of the unlocked providers first, because removing items
            // while enumerating the live collection would invalidate the enumerator. Locked
            // providers are kept.
            foreach (DocumentProvider item in DocumentManager.Providers.Where(provider => !provider.Locked).ToList())
            {
                DocumentManager.Providers.Remove(item);
            }
            AddDefaultDocumentProviders();
        }

        private static void AddBuiltinDocumentProviders()
        {
            // Any existing ABBLibrary and RobotApps entries are removed by id before they are
            // re-created below.
            DocumentManager.Providers.Remove("ABBLibrary");
            DocumentManager.Providers.Remove("RobotApps");

            //add %ABBLibrary% provider
            FileSystemDocumentProvider fsLib = new FileSystemDocumentProvider("ABBLibrary", AppConfiguration.ABBLibraryDirectory, Resources.ABBLibrary, "*.rslib")
            {
                GalleryMenu = "MenuComponents",
                GalleryStyle = GalleryStyle.List,
                Locked = true,
                Persistent = false
            };
            // Locked = true keeps this provider out of ResetLocations' removal.
            DocumentManager.Providers.Add(fsLib);

            //add Solution Library Provider
            SolutionDocumentProvider sdl = new SolutionDocumentProvider("SolutionLibrary", "Libraries", Resources.SolutionLibrary, "*.rslib")
                {
                    GalleryMenu = "MenuComponents",
                    GalleryStyle = GalleryStyle.Standard,
                    Locked = true,
                    Persistent = false
                };

            DocumentManager.Providers.Add(sdl);

            //Add Solution Geometry provider
            string extFilter = string.Join(";", ApiServices.GraphicConverter.GetExtensions().Select(ext => "*" + ext).ToArray());

            // The filter joins the converter's extensions with semicolons. For example, ".stp" and
            // ".igs" become "*.stp;*.igs".
            SolutionDocumentProvider sgeo = new SolutionDocumentProvider("SolutionGeometry", "Geometry", Resources.SolutionGeometry, extFilter)
            {
                GalleryMenu = "MenuGeometry",
                GalleryStyle = GalleryStyle.Standard,
                Locked = true,
                Persistent = false
            };

            DocumentManager.Providers.Add(sgeo);

            // Points at the RobotApps web API, accepts *.rslib and *.zip files, and has no gallery
            // menu.
            RobotAppsDocumentProvider robotApps = new RobotAppsDocumentProvider("RobotApps", WebHelper.Url.RobotAppsApi, "RobotApps", "*.rslib;*.zip")
            {
                GalleryMenu = string.Empty,
                GalleryStyle = default(GalleryStyle),
                Locked = true,
                Persistent = false
            };
            DocumentManager.Providers.Add(robotApps);
        }

        /// <summary>
        /// Each default provider is added only when no provider with its id exists, so a user's
        /// edited entry is kept. They are unlocked, so ResetLocations removes them and this method
        /// re-creates them.
        /// </summary>
        private static void AddDefaultDocumentProviders()
        {
            //add my library provider
            if (!DocumentManager.Providers.Contains("UserLibrary"))
            {
                FileSystemDocumentProvider fsLib = new FileSystemDocumentProvider("UserLibrary", AppConfiguration.GetDocumentFolder(FolderType.MyLibrary, false), Resources.UserLibrary, "*.rslib")
                {
                    GalleryMenu = "MenuComponents",
                    GalleryStyle = GalleryStyle.Standard
                };
                DocumentManager.Providers.Add(fsLib);
            }

            //Add Geometry Provider
            if (!DocumentManager.Providers.Contains("UserGeometry"))
            {
                // Builds the same extension filter as the solution geometry provider.
                string extFilter = string.Join(";", ApiServices.GraphicConverter.GetExtensions().Select(ext => "*" + ext).ToArray());

                FileSystemDocumentProvider fsgeo = new FileSystemDocumentProvider("UserGeometry", AppConfiguration.GetDocumentFolder(FolderType.MyGeometry, false), Resources.UserGeometry, extFilter)
                {
                    GalleryMenu = "MenuGeometry",
                    GalleryStyle = GalleryStyle.Standard
                };

                DocumentManager.Providers.Add(fsgeo);
            }
        }
    }
}
