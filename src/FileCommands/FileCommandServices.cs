using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Documents;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport;
using ValleTia.StationLogic;
using ValleTia.StationManagement;
using ValleTia.StationManagement.FileCommands;
using RobotStudio.API.Internal;
using RobotStudio.API.Persistence;
using RobotStudio.Services.RobApi;
using RobotStudio.UI.Graphics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ValleTia.FileCommands
{
  /// <summary>
  /// Internal implementation of file commands
  /// </summary>
  public class FileCommandServices
  {
    const string RS = "RobotStudio";

    #region Fields

    static Dictionary<string, string> m_RenamedLibraries = new Dictionary<string, string>();

    static List<string> m_ReplacedLibraries = new List<string>();

    #endregion

    #region Methods

    internal static void Initialize()
    {
      Project.ProjectFileLocked += Project_ProjectFileLocked;
      Project.ReferencedProjectFileNotFound += Project_ReferencedProjectFileNotFound;
      Project.ReferencedProjectFileNotSame += Project_ReferencedProjectFileNotSame;
      Project.AutoSaveAvailable += Project_AutoSaveAvailable;
      Project.ProjectFileDifferentVersion += Project_ProjectFileDifferentVersion;
      Project.ActiveProjectChanged += Project_ActiveProjectChanged;
      StationsHelper.OnOpenStationInGUI += StationServices_OnOpenStationInGUI;
      StationsHelper.OnCreateStationInGUI += StationServices_OnCreateStationInGUI;
      StationsHelper.OnClosingStation += StationServices_OnClosingStation;
      UIEnvironment.Exiting += UIEnvironment_Exiting;
      UIEnvironment.Exited += UIEnvironment_Exited;

      m_RenamedLibraries.Add("IRB1400H_M2000", "IRB1400H_5_128__01");
      m_RenamedLibraries.Add("IRB1400_M2000", "IRB1400_5_144__01");
      m_RenamedLibraries.Add("IRB1410_M2000", "IRB1410_5_144__01");
      m_RenamedLibraries.Add("IRB140_M2000", "IRB140_5_81__01");
      m_RenamedLibraries.Add("IRB1600_X120_M2002", "IRB1600_7_120__01");
      m_RenamedLibraries.Add("IRB1600_X145_M2002", "IRB1600_7_145__01");
      m_RenamedLibraries.Add("IRB2400L_M2000", "IRB2400L_7_180__01");
      m_RenamedLibraries.Add("IRB2400_10_16_M2000", "IRB2400_16_150__01");
      m_RenamedLibraries.Add("IRB260_M2002", "IRB260_30_150__01");
      m_RenamedLibraries.Add("IRB340_M2000", "IRB340__01");
      m_RenamedLibraries.Add("IRB4400L_10_M2000", "IRB4400L_10_255__01");
      m_RenamedLibraries.Add("IRB4400L_30_M2000", "IRB4400L_30_243__01");
      m_RenamedLibraries.Add("IRB4400S_M2000", "IRB4400S_30_243__01");
      m_RenamedLibraries.Add("IRB4400_45_M2000", "IRB4400_45_196__01");
      m_RenamedLibraries.Add("IRB4400_60_M2000", "IRB4400_60_196__01");
      m_RenamedLibraries.Add("IRB4450S_M2004", "IRB4450S_30_240__01");
      m_RenamedLibraries.Add("IRB6500_220_150_M2004", "IRB6620_150_220__01");
      m_RenamedLibraries.Add("IRB6600ID_255_185_M2004", "IRB6600ID_185_255__01");
      m_RenamedLibraries.Add("IRB6650ID_275_170_M2004", "IRB6650ID_170_275__01");
      m_RenamedLibraries.Add("IRB6600_255_175_M2000", "IRB6600_175_255__01");
      m_RenamedLibraries.Add("IRB6600_255_225_M2000", "IRB6600_225_255__01");
      m_RenamedLibraries.Add("IRB6600_280_175_M2000", "IRB6600_175_280__01");
      m_RenamedLibraries.Add("Irb660_180_250_M2002", "IRB660_250_315__01");
      m_RenamedLibraries.Add("IRB6650S_300_200_M2002", "IRB6650S_200_300__01");
      m_RenamedLibraries.Add("IRB6650S_350_125_M2002", "IRB6650S_125_350__01");
      m_RenamedLibraries.Add("IRB6650S_390_90_M2004", "IRB6650S_90_390__01");
      m_RenamedLibraries.Add("IRB6650_275_200_M2004", "IRB6650_200_275__01");
      m_RenamedLibraries.Add("IRB6650_320_125_M2004", "IRB6650_125_320__01");
      m_RenamedLibraries.Add("IRB7600_230_500_M2000", "IRB7600_500_230__01");
      m_RenamedLibraries.Add("IRB7600_255_400_M2000", "IRB7600_400_255__01");
      m_RenamedLibraries.Add("IRB7600_280_340_M2000", "IRB7600_340_280__01");
      m_RenamedLibraries.Add("IRB7600_350_150_M2000", "IRB7600_150_350__01");
      m_RenamedLibraries.Add("IRB940_M2000", "IRB940__01");

      m_RenamedLibraries.Add("IRB5350_01L_804_547_G_01", "IRB5350_01L_804_547_L_G_01");
      m_RenamedLibraries.Add("IRB5350_01R_804_547_G_01", "IRB5350_01R_804_547_R_G_01");

      m_RenamedLibraries.Add(@"IRB6700_140_285_MH_0[1-9]", "IRB6700_140_285_MH6_02");
      m_RenamedLibraries.Add(@"IRB6700_140_285_SW_0[1-9]", "IRB6700_140_285_SW6_02");
      m_RenamedLibraries.Add(@"IRB6700_145_320_MH_0[1-9]", "IRB6700_145_320_MH6_01");
      m_RenamedLibraries.Add(@"IRB6700_145_320_SW_0[1-9]", "IRB6700_145_320_SW6_01");
      m_RenamedLibraries.Add(@"IRB6700_155_305_MH_0[1-9]", "IRB6700_155_305_MH6_02");
      m_RenamedLibraries.Add(@"IRB6700_155_305_SW_0[1-9]", "IRB6700_155_305_SW6_02");
      m_RenamedLibraries.Add(@"IRB6700_175_260_MH_0[1-9]", "IRB6700_175_260_MH6_02");
      m_RenamedLibraries.Add(@"IRB6700_175_260_SW_0[1-9]", "IRB6700_175_260_SW6_02");
      m_RenamedLibraries.Add(@"IRB6700_200_280_MH_0[1-9]", "IRB6700_200_280_MH6_01");
      m_RenamedLibraries.Add(@"IRB6700_200_280_SW_0[1-9]", "IRB6700_200_280_SW6_01");
      m_RenamedLibraries.Add(@"IRB6700_220_265_MH_0[1-9]", "IRB6700_220_265_MH6_01");
      m_RenamedLibraries.Add(@"IRB6700_220_265_SW_0[1-9]", "IRB6700_220_265_SW6_01");

      int[] widths = new[] { 2000, 3000, 3500, 4000, 4500, 5000, 5500, 6000, 6500, 7000, 7500, 8000, 8500, 9000, 9500, 10000, 10500, 11000, 11500, 12000, 12500, 13000, 13500, 14000, 14500, 15000, 16000, 18000, 20000 };

      foreach (int width in widths)
      {
        m_RenamedLibraries.Add(string.Format("PAINT_RAIL_X3_{0}__01", width), string.Format("PAINT_RAIL_R_X3_{0}__01", width));
        m_RenamedLibraries.Add(string.Format("PAINT_RAIL_X4_{0}__01", width), string.Format("PAINT_RAIL_R_X4_{0}__01", width));
      }
    }

    static void LaunchStationInGui(Station stn)
    {
      int numViews = StationsHelper.NumViews(stn);
      if (numViews == 0)
      {
        var window = new GraphicWindow(stn);
        UIEnvironment.Windows.Add(window);
      }
      else
      {
        for (int i = 0; i < numViews; i++)
        {
          var window = new GraphicWindow(stn, i);
          UIEnvironment.Windows.Add(window);
        }
      }
    }

    /// <summary>
    /// Saves current station with given path, path can be the current path with another file name. 
    /// Fails if the full path points out file is indicated by full read only attribute.
    /// Displays file save dialog in error case.
    /// </summary>
    /// <param name="fileName">full name of the file to save to</param>
    /// <returns>false if station could not be saved</returns>
    static bool SaveStationAs(string fileName)
    {
      // testtool logging activity
      string message = "Save Station as";
      UsageLogger.Log(message);
      ApplicationLogger.LogInfo(message);

      if (StationOperation.Locked)
      {
        return false;
      }
      bool success = false;
      Station stn = Station.ActiveStation;
      if (stn == null)
      {
        return false;
      }
      UIEnvironment.ActiveRibbonTab = UIEnvironment.RibbonTabs["Home"];
      UIEnvironment.BackstageVisible = false;
      if (File.Exists(fileName) && (File.GetAttributes(fileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
      {
        ShellTaskDialog.ShowInfoMessage(FileCommandsRes.SAVE_STATION_INFORMATION_FILE_READ_ONLY);
        return false;
      }
      if (stn.FileInfo != null && stn.FileInfo.FullName.Equals(fileName, StringComparison.OrdinalIgnoreCase))
      {
        if ((bool)Options.GetValue("RobotStudio", "Files.ShowWarningStationLoadGeometry"))
        {
          if (ShellTaskDialog.ShowQuestionYesNo(FileCommandsRes.SAVE_STATION_QUESTION_WITHOUT_GEOMETRY) != DialogResult.Yes)
          {
            return false;
          }
        }
      }
      try
      {
        ThreadedProgressPane.StartProgressBar();
        using (StationOperation.Lock(false))
        {
          SaveStationViews(stn, fileName);
          if (stn.FileInfo != null && !stn.ReadOnly && stn.FileInfo.FullName.Equals(fileName, StringComparison.OrdinalIgnoreCase))
          {
            stn.Save();
          }
          else
          {
            stn.SaveAs(fileName);
          }
          success = true;
          BackupStationControllers(stn).PumpingWait();
        }

        Logger.AddMessage(new LogMessage(String.Format(FileCommandsRes.SAVE_STATION_SUCCESS, stn.Name)));

      }
      finally
      {
        ThreadedProgressPane.StopProgressBar();
      }

      if (success)
      {
        StationBackupCreator.BackUpStationAsync(fileName);
      }

      return success;
    }

    /// <summary>
    /// Creates new default station to be used for edit. Closes current station with 
    /// warnings about editing.
    /// </summary>
    public static bool CreateStation()
    {
      if (StationOperation.Locked)
      {
        return false;
      }

      UIEnvironment.ActiveRibbonTab = UIEnvironment.RibbonTabs["Home"];
      UIEnvironment.BackstageVisible = false;

      bool isClosed = CloseStation();

      if (isClosed)
      {
        using (StationOperation.Lock(false))
        {

          Cursor.Current = Cursors.WaitCursor;
          Station stn = new Station();

          Project.ActiveProject = stn;

          LaunchStationInGui(stn);

          Cursor.Current = Cursors.Default;
        }
      }
      return isClosed;
    }

    /// <summary>
    /// Opening a station from file. If a different project is open, that will be shutdown
    /// with necessary user agreements. 
    /// </summary>
    /// <param name="fileName">file for station to be opened</param>
    /// <param name="loadGeometry">if true geometry should be loaded and shown in views</param>
    /// <param name="commitJointValues">if true, load simulated joint values and set them in the corresponding controller</param>
    public static void OpenStation(string fileName, bool loadGeometry, bool commitJointValues = false)
    {
      if (StationOperation.Locked)
      {
        return;
      }
      _skipReplacedLibraryQuestion = false;

      UIEnvironment.ActiveRibbonTab = UIEnvironment.RibbonTabs["Home"];
      UIEnvironment.BackstageVisible = false;

      if (Path.GetExtension(fileName).ToLower() == ".zip" || Path.GetExtension(fileName).ToLower() == ".rspag")
      {
        PackAndGoCommands.LaunchUnpackWizard(fileName, loadGeometry);
        return;
      }

      if (!File.Exists(fileName))
      {
        throw new FileNotFoundException();
      }

      bool canRead, canWrite;
      FileServices.GetEffectivePermissions(fileName, out canRead, out canWrite);
      canWrite = canWrite && !File.GetAttributes(fileName).HasFlag(FileAttributes.ReadOnly);

      if (!canWrite && DialogResult.No == ShellTaskDialog.ShowQuestionYesNo(FileCommandsRes.OPEN_STATION_QUESTION_OPEN_READ_ONLY_FILE))
      {
        return;
      }

      if (!CloseStation())
      {
        return;
      }

      using (StationOperation.Lock(true))
      {
        Station stn = null;
        var pg = new ProgressDialog();
        var localFileName = Path.GetFileName(fileName);
        pg.SetState(localFileName);
        pg.SupportsCancel = true;
        pg.SupportsProgress = true;
        pg.BeforeUpdateProgress += (s, e) =>
        {
          pg.SetState(Path.GetFileName(PimDocument.CurrentlyLoadingDocument ?? localFileName));
        };

        ExceptionDispatchInfo loadEx = null;
        pg.Shown += async (s, e) =>
        {
          var watch = Stopwatch.StartNew();
          try
          {
            stn = await FileServices.LoadStationAsync(fileName, loadGeometry, pg.CancellationToken);
          }
          catch (OperationCanceledException) { pg.Close(); return; }
          catch (Exception ex) { loadEx = ExceptionDispatchInfo.Capture(ex); pg.Close(); return; }
          Debug.Assert(pg.CancellationToken.IsCancellationRequested == false);

          pg.Close();
#if DEBUG
          System.Diagnostics.Debug.Print($"Load: {watch.Elapsed}");
#endif
        };
        pg.ShowDialog(UIEnvironment.MainWindow);
        if (loadEx != null) loadEx.Throw();
        if (stn == null) return;

        if (commitJointValues)
          stn.Attributes.Add("CommitJointValues", true);

        try
        {
          LaunchStationInGui(stn);
          Project.ActiveProject = stn;

        }
        catch (Exception ex)
        {
          Project.ActiveProject = null;
          stn.Close();
          ApplicationLogger.LogException(ex);
        }
        AddRecentStation(fileName);
      }
    }

    /// <summary>
    /// Asks the user how to proceed when a station saved with another version is opened.
    /// </summary>
    private static void Project_ProjectFileDifferentVersion(object sender, ProjectVersionEventArgs e)
    {
      if (e.ProjectType != "Station")
      {
        return;
      }
      if (e.Compatible)
      {
        if (e.SaveVersion > RobotStudioAPI.Version && ShellTaskDialog.ShowMessage(FileCommandsRes.MsgCompatNewerVersion,
            MessageBoxButtons.OKCancel, MessageBoxIcon.None) == DialogResult.Cancel)
        {
          e.Cancel = true;
          return;
        }
      }
      else if (e.SaveVersion < RobotStudioAPI.Version)
      {
        if (ShellTaskDialog.ShowHideableMessage(FileCommandsRes.MsgIncompatOlderVersion, null, MessageBoxButtons.OKCancel,
            "MsgIncompatOlderVersion", MessageBoxIcon.None, false, null) == DialogResult.Cancel)
        {
          e.Cancel = true;
          return;
        }
      }
      else if (e.SaveVersion > RobotStudioAPI.Version)
      {
        ShellTaskDialog.ShowErrorMessage(FileCommandsRes.MsgIncompatNewerVersion);
      }
    }

    /// <summary>
    /// Opens a station of a solution. If the solution holds several stations the user selects one.
    /// </summary>
    /// <param name="fileName">file of the solution</param>
    /// <param name="loadGeo">if true geometry should be loaded and shown in views</param>
    public static void OpenSolution(string fileName, bool loadGeo)
    {
      string stationFolder = Path.Combine(Path.GetDirectoryName(fileName), "Stations");
      string[] stationFiles = null;
      if (Directory.Exists(stationFolder))
      {
        stationFiles = Directory.GetFiles(stationFolder, "*.rsstn");
      }
      if (stationFiles == null || stationFiles.Length == 0)
      {
        ShellTaskDialog.ShowErrorMessage(Resources.SolutionContainsNoStation);
        return;
      }
      if (stationFiles.Length == 1)
      {
        OpenStation(stationFiles[0], loadGeo, false);
        return;
      }
      SelectStationCtrl selectStationCtrl = new SelectStationCtrl();
      selectStationCtrl.SetFiles(stationFiles);
      if (DialogBox.Show(selectStationCtrl) == DialogResult.OK)
      {
        OpenStation(selectStationCtrl.SelectedFile, loadGeo, false);
      }
    }



    #region SaveStation

    /// <summary>
    /// Saves the active station to its current file. Shows the save as dialog if the
    /// station has no file yet or the file is read only.
    /// </summary>
    public static DialogResult SaveStation()
    {
      try
      {
        string message = "Save Station";
        UsageLogger.Log(message);
        ApplicationLogger.LogInfo(message);

        if (StationOperation.Locked)
        {
          return DialogResult.Cancel;
        }
        Station stn = Station.ActiveStation;
        if (stn == null)
        {
          return DialogResult.Cancel;
        }
        if (stn.FileInfo == null)
        {
          return SaveStationAsDialog();
        }
        if (stn.ReadOnly || (stn.FileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
        {
          ShellTaskDialog.ShowInfoMessage(FileCommandsRes.SAVE_STATION_INFORMATION_FILE_READ_ONLY);
          return SaveStationAsDialog();
        }
        if ((bool)Options.GetValue(RS, "Files.ShowWarningStationLoadGeometry") &&
            ShellTaskDialog.ShowQuestionYesNo(FileCommandsRes.SAVE_STATION_QUESTION_WITHOUT_GEOMETRY) != DialogResult.Yes)
        {
          return DialogResult.Cancel;
        }
        Cursor.Current = Cursors.WaitCursor;
        using (StationOperation.Lock(false))
        {
          ThreadedProgressPane.StartProgressBar();
          try
          {
            SaveStationViews(stn, null);
            Task backupTask = BackupStationControllers(stn);
            stn.Save();
            backupTask.PumpingWait();
          }
          finally
          {
            ThreadedProgressPane.StopProgressBar();
            Cursor.Current = Cursors.Default;
          }
        }
        StationBackupCreator.BackUpStationAsync(stn.FileInfo.FullName);
        Logger.AddMessage(new LogMessage(String.Format(FileCommandsRes.SAVE_STATION_SUCCESS, stn.Name)));
        return DialogResult.OK;
      }
      catch (UnauthorizedAccessException)
      {
        ShellTaskDialog.ShowErrorMessage(FileCommandsRes.SAVE_FILE_ERROR_FILE_EXIST_AND_READ_ONLY);
        return DialogResult.Cancel;
      }
      catch (Exception ex)
      {
        ShellTaskDialog.ShowErrorMessage(FileCommandsRes.SAVE_STATION_ERROR_OTHER);
        ApplicationLogger.LogException(FileCommandsRes.SAVE_STATION_FAILED, ex, true);
        return DialogResult.Cancel;
      }
      finally
      {
        if (Project.UndoContext.IsInUndoStep)
        {
          Project.UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
        }
      }
    }

    /// <summary>
    /// Clears the views in the stn argument and saves all local GraphicWindows 
    /// to the stn object. Before this is done the caption of the window is changed
    /// the filename to produce more sensible camera menues in the Simulation ribbon
    /// </summary>
    internal static void SaveStationViews(Station stn, string filename)
    {
      StationsHelper.ClearViews(stn);
      foreach (Window win in UIEnvironment.Windows)
      {
        if (win is GraphicWindow)
        {
          if (filename != null)
            ((GraphicWindow)win).UpdateCaptionFromProjectName(System.IO.Path.GetFileNameWithoutExtension(filename));
          // NOTE: The caption is only used at launch and has no sync with user changes
          StationsHelper.SaveView(stn, ((GraphicWindow)win).GraphicControl, win.Caption);
        }
      }
    }

    static async Task BackupStationControllers(Station stn)
    {
      //Backup controllers to solution backup folder
      if ((bool)Options.GetValue("RobotStudio", "Controller.AutoBackup") && !string.IsNullOrEmpty(Solution.ActiveSolutionFolder))
      {
        try
        {
          string backupFolder = Path.Combine(Solution.ActiveSolutionFolder, "Backups");
          Directory.CreateDirectory(backupFolder);
          await Task.WhenAll(stn.Irc5Controllers.Select(ctrl => BackupSafe(ctrl, backupFolder)));
        }
        catch (Exception ex)
        {
          ApplicationLogger.LogException(ex);
        }
      }
    }

    private static async Task BackupSafe(RsIrc5Controller ctrl, string backupFolder)
    {
      string targetPath = System.IO.Path.Combine(backupFolder, Path.GetFileName(ctrl.SystemPath));
      string backupPath = targetPath;
      if (Directory.Exists(targetPath)) backupPath = targetPath + "_tmp";

      if (ctrl.ControllerConnection?.RobConnection is RobControllerConnection conn && conn.IsConnected)
      {
        try
        {
          await conn.GetRobServices().BackupAsync(backupPath, CancellationToken.None, null);
          if (backupPath != targetPath)
          {
            FileServices.DeleteDirectory(targetPath, true);
            Directory.Move(backupPath, targetPath); 
          }
        }
        catch (Exception ex) { ApplicationLogger.LogException(String.Format(Resources.BackupFailed, ctrl), ex); }
      }
    }

    /// <summary>
    /// Displays the pop up dialog for saving the station under new name. The function
    /// creates a view station and modifies it with parameters reflecting the open views. 
    /// This is then sent to the Station instance. If the new name is forced to be a provided
    /// value, thi function cannot be used, but station.SaveAs(name) must be used instead. 
    /// </summary>
    public static DialogResult SaveStationAsDialog()
    {
      Station stn = Station.ActiveStation;
      string solutionFolder = Solution.ActiveSolutionFolder;

      ShellSaveFileDialog dialog = new ShellSaveFileDialog();
      dialog.DefaultExt = "rsstn";
      dialog.SetFilter(GUISupport.Strings.Filter_rsstn);
      if (stn.FileInfo != null)
      {
        dialog.InitialDirectory = stn.FileInfo.DirectoryName;
      }
      else if (solutionFolder != null)
      {
        dialog.InitialDirectory = Path.Combine(solutionFolder, "Stations");
      }
      else
      {
        dialog.InitialDirectory = AppConfiguration.GetLastUsedPath("Station", AppConfiguration.GetDocumentFolder(FolderType.Personal, true));
      }
      if (solutionFolder == null)
      {
        dialog.AddPlaces(AppConfiguration.GetDocumentFolder(FolderType.Personal, true));
      }
      string baseName = stn.FileInfo != null ? System.IO.Path.GetFileNameWithoutExtension(stn.FileInfo.Name) : stn.Name;
      int lastUnderscoreIndex = baseName.LastIndexOf('_');
      int numberAfterUnderscore;

      if (lastUnderscoreIndex != -1 && Int32.TryParse(baseName.Substring(lastUnderscoreIndex + 1), out numberAfterUnderscore))
      {
        baseName = baseName.Substring(0, lastUnderscoreIndex) + "_" + (++numberAfterUnderscore).ToString();
      }
      else if (!string.IsNullOrEmpty(baseName))
      {
        baseName += "_1";
      }
      dialog.DefaultFileName = baseName;
      dialog.AddPlaces(AppConfiguration.UserProjectDirectory);
      DialogTextBox versionComment = new DialogTextBox(String.Empty);
      dialog.AddControl(new DialogLabel(FileCommandsRes.VersionComments));
      dialog.AddControl(versionComment);
      DialogResult result = dialog.ShowDialog(UIEnvironment.MainWindow);

      if (result == DialogResult.OK)
      {
        if (!String.IsNullOrEmpty(versionComment.Text))
        {
          stn.DocumentInfo.History.Add(new ABB.Robotics.RobotStudio.DocumentHistoryEntry(versionComment.Text, System.Environment.UserName));
        }
        // call save as
        if (SaveStationAs(dialog.FileName))
        {
          if (solutionFolder == null)
          {
            AppConfiguration.SetLastUsedPath("Station", System.IO.Path.GetDirectoryName(dialog.FileName));
          }
          AddRecentStation(dialog.FileName);
        }
        else
        {
          return SaveStationAsDialog();
        }
      }
      return result;
    }

    /// <summary>
    /// Close station after informing in user interface - if user has choosen that action.
    /// Station remains if user does not want it closed.
    /// </summary>
    /// <returns>true if the current station was closed</returns>
    public static bool CloseStation()
    {
      if (StationsHelper.ClosingStation())
      {
        ShutdownStation();
        return true;
      }
      return false;
    }

    /// <summary>
    /// Internal sequence of propose to save if station, and save it if so has choosen.
    /// Called before any internal shutdown like exit/closing/not station.
    /// </summary>
    /// <returns>DialogResult.Cancel should be returned into the calling function.</returns>
    static DialogResult BeforeShutdownStation()
    {
      if (StationOperation.Locked)
      {
        return DialogResult.Cancel;
      }

      DialogResult answer = DialogResult.No;

      Station stn = Station.ActiveStation;

      if (stn == null)
      {
        return answer;
      }

      if (!stn.IsDirty)
      {
        return answer;
      }

      if (AppConfiguration.FeatureLevel == FeatureLevel.Simulation)
      {
        return answer;
      }

      answer = ShellTaskDialog.ShowMessage(FileCommandsRes.CLOSE_WHILE_STATION_IS_DIRTY_MESSAGE,
          MessageBoxButtons.YesNoCancel, MessageBoxIcon.None);
      if (answer != DialogResult.Yes)
      {
        return answer;
      }

      answer = SaveStation();
      return answer;
    }

    /// <summary>
    /// Shut down current station to an inactive station with no changes from the 
    /// nested proper shutdown through framework. Before this, message should be shown,
    /// decision made to close. No issues with simulation or file open buisness.
    /// </summary>
    static void ShutdownStation()
    {
      if (StationOperation.Locked)
      {
        return;
      }
      Station stn = Station.ActiveStation;

      if (stn == null)
      {
        return;
      }
      using (StationOperation.Lock(false))
      {
        Cursor.Current = Cursors.WaitCursor;
        try
        {
          stn.Close();
          Selection.SelectedObjects.Clear();
        }
        catch (Exception ex)
        {
          ApplicationLogger.LogException(ex, false);
        }
        finally
        {
          Cursor.Current = Cursors.Default;
        }
      }
      GC.Collect();
    }

    /// <summary>
    /// Load a library into the loaded station.
    /// </summary>
    /// <param name="fileName">link to a file containing a robot definition</param>
    public static GraphicComponent LoadLibrary(string fileName)
    {
      _skipReplacedLibraryQuestion = false;
      return ComponentServices.ImportComponent(fileName, true, null, null, true).PumpingResult();
    }

    #endregion
    #region MRU Handling Internally

    /// <summary>
    /// Add a recent station to the recent file list
    /// </summary>
    /// <param name="fileName">file name for station being stored last as used</param>
    public static void AddRecentStation(string fileName)
    {
      // Add to the MRU in shell32.
      Win32.SHAddToRecentDocs(Win32.SHARD_PATHW, fileName);
      // Add to the internal MRU list
      ValleTia.GUISupport.AppConfiguration.AddMRUItem("Project", fileName, 20);
    }

    /// <summary>
    /// Remove a recent station to the recent file list
    /// </summary>
    /// <param name="fileName">file name for a station to be forgotten</param>
    public static void RemoveRecentStation(string fileName)
    {
      ValleTia.GUISupport.AppConfiguration.RemoveMRUItem("Project", fileName);
    }

    #endregion

    #region Event handlers for Project load/save/close events

    /// <summary>
    /// Ask user about loading autosave data. 
    /// </summary>
    private static void Project_AutoSaveAvailable(object sender, AutoSaveAvailableEventArgs e)
    {
      string caption = FileCommandsRes.AUTOSAVE;
      string comment = FileCommandsRes.AUTOSAVE_LOAD;
      DialogResult result = MessageBox.Show(UIEnvironment.MainWindow, comment, caption,
          MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
      if (result == DialogResult.Cancel)
      {
        e.Cancel = true;
        e.LoadAutoSaveData = false;
      }
      if (result == DialogResult.No)
      {
        e.Cancel = false;
        e.LoadAutoSaveData = false;
      }
      if (result == DialogResult.Yes)
      {
        e.Cancel = false;
        e.LoadAutoSaveData = true;
      }
    }

    /// <summary>
    /// Warn user when trying to open a locked file.
    /// </summary>
    private static void Project_ProjectFileLocked(object sender, ProjectFileLockedEventArgs e)
    {
      string fileName = Path.GetFileName(e.FileName);
      string comment = String.Format(FileCommandsRes.LOCKED_FILE, fileName);
      DialogResult result = MessageBox.Show(UIEnvironment.MainWindow, comment, RS, MessageBoxButtons.OKCancel,
          MessageBoxIcon.Warning);
      if (result == DialogResult.Cancel)
      {
        e.Cancel = true;
      }
    }

    /// <summary>
    /// Modify handling of the event with rsstn library remapping if handled here. 
    /// </summary>
    private static void Project_ReferencedProjectFileNotFound(object sender, ReferencedProjectFileNotFoundEventArgs e)
    {
      //-First check if it exists in the local library cache
      var info = DocumentManager.GetLocalCopyInfo(e.FileName);
      if (info != null)
      {
        var lib = DocumentManager.GetLocalCopy(info);

        if (File.Exists(lib))
        {
          e.FileName = lib;
          Logger.AddMessage(new LogMessage(string.Format(Resources.LocalCopy, info.FileName, info.Provider)));
          e.Cancel = false;
          return;
        }
      }
      var templateFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(e.FileName), "LibraryTemplates.xml");
      if (System.IO.File.Exists(templateFile))
      {
        string libraryFileName = System.IO.Path.GetFileName(e.FileName);
        string generatedFolder = System.IO.Path.Combine(AppConfiguration.GetDocumentFolder(FolderType.Cache, true), "Generated");

        System.IO.Directory.CreateDirectory(generatedFolder);
        var opt = new LibraryCompiler.Options
        {
          RemoveGeometry = true,
          OptimizeGraphics = true,
        };
        if (LibraryCompiler.CompileVariant(templateFile, libraryFileName, generatedFolder, opt, null))
        {
          e.FileName = System.IO.Path.Combine(generatedFolder, libraryFileName);
          e.Cancel = false;
          return;
        }
      }

      // try to replace legacy with new if available new library exists
      if (e.FileName.Contains(AppConfiguration.ABBLibraryDirectory))
      {
        string baseName = Path.GetFileNameWithoutExtension(e.FileName);
        List<string> renamedLibraries = new List<string>();
        var renamedLibraryName = (from kvp in m_RenamedLibraries where Regex.IsMatch(baseName, kvp.Key, RegexOptions.IgnoreCase) select kvp.Value).FirstOrDefault();
        if (renamedLibraryName != null)
        {
          renamedLibraries.Add(e.FileName.Replace(baseName, renamedLibraryName));
        }
        if (baseName.Contains("_G_"))
        {
          renamedLibraries.Add(e.FileName.Replace(baseName, baseName.Replace("_G_", "_")));
          renamedLibraries.Add(e.FileName.Replace(baseName, baseName.Replace("_G_", "__")));
        }
        else if (baseName.EndsWith("_G"))
        {
          // try to replace with variants w/ and w/o geometry
          renamedLibraries.Add(e.FileName.Replace(baseName, baseName.Substring(0, baseName.Length - 2)));
        }

        var replacedLibrary = renamedLibraries.FirstOrDefault(f => File.Exists(f));
        if (replacedLibrary != null)
        {
          e.FileName = replacedLibrary;
          Logger.AddMessage(new LogMessage(string.Format(FileCommandsRes.LIBRARY_REPLACED, baseName, Path.GetFileNameWithoutExtension(replacedLibrary)), LogMessageSeverity.Information));

          return;
        }

        if (baseName[baseName.Length - 3] == '_')
        {
          string lastDigits = baseName.Substring(baseName.Length - 2);
          try
          {
            int rev = Convert.ToInt32(lastDigits);
            for (int i = 20; i >= rev + 1; i--)
            {
              string alternativeName = baseName.Substring(0, baseName.Length - 3) + "_" + i.ToString("00");
              string alternativeFileName = e.FileName.Replace(baseName, alternativeName);
              if (File.Exists(alternativeFileName))
              {
                if (MessageBox.Show(UIEnvironment.MainWindow, String.Format(FileCommandsRes.LIBRARY_SUPERSEDED, baseName, alternativeName),
                    RS, MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                  break;
                }
                e.FileName = alternativeFileName;
                return;
              }
            }
          }
          catch (Exception) { }
        }
      }

      //-Then open file dialog:
      string shortFileName = Path.GetFileName(e.FileName);
      string message = String.Format(FileCommandsRes.LOCATE_LIBRARY_QUESTION, shortFileName);
      MessageBoxButtons buttons = e.ContainingProjectType == ProjectType.Station ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.OKCancel;
      DialogResult result = MessageBox.Show(UIEnvironment.MainWindow, message, RS, buttons, MessageBoxIcon.Warning);
      if (result == DialogResult.Cancel)
      {
        e.Cancel = true;
        return;
      }
      else if (result == DialogResult.Yes || result == DialogResult.OK)
      {
        ShellOpenProjectDialog dialog = new ShellOpenProjectDialog(ProjectFileTypes.Library);
        dialog.DefaultFileName = shortFileName;
        dialog.Title = String.Format(FileCommandsRes.LOCATE_LIBRARY_FILEDLG_CAPTION, shortFileName);
        result = dialog.ShowDialog(UIEnvironment.MainWindow);
        if (result == DialogResult.OK)
        {
          e.FileName = dialog.FileName;
          return;
        }
        else
        {
          e.Cancel = true;
          return;
        }
      }
      else if (result == DialogResult.No)
      {
        Logger.AddMessage(new LogMessage(FileCommandsRes.OPEN_STATION_REFERRED_DOCUMENT_NOT_FOUND_STATION_INCOMPLETE, LogMessageSeverity.Warning));
      }
    }


    private static bool _skipReplacedLibraryQuestion = false;

    /// <summary>
    /// Modify handling of the event if another version exists in the solution folder.
    /// </summary>
    private static void Project_ReferencedProjectFileNotSame(object sender, ReferencedProjectFileNotSameEventArgs e)
    {
      if (!_skipReplacedLibraryQuestion &&
          e.ContainingProjectType == ProjectType.Library &&
          !e.FileName.StartsWith(AppConfiguration.ABBLibraryDirectory, StringComparison.InvariantCultureIgnoreCase))
      {
        MessageBoxExButtons result = MessageBoxEx.Show(UIEnvironment.MainWindow,
            String.Format(FileCommandsRes.OPEN_LIBRARY_LIB_REPLACED, Path.GetFileName(e.FileName)), "",
            MessageBoxExButtons.CancelOkSkip, null);
        if (result == MessageBoxExButtons.Cancel)
        {
          e.Cancel = true;
          return;
        }
        else if (result == MessageBoxExButtons.Skip)
        {
          _skipReplacedLibraryQuestion = true;
        }
      }
      if (!m_ReplacedLibraries.Contains(e.FileName))
      {
        m_ReplacedLibraries.Add(e.FileName);
        Logger.AddMessage(new LogMessage(string.Format(FileCommandsRes.OPEN_STATION_LIB_REPLACED, e.FileName.Replace(AppConfiguration.ABBLibraryDirectory, "ABB Library")), LogMessageSeverity.Information));
      }
    }

    private static void Project_ActiveProjectChanged(object sender, EventArgs e)
    {
      m_ReplacedLibraries.Clear();
    }

    
    internal static void ActivateObjectBrowserWindow()
    {
      Window window = UIEnvironment.Windows["ObjectBrowser"];
      if (window != null)
      {
        Window.ActiveWindow = window;
      }
    }

    /// <summary>
    /// Internally modify selection in the RobotStudio Browser for easier interactive debugging.
    /// </summary>
    /// <param name="prjObj">the project object to select</param>
    internal static void SetSelectionOnObject(ProjectObject prjObj)
    {
      if (prjObj == null)
      {
        return;
      }

      if (Station.ActiveStation == null)
      {
        return;
      }
      try
      {
        Selection.SelectedObjects.Clear();
        Selection.SelectedObjects.Add(prjObj);
      }
      catch (Exception)
      {
      }
    }

    #endregion

    #region Methods called on events raised from framework

    /// <summary>
    /// Handle open station event thrown by StationsHelper
    /// </summary>
    static void StationServices_OnOpenStationInGUI(object sender, OpenStationEventArgs e)
    {
      OpenStation(e.Path, e.LoadGeo, e.CommitJointValues);
    }

    /// <summary>
    /// Handle create station event thrown by StationsHelper
    /// </summary>
    static void StationServices_OnCreateStationInGUI(object sender, EventArgs e)
    {
      CreateStation();
    }

    /// <summary>
    /// Handle closing event thrown by StationsHelper
    /// </summary>
    static void StationServices_OnClosingStation(object sender, CancelEventArgs e)
    {
      e.Cancel = BeforeShutdownStation() == DialogResult.Cancel;

    }

    /// <summary>
    /// Handle exit event
    /// </summary>
    static void UIEnvironment_Exiting(object sender, CancelEventArgs e)
    {
      if (AppConfiguration.FeatureLevel == FeatureLevel.Simulation)
      {
        return;
      }
      Project.UndoContext.BeginUndoStep("Exiting");
      try
      {
        // stop any ongoing simulation to make sure all geometry in use is
        // visible to proper close
        if (Simulator.State == SimulationState.Pausing || Simulator.State == SimulationState.Running)
          Simulator.StopAsync().PumpingWait();
        e.Cancel = !StationsHelper.ClosingStation();
      }
      catch (Exception)
      {
        // this is the point of no return
      }
      finally
      {
        Project.UndoContext.CancelUndoStep(CancelUndoStepType.Rollback);
        Project.UndoContext.EndUndoStep();
      }
    }

    /// <summary>
    /// Handle closed event
    /// </summary>
    static void UIEnvironment_Exited(object sender, EventArgs e)
    {
      RobotStudioAPI.IsCondemned = true;
      Project.UndoContext.BeginUndoStep("Exited");
      try
      {
        ShutdownStation();
      }
      catch (Exception)
      {
        // this is the point of no return
      }
      finally
      {
        Project.UndoContext.EndUndoStep();
      }
    }

    #endregion

    internal static class StationBackupCreator
    {
      static object _backupLock = new Object();
      static string _temporaryExtension = ".ncpl";
      static string _stationBackupsFolder = "StationBackups";

      public static async void BackUpStationAsync(string fileName)
      {
        try
        {
          if ((bool)Options.GetValue("RobotStudio", "Files.AutoStationBackup"))
          {
            decimal numberOfStationBackups = Convert.ToInt32(Options.GetValue("RobotStudio", "Files.NumberOfStationBackups"));

            await Task.Run(() => BackUpStation(fileName, numberOfStationBackups));
          }
        }
        catch (Exception ex)
        {
          ApplicationLogger.LogException(ex);
        }
      }

      static void WriteLog(string log)
      {
        UsageLogger.Log(log);
      }

      static bool BackUpStation(string fileName, decimal numberOfStationBackups)
      {
        lock (_backupLock)
        {
          if (!System.IO.File.Exists(fileName))
            return false;
          string fileFolder = System.IO.Path.GetDirectoryName(fileName);
          string backupStationFolder = System.IO.Path.Combine(fileFolder, _stationBackupsFolder);

          if (!System.IO.Directory.Exists(backupStationFolder))
            System.IO.Directory.CreateDirectory(backupStationFolder);

          string backupFileNameNoExtension = CreateBackupNameWithoutExtension(fileName, backupStationFolder);
          string backupFileName = backupFileNameNoExtension + _temporaryExtension;

          System.IO.File.Copy(fileName, backupFileName); // copy from original
          string newBackupFileName = backupFileNameNoExtension + System.IO.Path.GetExtension(fileName);

          if (System.IO.File.Exists(backupFileName))
          {
            System.IO.File.Move(backupFileName, newBackupFileName); // move from copied
            DeleteOldStationBackups(backupStationFolder, numberOfStationBackups);
            DeleteTmpFiles(backupStationFolder);
            WriteLog("Station backed up to: " + newBackupFileName);
            return true;
          }
          return false; // file not backed up
        }
      }

      static void DeleteOldStationBackups(string backupPath, decimal numberOfStationBackups)
      {
        DirectoryInfo backUpPathHandle = new DirectoryInfo(backupPath);
        FileSystemInfo[] backupFileInfoArray = backUpPathHandle.GetFileSystemInfos();

        if (backupFileInfoArray.Count() > numberOfStationBackups)
        {
          int numberOfBackupsToDelete = backupFileInfoArray.Count() - (int)numberOfStationBackups;
          var orderedByDateFileInfoArray = backupFileInfoArray.OrderBy(fi => fi.CreationTime);

          foreach (var fileInfo in orderedByDateFileInfoArray.Take(numberOfBackupsToDelete))
          {
            System.IO.File.Delete(fileInfo.FullName);
          }
        }
      }

      // deletes tmp files if any
      static void DeleteTmpFiles(string backupPath)
      {
        var tmpFiles = System.IO.Directory.GetFiles(backupPath, "*" + _temporaryExtension);
        foreach (string file in tmpFiles)
        {
          System.IO.File.Delete(file);
        }
      }

      static string CreateBackupNameWithoutExtension(string fileName, string backupPath)
      {
        string fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(fileName);
        string currentDateTimeString = System.DateTime.Now.ToString("yyyyMMdd-HHmmss", System.Globalization.CultureInfo.InvariantCulture);
        string fileNameStub = fileNameWithoutExtension + "_" + currentDateTimeString;
        string backupFileNameNoExtension = System.IO.Path.Combine(backupPath, fileNameStub);

        // check if a backup with the same name already exists
        if (System.IO.File.Exists(backupFileNameNoExtension + System.IO.Path.GetExtension(fileName)))
        {
          var existingBackups = System.IO.Directory.GetFiles(backupPath, "*" + fileNameStub + "*" + " ");
          int highestRevision = 0;

          foreach (var entry in existingBackups)
          {
            string existingFileNameNoExtension = System.IO.Path.GetFileNameWithoutExtension(entry);
            int revIndex = -1;
            if (existingFileNameNoExtension.Length - 2 > 0 && existingFileNameNoExtension[existingFileNameNoExtension.Length - 2] == '_')
            {
              revIndex = existingFileNameNoExtension.Length - 2;
            }
            if (existingFileNameNoExtension.Length - 3 > 0 && existingFileNameNoExtension[existingFileNameNoExtension.Length - 3] == '_')
            {
              revIndex = existingFileNameNoExtension.Length - 3;
            }

            int currentUnderscoreVersionInt;
            Int32.TryParse(existingFileNameNoExtension.Substring(revIndex + 1), out currentUnderscoreVersionInt);

            if (revIndex != -1 && Int32.TryParse(existingFileNameNoExtension.Substring(revIndex + 1), out currentUnderscoreVersionInt) && currentUnderscoreVersionInt > highestRevision)
            {
              highestRevision = currentUnderscoreVersionInt;
            }
          }

          highestRevision++;
          backupFileNameNoExtension = System.IO.Path.Combine(backupPath, fileNameStub) + "_" + highestRevision;
        }

        return backupFileNameNoExtension;
      }
    }

    #endregion
  }
}
