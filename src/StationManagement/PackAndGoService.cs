/*
 * Packs a station with its controller systems, backups, libraries, media pools and flagged
 * documents into one zip archive, and unpacks such an archive into a working folder. PackAndGo
 * copies everything into a random temp folder. While the station copy is saved, it points each
 * controller's system path and each saved library's location at relative paths inside that folder,
 * then zips the folder and restores the live paths in its finally block. Unpacking takes two calls
 * that share one UnpackData: OpenPackAndGo extracts, checks for overwrites and describes each
 * system, then UnpackAndWork copies, builds systems, restores backups and opens the station.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Threading.Tasks;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;

using ValleTia.GUISupport;
using RobotStudio.API.Internal;
using RobotStudio.API.Persistence;
using RobotStudio.API.Internal.ExtensionManagement;
using RobotStudio.Services.Controller;
using RobotStudio.Services.Systems;
using RobotStudio.Services.Systems.Gandalf;
using RobotStudio.Services.Systems.SystemBuilder;

namespace ValleTia.StationManagement
{
  class PackAndGoService : RobotStudio.API.Internal.IApiPackAndGoService
  {
    /// <summary>
    /// The "Old" folder names are only read when unpacking an archive whose extension is not
    /// .rspag; packing always writes the "New" names.
    /// </summary>
    public const string LibraryDirOld = "Library";
    public const string SystemDirOld = "System";
    public const string BackupDirOld = "Backup";
    public const string LibraryDirNew = "Libraries";
    public const string SystemDirNew = "Systems";
    public const string BackupDirNew = "Backups";
    /// <summary>
    /// In the new layout the .rsstn lives in this folder; old-layout archives keep it at the
    /// archive root.
    /// </summary>
    public const string StationDir = "Stations";
    public const string MediaPoolDir = "MediaPool";
    public const string DistributionPackagesDir = "DistributionPackages";
    /// <summary>
    /// Relative to a controller's system folder; when this file exists, AddMediaPoolsAsync bundles
    /// distribution packages instead of rewriting program.id.
    /// </summary>
    public static readonly string GandalfControllerSpecificationFile = Path.Combine("INTERNAL", "controller.rsf");

    internal PackAndGoService()
      : base()
    { }

    /// <summary>
    /// Rewrites INTERNAL\program.id of the copied system in absolutePath, bundling or keeping each
    /// listed media folder, and returns the kept media lines one per line for the readme.
    /// </summary>
    private static async Task<string> AddMediaPoolsAsync(bool includeExternalMedia, RsIrc5Controller controller, string absolutePath, string targetDir)
    {
      // Systems with the specification file skip the program.id rewrite entirely, so their copied
      // program.id stays as copied.
      string gandalfSpecification = Path.Combine(controller.SystemPath, GandalfControllerSpecificationFile);

      if (File.Exists(gandalfSpecification))
      {
        return await AddDistributionPackagesAsync(gandalfSpecification, targetDir);
      }

      //pre-gandalf handling of MediaPools
      string resultsNonGandalf = string.Empty;
      // The original program.id under the live system path is read while the copy in absolutePath
      // is overwritten, so the live system is left untouched.
      using (StreamReader read = new StreamReader(Path.Combine(controller.SystemPath, "INTERNAL", "program.id")))
      using (StreamWriter write = new StreamWriter(Path.Combine(absolutePath, "INTERNAL", "program.id"), false))
      {
        string line;
        while ((line = read.ReadLine()) != null)
        {
          // Empty lines are dropped because nothing is written for them. Lines starting with '#'
          // are copied as they are. With includeExternalMedia false every other line is kept and
          // listed. With it true, only lines containing ROBOTWARE_ (compared upper-cased) are kept
          // and listed, and the rest are bundled.
          if (line.Length > 0)
          {
            // don't copy media pool contents for non-external options
            if (line[0] == '#')
              write.WriteLine(line);
            else
            {
              // include external media pools
              if (!includeExternalMedia || line.ToUpper().Contains(@"ROBOTWARE_")) // don't include containing robotware
              {
                // Each line is listed once; it is compared with whole lines already listed.
                if (!resultsNonGandalf.Split(new[] { System.Environment.NewLine }, StringSplitOptions.None).Contains(line))
                  resultsNonGandalf += line + System.Environment.NewLine;
                write.WriteLine(line);
              }
              else
              {
                string mediaPool = line;
                // A relative media path is tried under the system folder first and then under its
                // INTERNAL folder; a rooted path is used directly.
                if (!Path.IsPathRooted(mediaPool))
                {
                  mediaPool = Path.Combine(controller.SystemPath, line);
                  if (!Directory.Exists(mediaPool))
                    mediaPool = Path.Combine(controller.SystemPath, "INTERNAL", line);
                }

                if (Directory.Exists(mediaPool))
                {
                  // Only the last path segment names the bundled folder. For example,
                  // "C:\Media\MyOpt" is copied to MediaPool\MyOpt and the line becomes
                  // ..\..\MediaPool\MyOpt, which climbs from Systems\<name> to the archive root.
                  string name = Path.GetFileName(line);
                  RobotStudio.API.Internal.FileServices.CopyDirectory(mediaPool, Path.Combine(targetDir, MediaPoolDir, name), true);
                  write.WriteLine(@"..\..\MediaPool\" + name);
                }
                else // if we couldn't locate the directory
                {
                  // A media folder that can't be found stays referenced by its original line and
                  // is listed in the readme.
                  if (!resultsNonGandalf.Split(new[] { System.Environment.NewLine }, StringSplitOptions.None).Contains(line))
                    resultsNonGandalf += line + System.Environment.NewLine;
                  write.WriteLine(line);
                }
              }
            }
          }
        }
      }
      // Empty when every non-comment line was bundled or there were none.
      return resultsNonGandalf;
    }

    /// <summary>
    /// Parses a Gandalf specification-file and stores all Gandalf product-distributions in 
    /// a sub-directory in the targetDir.
    /// Each Gandalf-product will be bundled as an .rspak by the Gandalf-APIs itself.
    /// </summary>
    /// <param name="gandalfSpecification">Path to the controller Gandalf-specification file</param>
    /// <param name="targetDir">Save Gandalf-products in subdirectory of this directory ('DistributionPackages')</param>
    private static async Task<string> AddDistributionPackagesAsync(string gandalfSpecification, string targetDir)
    {      
      // Every element named Product anywhere in the specification is handled in document order,
      // each awaited before the next.
      var products = from p in XDocument.Load(gandalfSpecification).Descendants("Product") select p;

      foreach (var product in products)
      {
        await AddDistributionPackageAsync(product, targetDir);
      }

      // Always empty, so controllers with the specification file add nothing to the readme's media
      // list.
      return string.Empty;
    }

    private static async Task AddDistributionPackageAsync(XElement product, string targetDir)
    {
      // Both attributes must be present; otherwise Value is read from a null attribute and the
      // exception propagates out of this method.
      string productId = product.Attribute("id").Value;
      string version = product.Attribute("version").Value;
      if (!IsProductAllowedInPackAndGo(productId))
        return;

      DistributionPackage distributionPackage = await GetPackageComponentAsync(productId, version);
      string targetDirectory = Path.Combine(targetDir, DistributionPackagesDir);
      // The folder is only created once a product passes the filter, so no DistributionPackages
      // folder appears when every product is excluded.
      FileSupport.TryCreateDirectory(targetDirectory);
      // A product whose .rspak file name already exists in the folder, such as one listed by an
      // earlier controller, is not written again.
      if (!IsRspakAdded(distributionPackage, targetDirectory))
      {
        await ExtensionManager.CreateRspakAsync(distributionPackage, targetDirectory);
      }
    }

    private static bool IsRspakAdded(DistributionPackage distributionPackage, string targetDirectory)
    {
      string fileName = ExtensionManager.GetRspakFileName(distributionPackage);
      return File.Exists(Path.Combine(targetDirectory, fileName));
    }

    private static bool IsProductAllowedInPackAndGo(string productId)
    {
      string[] productsNotAllowed =
      {
        "abb.robotics.robotware", // located in the 'System' folder of a packed 'rsstn'
        "abb.robotics.positioner", // ATM client support only RobotWare 6.
        "abb.robotics.trackmotion", // ATM client support only RobotWare 6.
      };
      // True only when productId equals none of the listed ids; string != is an ordinal,
      // case-sensitive comparison.
      return productsNotAllowed.All(x => x != productId);
    }

    private static async Task<DistributionPackage> GetPackageComponentAsync(string productId, string version)
    {
      IEnumerable<RpkInfo> rpkInfo = await RpkStore.GetAllAsync(productId, version);

      // Only the first entry returned by the store is used. An empty result, or one without a
      // package component, throws DistributionPackageNotAvailableException carrying the id and
      // version.
      RpkInfo component = rpkInfo.FirstOrDefault();
      if (component == null || !component.IsPackageComponentAvailable)
        throw new DistributionPackageNotAvailableException(productId, version);

      return component.PackageComponent.Package;
    }

    /// <summary>
    /// Live controller system paths and library locations are changed while the copy is built, and
    /// the finally block undoes them on every path. Failures set result.Reason. When progressText
    /// is null, a backup failure returns at once. When it is given, the message is reported and
    /// packing continues with the reason already set.
    /// </summary>
    public PackAndGoResult PackAndGo(Station stn, string targetPath, string password, PackAndGoLibraryCopyOptions libOptions,
      bool includeABBLibs, bool createBackups, bool includeExternalMedia, Action<string> progressText)
    {
      var result = new PackAndGoResult();
      // Collects each library given a relative location, so the finally block can clear it; the
      // set also stops a library from being saved twice.
      var savedLibraries = new HashSet<Project>();
      //this collection is used to restore the original paths of systems
      var pathRestoreCollection = new List<Action>();
      // Stays null if creating the temp folder fails, which the finally block checks before
      // deleting.
      string tempPath = null;

      try
      {
        // create a temporary work dir
        tempPath = Path.Combine(System.IO.Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(tempPath);

        // copy solution file first
        if (Solution.ActiveSolutionFolder != null)
        {
          // Only top-level .rssln files of the active solution folder are copied, into the archive
          // root.
          foreach (var file in Directory.GetFiles(Solution.ActiveSolutionFolder, "*.rssln"))
            File.Copy(file, Path.Combine(tempPath, Path.GetFileName(file)));
        }

        // copy the libraries
        if (libOptions != PackAndGoLibraryCopyOptions.DontPackLibraries)
        {
          if (progressText != null)
            progressText(Resources.PACKNGO_PROGRESS_LIBS);

          // Starts from the station and recurses through all nested graphic components.
          PackLibraries(stn, savedLibraries, tempPath, libOptions, includeABBLibs);
        }

        // Accumulates, across all controllers, the media lines left as references; a non-empty
        // value adds a media section to the readme.
        var mediaPoolString = string.Empty;

        //store controller systems
        if (stn.Irc5Controllers.Count > 0)
        {
          // Backups are only taken from controllers whose SystemState is Started; other
          // controllers are packed without one.
          if (createBackups)
          {
            if (progressText != null)
              progressText(Resources.PACKNGO_PROGRESS_BACKUP);

            var absoluteBackupPath = Path.Combine(tempPath, BackupDirNew);
            Directory.CreateDirectory(absoluteBackupPath);
            Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
            foreach (RsIrc5Controller controller in stn.Irc5Controllers)
            {
              // backup program memory
              if (controller.SystemState == SystemState.Started)
              {
                var controllerConnection = controller.GetControllerConnection();

                var cname = Path.GetFileName(controller.SystemPath);
                var absolutePath = Path.Combine(absoluteBackupPath, cname);
                // The backup target is passed with forward slashes.
                absolutePath = absolutePath.Replace(@"\", "/");
                try
                {
                  // PumpingWait blocks here until the asynchronous backup ends.
                  controllerConnection.GetRobServices().BackupAsync(absolutePath, System.Threading.CancellationToken.None).PumpingWait();
                }
                catch (Exception e)
                {
                  // With a progress callback, the loop goes on to other controllers and Reason
                  // stays BackupAPIFailed even if the archive is written later.
                  result.Reason = PackAndGoFailureReason.BackupAPIFailed;
                  if (progressText != null)
                    progressText(string.Format(Resources.PACKNGO_BACKUP_FAILED, cname, e.Message));
                  else
                    return result;
                }
                // A backup call that returns without producing the folder counts as the same
                // failure.
                if (!Directory.Exists(absolutePath))
                {
                  result.Reason = PackAndGoFailureReason.BackupAPIFailed;
                  if (progressText != null)
                    progressText(string.Format(Resources.PACKNGO_BACKUP_FAILED, cname, ""));
                  else
                    return result;
                }
              }
            }
          }

          if (progressText != null)
            progressText(Resources.PACKNGO_PROGRESS_SYSTEMS);

          foreach (RsIrc5Controller controller in stn.Irc5Controllers)
          {
            var name = Path.GetFileName(controller.SystemPath);

            // create system directory
            var absolutePath = Path.Combine(tempPath, SystemDirNew, name);
            // Controllers whose system folders share a name get numbered copies, e.g. "Sys",
            // "Sys_1", "Sys_2", and each controller is pointed at its own copy.
            var i = 1;
            // The counter restarts at 1 for each controller, and the check is made against folders
            // already copied into tempPath.
            while (Directory.Exists(absolutePath))
            {
              absolutePath = Path.Combine(tempPath, SystemDirNew, name + "_" + i.ToString());
              i++;
            }
            FileServices.CopyDirectory(controller.SystemPath, absolutePath, true);

            // delete program memory
            try
            {
              // Only the copy loses ctrl.bin and image.bin. An exception here returns
              // SaveSystemFailed, and the finally block restores the paths of the controllers
              // handled so far.
              File.Delete(Path.Combine(absolutePath, "INTERNAL", "ctrl.bin"));
              File.Delete(Path.Combine(absolutePath, "INTERNAL", "image.bin"));
            }
            catch (Exception)
            {
              result.Reason = PackAndGoFailureReason.SaveSystemFailed;
              return result;
            }

            // add the media pool
            // Each controller adds the media it needs to the list; a line already listed is not
            // repeated.
            foreach (string line in AddMediaPoolsAsync(includeExternalMedia, controller, absolutePath, tempPath).PumpingResult().Split(new[] { System.Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
              if (!mediaPoolString.Split(new[] { System.Environment.NewLine }, StringSplitOptions.None).Contains(line))
                mediaPoolString += line + System.Environment.NewLine;

            // change system path
            string origPath = controller.SystemPath;
            // The restore action is registered before the path changes, capturing this controller
            // and its original path, so a later failure still puts it back.
            pathRestoreCollection.Add(delegate() { ControllerHelper.SetSystemPathNoBackup(controller, origPath); });
            // Resolved from the Stations folder, where the station copy is saved. For example,
            // ..\Systems\Sys_1 reaches the system copied for this controller.
            string relPath = Path.Combine("..", SystemDirNew, Path.GetFileName(absolutePath));
            ControllerHelper.SetSystemPathNoBackup(controller, relPath);
          }
        }

        if (progressText != null)
          progressText(Resources.PACKNGO_PROGRESS_SAVE);

        // save the station copy to the root
        var absStationDir = Path.Combine(tempPath, StationDir);

        // save the station copy to the root
        DocumentInfo docInfo = stn.DocumentInfo;

        // if there's an external station, then store that as well
        String station_external_name = System.IO.Path.GetFileNameWithoutExtension(stn.FileInfo.Name) + "__Additional_Files";
        // A sibling folder named "<station file name>__Additional_Files" next to the station file
        // is copied into the Stations folder when present.
        String station_external_path = System.IO.Path.Combine(stn.FileInfo.DirectoryName, station_external_name);
        
        if (System.IO.Directory.Exists(station_external_path))
        {
          FileServices.CopyDirectory(station_external_path, System.IO.Path.Combine(absStationDir, station_external_name), true);
        }

        //Copy referenced files
        string stationFolderPath = Path.GetFullPath(Path.Combine(stn.FileInfo.DirectoryName, @".."));
        foreach (ProjectDocument doc in stn.Documents)
        {
          // Documents outside that parent folder are skipped; the prefix test ignores case.
          if ((doc.Flags & ProjectDocumentFlags.PackAndGo) != 0 && doc.Url.StartsWith(stationFolderPath, StringComparison.InvariantCultureIgnoreCase))
          {
            string relativePath = doc.Url.Substring(stationFolderPath.Length).TrimStart(Path.DirectorySeparatorChar);
            string absoluteTargetPath = Path.Combine(tempPath, relativePath);
            if (doc.Type == ProjectDocumentType.File && File.Exists(doc.Url))
            {
              Directory.CreateDirectory(Path.GetDirectoryName(absoluteTargetPath));
              File.Copy(doc.Url, Path.Combine(tempPath, relativePath));
            }
            else if (doc.Type == ProjectDocumentType.Folder && Directory.Exists(doc.Url))
            {
              // Avoids copying the stations directory twice
              bool copyDocument = !(stn.FileInfo.DirectoryName.StartsWith(doc.Url, StringComparison.InvariantCultureIgnoreCase));
              // A folder document is skipped when it is the station's folder or one of its
              // ancestors, such as C:\P for a station in C:\P\Stations; the station itself is
              // saved at the next step.
              if (copyDocument)
              {
                // The last argument tells the copy whether the document carries the Recursive
                // flag.
                FileServices.CopyDirectory(doc.Url, absoluteTargetPath, true, (doc.Flags & ProjectDocumentFlags.Recursive) != 0);
              }
            }
          }
        }

        Directory.CreateDirectory(absStationDir);
        // Saved after all system paths and library locations were repointed, so the copy refers to
        // them relatively. The name comes from targetPath; for example, C:\Out\Cell.rspag gives
        // Stations\Cell.rsstn.
        stn.SaveCopyAs(Path.Combine(absStationDir, Path.GetFileNameWithoutExtension(targetPath) + ".rsstn"));

        // Metadata.xml and Preview.png go to the archive root; OpenPackAndGo deletes both after
        // extraction.
        if (docInfo != null)
        {
          // create metadata file
          using (FileStream fs = new FileStream(Path.Combine(tempPath, "Metadata.xml"), FileMode.Create))
          {
            // The writer is closed explicitly before the using block disposes the underlying
            // stream.
            XmlTextWriter wr = new XmlTextWriter(fs, Encoding.UTF8);
            wr.WriteStartDocument();
            wr.WriteStartElement("MetaData");
            wr.WriteElementString("Title", docInfo.Title);
            wr.WriteElementString("Author", docInfo.Author);
            wr.WriteElementString("Revision", docInfo.Revision);
            wr.WriteElementString("Comments", docInfo.Comments);
            wr.WriteElementString("Type", docInfo.Type);
            wr.WriteEndElement();
            wr.WriteEndDocument();
            wr.Close();
          }

          // create thumbnail
          if (docInfo.Preview != null)
            docInfo.Preview.Save(Path.Combine(tempPath, "Preview.png"), ImageFormat.Png);
        }

        // create readme file
        StreamWriter rwr = new StreamWriter(Path.Combine(tempPath, Resources.PACKNGO_README));
        // The libOptions checks are mutually exclusive. The line about leaving out the separately
        // named libraries is only added when libraries are packed at all.
        string options = "";
        if (libOptions == PackAndGoLibraryCopyOptions.DisconnectLibraries)
        {
          options += "- " + Resources.PACKNGOAPI_LIBDISCONNECT + System.Environment.NewLine;
        }
        if (libOptions == PackAndGoLibraryCopyOptions.CopyAndConnectLibraries)
        {
          options += "- " + Resources.PACKNGOAPI_LIBCOPY + System.Environment.NewLine;
        }
        if (libOptions == PackAndGoLibraryCopyOptions.DontPackLibraries)
        {
          options += "- " + Resources.PACKNGOAPI_LIBDONTPACK + System.Environment.NewLine;
        }
        else if (!includeABBLibs)
        {
          options += "- " + Resources.PACKNGOAPI_LIBDONTPACKABB + System.Environment.NewLine;
        }
        if (createBackups)
        {
          options += "- " + Resources.PACKNGOAPI_INCLUDEBACKUP + System.Environment.NewLine;
        }
        // The station file name is derived from targetPath the same way as at the save, so the
        // readme names the packed .rsstn.
        rwr.Write(string.Format(Resources.PACKNGO_README1, System.IO.Path.GetFileNameWithoutExtension(targetPath)+".rsstn", options));
        // The media section lists the references that were not bundled.
        if (mediaPoolString.Length > 0)
          rwr.Write(System.Environment.NewLine + string.Format(Resources.PACKNGO_README2, mediaPoolString));
        rwr.Close();

        // zip stuff
        if (progressText != null)
          progressText(Resources.PACKNGO_PROGRESS_ZIP);

        // Ionic.Zip's ZipFile constructor reads an existing archive at that path, so the old file
        // is deleted to start empty.
        if (File.Exists(targetPath))
          File.Delete(targetPath);

        using (Ionic.Zip.ZipFile file = new Ionic.Zip.ZipFile(targetPath))
        {
          // The password is set before AddDirectory, so every entry added afterwards is encrypted
          // with it.
          if (!string.IsNullOrEmpty(password))
          {
            file.Password = password;
          }

          // The temp folder's contents become the archive root.
          file.AddDirectory(tempPath);

          // Station and library files are stored without compression. The .rsstn test ignores
          // case, while the .rslib test is case-sensitive.
          foreach (var entry in file.Entries.Where(e => e.FileName.EndsWith(".rsstn", StringComparison.OrdinalIgnoreCase) || e.FileName.EndsWith(".rslib")))
            entry.CompressionLevel = Ionic.Zlib.CompressionLevel.None;

          file.Save();
        }

        // remove the local folder
        if (Directory.Exists(tempPath))
        {
          // Clearing attributes lets read-only copies be deleted; any failure there is ignored,
          // and deletion is only attempted.
          try
          {
            // clears readonly atributes on all files
            FileServices.ClearAttributes(tempPath);
          }
          catch
          {
          }
          FileServices.TryDeleteDirectory(tempPath);
        }
        if (progressText != null)
          progressText(Resources.PACKNGO_MSG_SUCCESS);
      }
      catch (DistributionPackageNotAvailableException ex)
      {
        // Raised when a product's package can't be found; the message with product id and version
        // is reported and logged only when a callback is given.
        result.Reason = PackAndGoFailureReason.SaveStationFailed;

        if (progressText != null)
        {
          var message = string.Format(Resources.MissingDistributionPackage,
                                      ex.ProductDistributionId, ex.ProductDistributionVersion);
          progressText(message);
          ApplicationLogger.LogException(message, ex);
        }
      }
      catch (Exception e)
      {
        // Without a progress callback, an error only shows in the returned Reason.
        result.Reason = PackAndGoFailureReason.SaveStationFailed;
        if (progressText != null)
        {
          progressText(Resources.PACKNGO_MSG_ERROR + System.Environment.NewLine + Resources.ERROR_SUPPORT_LOG);
          ApplicationLogger.LogException(Resources.PACKNGO_MSG_ERROR, e);
        }
      }
      finally
      {
        //purpose: restore station state before pack and go
        foreach (Project proj in savedLibraries)
        {
          // Clearing the relative location returns each saved library to its normal lookup in the
          // live station.
          StationsHelper.SetRelativeLocation(proj, null);
        }

        // Puts each controller's system path back, in the order the paths were changed.
        foreach (var action in pathRestoreCollection)
          action();

        // The work folder is also removed after a failure or an early return.
        if (tempPath != null && Directory.Exists(tempPath))
          FileServices.TryDeleteDirectory(tempPath);

        // Runs after every outcome, including early returns from the try block.
        Project.UndoContext.CancelUndoStep(CancelUndoStepType.AbortCurrentStep);
      }
      return result;
    }

    /// <summary>
    /// Save all local libraries and set a relative location for the graphic component.
    /// 
    /// Saves all libraries to the disk and sets a relative location that points to their destination
    /// 
    /// When unpacking, the loader will find the library at the relative location
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="savedLibraries"></param>
    /// <param name="targetDir"></param>
    /// <param name="libOptions"></param>
    /// <param name="includeABBLibs"></param>
    void PackLibraries(ProjectObject obj, HashSet<Project> savedLibraries, string targetDir, PackAndGoLibraryCopyOptions libOptions, bool includeABBLibs)
    {
      // make sure we copy all libraries
      if (obj is GraphicComponent)
      {
        // Only graphic components carry a library; any other object only has its children visited.
        GraphicComponentLibrary lib = ((GraphicComponent)obj).Library;
        if (lib != null)
        {
          // A library is skipped only when its file lies under the configured ABB library
          // directory and its author is exactly "ABB"; includeABBLibs forces saving regardless.
          bool save = (!(lib.FileInfo.FullName.StartsWith(AppConfiguration.ABBLibraryDirectory, StringComparison.OrdinalIgnoreCase) && // don't copy ABB libs
                         lib.DocumentInfo.Author == "ABB"));
          save |= includeABBLibs;
          if (save)
          {
            // DisconnectLibraries changes the component in the live station and writes nothing to
            // the Libraries folder.
            if (libOptions == PackAndGoLibraryCopyOptions.DisconnectLibraries)
            {
              ((GraphicComponent)obj).DisconnectFromLibrary();
            }
            else if (libOptions == PackAndGoLibraryCopyOptions.CopyAndConnectLibraries)
            {
              // Each library is saved once, however many components reference it.
              if (!savedLibraries.Contains(lib))
              {
                string libraryDir = Path.Combine(targetDir, LibraryDirNew);
                Directory.CreateDirectory(libraryDir);
                String target = Path.Combine(libraryDir, Path.GetFileName(lib.FileInfo.FullName));
                int counter = 1;
                // File name clashes get numbered names; for example, Gripper.rslib is taken, then
                // Gripper_1.rslib, then Gripper_2.rslib. The extension is always .rslib.
                while (File.Exists(target))
                {
                  target = Path.Combine(libraryDir, Path.GetFileNameWithoutExtension(lib.FileInfo.FullName) + "_" + counter + ".rslib");
                  counter++;
                }

                DocumentInfo docInfo = lib.DocumentInfo;
                lib.SaveCopyAs(target);

                // For targetDir C:\Tmp\x and target C:\Tmp\x\Libraries\G.rslib, the result is
                // ..\Libraries\G.rslib, resolved from the Stations folder.
                String relativeLocation = ".." + target.Substring(targetDir.Length);

                StationsHelper.SetRelativeLocation(lib, relativeLocation);

                savedLibraries.Add(lib);
              }
            }
          }
        }
      }

      // recursivly save the subobjects
      if (obj is IHasGraphicComponents)
      {
        // Children are visited even when the parent's library was skipped.
        foreach (GraphicComponent child in ((IHasGraphicComponents)obj).GraphicComponents)
          PackLibraries(child, savedLibraries, targetDir, libOptions, includeABBLibs);
      }
    }

    /// <summary>
    /// Returns false when an entry resolves outside baseDir. For example, "..\a.txt" fails, and so
    /// does a rooted name, because Path.Combine then returns the entry itself. The trailing
    /// separator keeps C:\T\ab from matching C:\T\abc.
    /// </summary>
    private static bool IsEntryInsideDirectory(string baseDir, string entryName)
    {
      string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
      string fullPath = Path.GetFullPath(Path.Combine(root, entryName));
      return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Walks the source tree against the target and returns true if any file already exists there.
    /// A file where the target has a folder, or a folder where it has a file, throws IOException.
    /// Opening each existing file for write raises locked or read-only targets now, and
    /// OpenPackAndGo maps those exceptions to OverwriteFailed.
    /// </summary>
    bool CheckOverwrite(string srcDir, string targetDir)
    {
      bool overwrite = false;
      foreach (var file in Directory.GetFiles(srcDir))
      {
        var trg = Path.Combine(targetDir, Path.GetFileName(file));
        if (Directory.Exists(trg))
        {
          throw new IOException();
        }
        else if (File.Exists(trg))
        {
          // Under a folder ending in \INTERNAL\OPTIONS\PSC (case-sensitive), the read-only
          // attribute is cleared first, and any error doing so is ignored.
          if (Path.GetDirectoryName(trg).EndsWith(@"\INTERNAL\OPTIONS\PSC"))
            try
            {
              File.SetAttributes(trg, File.GetAttributes(trg) & ~FileAttributes.ReadOnly);
            }
            catch { }
          // FileMode.Open doesn't truncate, so the file is only tested and its content stays
          // unchanged.
          File.Open(trg, FileMode.Open, FileAccess.Write).Dispose();
          overwrite = true;
        }
      }

      foreach (var folder in Directory.GetDirectories(srcDir))
      {
        var trg = Path.Combine(targetDir, Path.GetFileName(folder));
        if (File.Exists(trg))
        {
          throw new IOException();
        }
        else if (Directory.Exists(trg))
        {
          // Recursion only enters folders that exist on both sides.
          overwrite |= CheckOverwrite(folder, trg);
        }
      }

      return overwrite;
    }

    public PackAndGoResult OpenPackAndGo(string path, string targetDir, string mediaPool, out RobotStudio.API.Internal.IUnpackData idata, Func<string> passwordFunc, Func<bool> overWriteFunc)
    {
      var result = new PackAndGoResult();
      var data = new UnpackData();
      // idata is set first, so the caller gets the object and its temp path even when a failure
      // returns early.
      idata = data;

      // Any extension other than .rspag, in any case, is treated as the old layout.
      data.NewFormat = Path.GetExtension(path).ToLower() == ".rspag";

      // create the temp folder to unpack in
      data.TempUnpackPath = Path.Combine(System.IO.Path.GetTempPath(), Path.GetRandomFileName());
      Directory.CreateDirectory(data.TempUnpackPath);

      // first unpack the data to a temporary folder
      try
      {
        // Any exception raised in this block, including from opening the archive, ends in
        // StationLoadFailed.
        using (Ionic.Zip.ZipFile file = new Ionic.Zip.ZipFile(path))
        {
          //Check if zip file has too long file names for target path
          int maxLength = file.Entries.Max(e => e.FileName.Length);
          // For example, if the longest entry name has 60 characters the limit is 138, so a
          // 140-character targetDir fails with TargetPathTooLong.
          result.MaxTargetPathLength = 198 - maxLength;
          if (targetDir.Length > result.MaxTargetPathLength)
          {
            result.Reason = PackAndGoFailureReason.TargetPathTooLong;
            return result;
          }

          // Loops until extraction succeeds: each wrong password ends in BadPasswordException and
          // asks passwordFunc again, so a caller that keeps returning a non-null wrong password
          // keeps the loop going; returning null ends it with InvalidPassword after a wrong
          // password, or with UserCanceled when none was tried.
          bool wrongPassword = false;
          while (true)
          {
            // Invalid path characters, plus '?' and '*', become '_' in entry names before
            // extraction; for example, "a?b.txt" becomes "a_b.txt".
            char[] invalidChars = Path.GetInvalidPathChars().Concat(new char[] { '?', '*' }).ToArray();

            foreach (var entry in file.Entries.Where(e => e.FileName.IndexOfAny(invalidChars) != -1).ToArray())
              foreach (char c in invalidChars)
                entry.FileName = entry.FileName.Replace(c, '_');

            // Any entry name resolving outside the temp folder rejects the whole archive as
            // corrupt before anything is extracted.
            if (file.Entries.Any(entry => !IsEntryInsideDirectory(data.TempUnpackPath, entry.FileName)))
            {
              result.Reason = PackAndGoFailureReason.RspagCorrupt;
              return result;
            }

            // The caller is asked for a password on every pass as long as any entry is encrypted.
            if (file.Entries.Any(entry => entry.Encryption != Ionic.Zip.EncryptionAlgorithm.None))
            {
              var newPassword = passwordFunc != null ? passwordFunc() : null;
              if (newPassword != null)
              {
                file.Password = newPassword;
              }
              else
              {
                result.Reason = passwordFunc == null || wrongPassword ? PackAndGoFailureReason.InvalidPassword : PackAndGoFailureReason.UserCanceled;
                return result;
              }
            }
            try
            {
              file.ExtractAll(data.TempUnpackPath);
              break;
            }
            catch (Ionic.Zip.BadPasswordException)
            {
              // Recorded so that a later null answer reports InvalidPassword rather than
              // UserCanceled.
              wrongPassword = true;
              if (passwordFunc == null)
              {
                result.Reason = PackAndGoFailureReason.InvalidPassword;
                return result;
              }
            }
          }
        }
        // don't need preview file in activeworkfolder
        string fileName = Path.Combine(data.TempUnpackPath, "Preview.png");
        if (File.Exists(fileName))
        {
          File.Delete(fileName);
        }
        // don't need metadata file in activeworkfolder
        fileName = Path.Combine(data.TempUnpackPath, "Metadata.xml");
        if (File.Exists(fileName))
        {
          File.Delete(fileName);
        }
      }
      catch
      {
        result.Reason = PackAndGoFailureReason.StationLoadFailed;
        return result;
      }

      // find out the station file name
      String tempStation = (data.NewFormat ? Path.Combine(data.TempUnpackPath, StationDir) : data.TempUnpackPath);
      String[] files = (Directory.Exists(tempStation) ? Directory.GetFiles(tempStation, "*.rsstn") : null);
      if (files == null || files.Length != 1)
      {
        result.Reason = PackAndGoFailureReason.RspagCorrupt;
        return result;
      }
      data.StationFileName = Path.GetFileName(files[0]);

      // remove readme
      File.Delete(Path.Combine(data.TempUnpackPath, "Readme.txt"));

      // check if we're overwriting stuff
      try
      {
        // When files would be overwritten, a missing overWriteFunc counts as a refusal.
        if (CheckOverwrite(data.TempUnpackPath, targetDir))
        {
          if (overWriteFunc == null || !overWriteFunc())
          {
            result.Reason = PackAndGoFailureReason.OverwriteRefused;
            return result;
          }
        }
      }
      catch (UnauthorizedAccessException)
      {
        result.Reason = PackAndGoFailureReason.OverwriteFailed;
        return result;
      }
      catch (System.IO.IOException)
      {
        result.Reason = PackAndGoFailureReason.OverwriteFailed;
        return result;
      }


      // find systems to create
      var systemRoot = Path.Combine(data.TempUnpackPath, data.NewFormat ? SystemDirNew : SystemDirOld);
      var backupRoot = Path.Combine(data.TempUnpackPath, data.NewFormat ? BackupDirNew : BackupDirOld);

      if (Directory.Exists(systemRoot))
      {
        // The media pool falls back from the argument to the SystemBuilder option, then to a fixed
        // Program Files folder when the chosen one is not a valid directory. It is only resolved
        // when systems exist.
        if (mediaPool == null)
          // use the media pool folder from the options, if it exists
          mediaPool = Options.GetValue("SystemBuilder", MediaPoolDir) as string;
        if (!FileServices.IsValidDirectory(mediaPool, true, true, false))
          mediaPool = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), @"ABB Industrial IT\Robotics IT\MediaPool");

        // find the information for all of the systems
        foreach (var systemFolder in Directory.GetDirectories(systemRoot))
        {
          // collect information
          var systemXml = Path.Combine(systemFolder, "system.xml");
          var programId = Path.Combine(systemFolder, "INTERNAL", "program.id");
          UnpackMediaData originalRobotWare = null;
          var originalExternalOptions = new List<UnpackMediaData>();

          // UsedMedia in system.xml is read first; program.id is only read when no RobotWare entry
          // was found there.
          if (File.Exists(systemXml))
          {
            var root = XDocument.Load(systemXml).Root.Element("UsedMedia");

            if (root != null)
              foreach (var mediaElement in root.Elements("Media"))
              {
                // An exact, case-sensitive match on "RobotWare" marks the RobotWare media.
                if (mediaElement.Attribute("name").Value == "RobotWare")
                {
                  originalRobotWare = new UnpackMediaData(mediaElement.Attribute("path").Value, mediaElement.Attribute("version").Value);
                }
                else
                {
                  UnpackMediaData media = new UnpackMediaData(mediaElement.Attribute("path").Value);
                  string internalMediaPoolLocation = Path.Combine(data.TempUnpackPath, MediaPoolDir, media.Name);
                  // A media bundled in the archive's MediaPool gets the path it will have under
                  // targetDir once copied. Otherwise, a missing original path is replaced by a
                  // same-named folder in the media pool, and failing that the original path is
                  // kept.
                  if (Directory.Exists(internalMediaPoolLocation))
                  {
                    media.Path = Path.Combine(targetDir, MediaPoolDir, media.Name);
                  }
                  else if (!Directory.Exists(media.Path))
                  {
                    string foundExternalMediaPools = Path.Combine(mediaPool, media.Name);
                    if (Directory.Exists(foundExternalMediaPools))
                    {
                      media.Path = foundExternalMediaPools;
                    }
                  }
                  originalExternalOptions.Add(media);
                }
              }
          }

          if (originalRobotWare == null && File.Exists(programId))
          {
            using (StreamReader read = new StreamReader(programId))
            {
              string line;
              while ((line = read.ReadLine()) != null)
              {
                // Comment lines, empty lines and lines with invalid path characters are ignored.
                if (line.Length > 0 && line[0] != '#' && line.IndexOfAny(Path.GetInvalidPathChars()) == -1)
                {
                  if (line.ToUpper().Contains(@"ROBOTWARE_"))
                  {
                    // The line's last path segment is passed as the version text.
                    originalRobotWare = new UnpackMediaData(line, Path.GetFileName(line));
                  }
                  else
                  {
                    UnpackMediaData media = new UnpackMediaData(line);
                    string internalMediaPoolLocation = Path.Combine(data.TempUnpackPath, MediaPoolDir, media.Name);
                    if (Directory.Exists(internalMediaPoolLocation))
                    {
                      media.Path = Path.Combine(targetDir, MediaPoolDir, media.Name);
                    }
                    else if (!Directory.Exists(media.Path))
                    {
                      string foundExternalMediaPools = Path.Combine(mediaPool, media.Name);
                      if (Directory.Exists(foundExternalMediaPools))
                      {
                        media.Path = foundExternalMediaPools;
                      }
                    }
                    originalExternalOptions.Add(media);
                  }
                }
              }
            }
          }

          // check if a backup with the same name exists
          var baseName = Path.GetFileName(systemFolder);
          // Takes a backup folder named exactly like the system, or else the first whose name
          // without extension matches; for example, backup Sys1.bck matches system Sys1.
          string backupName = null;
          if (Directory.Exists(Path.Combine(backupRoot, baseName)))
          {
            backupName = baseName;
          }
          else if (Directory.Exists(backupRoot))
          {
            foreach (var candidate in Directory.GetDirectories(backupRoot))
            {
              if (Path.GetFileNameWithoutExtension(candidate) == baseName)
              {
                backupName = Path.GetFileName(candidate);
                break;
              }
            }
          }

          // read the source backup version
          if (!string.IsNullOrEmpty(backupName))
          {
            var backinfo = Path.Combine(backupRoot, backupName, "BACKINFO", "version.xml");
            if (File.Exists(backinfo))
            {
              // A version.xml in the backup's BACKINFO folder overrides the RobotWare name read
              // earlier.
              RobotStudio.Services.RobApi.RobMediaVersion backupVersion = RobotStudio.Services.RobApi.RobMediaVersion.FromVersionXml(backinfo);
              if (backupVersion != null)
                originalRobotWare.Name = backupVersion.ToString();
            }
          }

          // create the system data object
          var systemData = new UnpackSystemData(Path.GetFileName(systemFolder), backupName, originalRobotWare, originalExternalOptions);
          data.Systems.Add(systemData);
        }
      }

      return result;
    }

    /// <summary>
    /// Must receive the UnpackData filled by OpenPackAndGo. Any open project is closed through the
    /// FileClose command, and if one is still open the method fails with OpenStationFailed. The
    /// library load policy from data applies while the station opens and is reset in the finally
    /// block.
    /// </summary>
    public async Task<PackAndGoResult> UnpackAndWork(RobotStudio.API.Internal.IUnpackData idata, string targetDir, bool loadGeo, Action<string> progress)
    {
      var data = (UnpackData)idata;
      var result = new PackAndGoResult();

      if (Project.ActiveProject != null)
      {
        CommandBarButton.FromID("FileClose").Execute();

        if (Project.ActiveProject != null)
        {
          result.Reason = PackAndGoFailureReason.OpenStationFailed;
          return result;
        }
      }

      PimDocumentManager.LibraryLoadPolicy = data.LibraryPolicy;

      try
      {
         // get list of existing libraries
         string[] existingLibs = new string[] {};

         if (progress != null)
           progress(Resources.UNPACK_PROGRESS_UNPACKING);

         String libraryDir = Path.Combine(targetDir, data.NewFormat ? LibraryDirNew : LibraryDirOld);
         if (Directory.Exists(libraryDir))
         {
           existingLibs = Directory.GetFiles(libraryDir, "*.rslib");
         }
         
        // copy everything in and save station as non-local station
        FileServices.CopyDirectory(data.TempUnpackPath, targetDir, true);

        if (data.Systems.Count > 0)
        {
          if (progress != null)
            progress(Resources.UNPACK_CREATING_SYSTEMS);

          // create all the systems
          foreach (var eachSystem in data.Systems)
          {
            // Systems are created one after another. An exception, such as no compatible
            // RobotWare, stops the rest and ends in Reason Exception.
            await CreateSystem(eachSystem, targetDir, data.TempUnpackPath, data.NewFormat);
          }
        }

        // find all systems we need to restore backups on
        var backupSystems = from sd in data.Systems where (sd.RestoreBackup && !string.IsNullOrEmpty(sd.BackupName)) select sd;
        if (backupSystems.Count() > 0)
        {
          if (progress != null)
            progress(Resources.UNPACK_PROGRESS_BACKUP);

          // Restores run concurrently; each one catches its own failure, so WhenAll does not fault
          // because of them.
          var tasks = new List<Task>();
          foreach (var sd in backupSystems)
            tasks.Add(RestoreBackup(sd, targetDir, data.NewFormat, progress));

          await Task.WhenAll(tasks);
        }

        // The station path is built before the temp data is cleared, and the station is opened
        // from the copy in targetDir.
        string fullStationPath = data.NewFormat ? Path.Combine(targetDir, StationDir, data.StationFileName) : Path.Combine(targetDir, data.StationFileName);
        data.ClearTemp();

        if (progress != null)
          progress(Resources.UNPACK_PROGRESS_OPENING);

        // open and save in local format
        StationsHelper.OpenStationInGUI(fullStationPath, loadGeo, true);

        var stn = Station.ActiveStation;
        if (stn != null)
        {
          // Saving right after opening writes the station back in the local format.
          stn.Save();

          // find the libs actually used by this station
          if (Directory.Exists(libraryDir))
          {
            // Collects the full library paths used by every descendant component. Any .rslib in
            // the library folder that neither existed before nor is used gets deleted; for
            // example, a copied G_1.rslib no component references is removed.
            IEnumerable<string> usedLibs = stn.GraphicComponents.Descendants(gc => gc.ChildInstances)
                                              .Where(gc => gc.Library != null)
                                              .Select(gc => gc.Library.FileInfo.FullName)
                                              .Distinct();
            
            // erase any lib that's not used
            foreach (var eachLib in Directory.GetFiles(libraryDir, "*.rslib").Except(existingLibs, StringComparer.InvariantCultureIgnoreCase).Except(usedLibs, StringComparer.InvariantCultureIgnoreCase))
              FileServices.TryDeleteFile(eachLib);
          }
        }

      }
      catch (Exception ex)
      {
        result.Reason = PackAndGoFailureReason.Exception;
        if (progress != null)
        {
          progress(Resources.UNPACK_MSG_ERROR + System.Environment.NewLine + Resources.ERROR_SUPPORT_LOG);
          ApplicationLogger.LogException(Resources.UNPACK_MSG_ERROR, ex);
        }
      }
      finally
      {
        // The finally block resets the policy and clears the temp data after every outcome.
        PimDocumentManager.LibraryLoadPolicy = LibraryLoadPolicy.AlwaysRelative;
        data.ClearTemp();
      }

      return result;
    }

    private void TransformExistingSystem(UnpackSystemData sd, string targetPath, string tempUnpackPath, bool newFormat, string systemPath)
    {
      // The system's files are always read from the unpacked temp copy, even when systemPath
      // already exists.
      var origPath = Path.Combine(tempUnpackPath, newFormat ? SystemDirNew : SystemDirOld, sd.SystemName);

      // copy the system to the output folder
      if (!Directory.Exists(systemPath))
        FileServices.CopyDirectory(origPath, systemPath, true);

      // modify program.id
      using (StreamReader read = new StreamReader(Path.Combine(origPath, "INTERNAL", "program.id")))
      using (StreamWriter write = new StreamWriter(Path.Combine(systemPath, "INTERNAL", "program.id"), false))
      {
        // Comment lines are copied, and empty lines are dropped. A RobotWare line becomes the
        // selected RobotWare path. Any other line whose file name matches an external option,
        // ignoring case, becomes that option's path.
        string line;
        while ((line = read.ReadLine()) != null)
        {
          if (line.Length > 0)
          {
            if (line[0] != '#')
            {
              if (line.ToUpper().Contains(@"ROBOTWARE_"))
                line = sd.SelectedRobotWare.Path;
              else
              {
                string filename = Path.GetFileName(line);
                foreach (var eachMedia in sd.ExternalOptions)
                {
                  if (string.Compare(filename, eachMedia.Name, true) == 0)
                  {
                    // A relative option path is resolved against the system folder and stored
                    // back, so the system.xml pass below writes the same absolute path.
                    if (!Path.IsPathRooted(eachMedia.Path))
                    {
                      line = Path.GetFullPath(Path.Combine(systemPath, eachMedia.Path));
                      eachMedia.Path = line;
                    }
                    else
                      line = eachMedia.Path;
                  }
                }
              }
            }
            write.WriteLine(line);
          }
        }
      }

      // modify system.xml
      var xmlPath = Path.Combine(origPath, "system.xml");
      // system.xml is only rewritten when the unpacked copy has one; whitespace is preserved and
      // the file is written as UTF-8 without a byte order mark.
      if (File.Exists(xmlPath))
      {
        // load document
        XmlDocument doc = new XmlDocument();
        doc.PreserveWhitespace = true;
        doc.Load(xmlPath);

        // set up
        XmlNodeList media = doc.SelectNodes("SystemProperties/UsedMedia/Media");
        if (media != null)
        {
          for (int i = 0; i < media.Count; i++)
          {
            XmlNode entry = media[i];
            // is it robotware?
            if (string.Compare(entry.Attributes["name"].Value, "ROBOTWARE", true) == 0)
            {
              // Here the RobotWare entry is matched ignoring case, unlike OpenPackAndGo's exact
              // match.
              entry.Attributes["path"].Value = sd.SelectedRobotWare.Path;
              entry.Attributes["version"].Value = sd.SelectedRobotWare.ToString();
            }
            else // handle external options
            {
              foreach (var eachMedia in sd.ExternalOptions)
              {
                if (string.Compare(Path.GetFileName(entry.Attributes["path"].Value), eachMedia.Name, true) == 0)
                  entry.Attributes["path"].Value = eachMedia.Path;
              }
            }
          }
          // write the file back to disk
          using (TextWriter writer = new StreamWriter(Path.Combine(systemPath, "system.xml"), false, new UTF8Encoding(false)))
            doc.Save(writer);
        }
      }

      // write new system guid in this copy
      using (StreamWriter writer = new StreamWriter(Path.Combine(systemPath, "INTERNAL", "system.guid"), false))
      {
        // An upper-case GUID in braces is written, so each unpacked copy gets its own system
        // identity.
        string guid = "{" + System.Guid.NewGuid().ToString().ToUpper() + "}"; 
        writer.Write(guid);
      }

      // delete the controller image
      var imagePath = Path.Combine(targetPath, newFormat ? SystemDirNew : SystemDirOld, sd.SystemName, "INTERNAL\\image.bin");
      if (File.Exists(imagePath))
        File.Delete(imagePath);
    }

    /// <summary>
    /// Picks a compatible RobotWare when none is selected, and throws if none fits. With a backup,
    /// the existing folder is deleted and the system is rebuilt from the backup: through the system
    /// builder when the RobotWare IsGandalf, otherwise through RobInstall. Only a RobInstall
    /// failure falls back to transforming the copied system.
    /// </summary>
    private async Task CreateSystem(UnpackSystemData sd, string targetPath, string tempUnpackPath, bool newFormat)
    {
      string systemPath = Path.Combine(targetPath, newFormat ? SystemDirNew : SystemDirOld, sd.SystemName);

      // autoselect robotware if none was found in pak&go
      if (sd.SelectedRobotWare == null)
      {
        var rws = await RobotStudio.Services.Systems.RobotWareHelper.GetRobotWaresAsync();
        sd.SelectedRobotWare = RobotStudio.Services.Systems.RobotWareHelper.SelectCompatibleRobotWare(rws, new RobotStudio.Services.RobApi.RobMediaVersion(sd.OriginalRobotWare.version));
      }
      if (sd.SelectedRobotWare == null)
        throw new RobotStudio.Services.Systems.RobotWareMissingException();

      bool useExistingSystem = true;
      if (!string.IsNullOrEmpty(sd.BackupName))
      {
        // The folder copied in by UnpackAndWork is removed so the system can be created fresh from
        // the backup.
        await DeleteSystem(systemPath);

        var backupPath = Path.Combine(targetPath, newFormat ? BackupDirNew : BackupDirOld, sd.BackupName);
        if (sd.SelectedRobotWare.IsGandalf)
        {
          // Installs every package from the temp DistributionPackages folder, which still exists
          // at this point.
          await InstallDistributionPackagesFromBackup(tempUnpackPath);

          // The products needed by the backup are resolved against the selected RobotWare.
          var rpkInfo = await RpkDependencyResolver.ResolveProductDistributionsAsync(backupPath, sd.SelectedRobotWare.RpkInfo);
          // RestoreBackup stays false here; backups are restored afterwards in RestoreBackup for
          // systems still flagged.
          var spec = new SystemFromBackupSpecificationGandalf()
          {
            SystemPath = systemPath,
            BackupPath = backupPath,
            RestoreBackup = false,
            Products = rpkInfo,
          };
          await SystemBuilderFactory.GetSystemBuilder(sd.SelectedRobotWare).CreateSystemFromBackupAsync(spec);
          useExistingSystem = false;
        }
        else
        {
          try
          {
            // Relative option paths become absolute against the system folder.
            string[] options = sd.ExternalOptions.Select(o => Path.IsPathRooted(o.Path) ? o.Path : Path.GetFullPath(Path.Combine(systemPath, o.Path))).ToArray();

            await RobotStudio.Services.RobApi.RobInstall.CreateSystemFromBackup(systemPath, backupPath, sd.SelectedRobotWare.Path, options);
            useExistingSystem = false;
          }
          catch
          {
            useExistingSystem = true;
            // The partly created folder is removed, and TransformExistingSystem then copies it
            // again from the temp folder.
            FileServices.TryDeleteDirectory(systemPath);
          }
        }
      }

      if (useExistingSystem)
      {
        TransformExistingSystem(sd, targetPath, tempUnpackPath, newFormat, systemPath);
      }
    }

    private static async Task InstallDistributionPackagesFromBackup(string tempUnpackPath)
    {
      var absoluteDistributionPackageDir = Path.Combine(tempUnpackPath, DistributionPackagesDir);
      if (Directory.Exists(absoluteDistributionPackageDir))
      {
        foreach (var packagePath in Directory.GetFiles(absoluteDistributionPackageDir))
        {
          PackageInstallationResult result = await ExtensionManager.Instance.InstallPackage("file://" + packagePath, CancellationToken.None);
          switch (result)
          {
            case PackageInstallationResult.Succeeded:
            case PackageInstallationResult.VersionAlreadyInstalled:
              break;
            default:
              Logger.AddMessage(new LogMessage(Resources.PackageInstallationFailed + ": " + result, LogMessageSeverity.Error));
              break;
          }
        }
      }
    }
    static async Task DeleteSystem(string systemPath)
    {
      // Up to six attempts are made, waiting 2000 ms after each of the first five IOExceptions;
      // the sixth IOException is rethrown.
      for (int i = 0; i < 6; i++)
      {
        try
        {
          Directory.Delete(systemPath, true);
          break;
        }
        catch (IOException)
        {
          // 12 seconds for deleting a factory system
          if (i == 5)
            throw;
          else
          {
            await Task.Delay(2000);
          }
        }
      }
    }

    /// <summary>
    /// Restores from the backup copied into targetDir. On success RestoreBackup is cleared. A
    /// failure is reported and logged only when a callback is given, and it never changes the
    /// caller's result.
    /// </summary>
    private async Task RestoreBackup(UnpackSystemData sd, string targetPath, bool newFormat, Action<string> progress)
    {
      // restore the backup
      try
      {
        var systemPath = Path.Combine(targetPath, newFormat ? SystemDirNew : SystemDirOld, sd.SystemName);
        var from = Path.Combine(targetPath, newFormat ? BackupDirNew : BackupDirOld, sd.BackupName);
        await SystemHelper.RestoreBackup(systemPath, from);
        sd.RestoreBackup = false;
      }
      catch (Exception e)
      {
        if (progress != null)
        {
          string message = string.Format(Resources.UNPACK_BACKUP_FAILED, sd.SystemName);
          progress(message);
          ApplicationLogger.LogException(message, e);
        }
      }
    }
  }
}
