/*
 * Wires four ribbon commands that link a part to an external geometry file, remove or change that
 * link, and reload linked geometry. Enable state comes from the current selection, and execution
 * dispatches on the command id. Update gathers parts from a station, a group not tied to a
 * library, or the selection itself. It reloads each part whose file on disk is newer than the
 * part's recorded source time, moving the loaded bodies or mesh into the existing part so the part
 * object stays in place. Adding or editing a link resets the recorded time, so the update that
 * follows reloads the file.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport;
using ValleTia.StationManagement.FileCommands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Diagnostics;

namespace ValleTia.FileCommands
{
  #region LinkedGeometryCommands
  static class LinkedGeometryCommandHandler
  {
    public static void Register()
    {
      RegisterCommand("LinkedGeometryAdd");
      RegisterCommand("LinkedGeometryDelete");
      RegisterCommand("LinkedGeometryEdit");
      RegisterCommand("LinkedGeometryUpdate");
    }

    /// <summary>
    /// The same two handlers serve all four commands and branch on e.Id.
    /// </summary>
    static void RegisterCommand(string id)
    {
      CommandBarButton btn = CommandBarButton.FromID(id);

      btn.UpdateCommandUI += new UpdateCommandUIEventHandler(btn_UpdateCommandUI);
      btn.ExecuteCommand += new ExecuteCommandEventHandler(btn_ExecuteCommand);
    }

    static void btn_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
    {
      object obj = Selection.SelectedObjects.SingleSelectedObject;
      Part part = obj as Part;
      GraphicComponentGroup group = obj as GraphicComponentGroup;
      Station station = obj as Station;

      switch (e.Id)
      {
        case "LinkedGeometryAdd":
          // Add is offered only for a part with no source yet; Delete and Edit need a part that
          // already has one.
          e.Enabled = part != null && string.IsNullOrEmpty(part.Source);
          break;
        case "LinkedGeometryDelete":
        case "LinkedGeometryEdit":
          e.Enabled = part != null && !string.IsNullOrEmpty(part.Source);
          break;
        case "LinkedGeometryUpdate":
          Type[] types = Selection.SelectedObjects.GetTypes();
          // Since && binds tighter than ||, this reads (selection types are exactly Part) or a
          // group is selected or a station is selected, so any number of selected parts qualifies.
          e.Enabled = types.Length == 1 && types[0] == typeof(Part) || group != null || station != null;
          break;
      }
    }

    static void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
    {
      switch (e.Id)
      {
        case "LinkedGeometryAdd":
          AddOrEditLinkedGeometry(false);
          break;
        case "LinkedGeometryDelete":
          DeleteLinkedGeometry();
          break;
        case "LinkedGeometryEdit":
          AddOrEditLinkedGeometry(true);
          break;
        case "LinkedGeometryUpdate":
          UpdateLinkedGeometry();
          break;
      }
    }


    /// <summary>
    /// Collects candidate parts, then reloads the stale ones and logs one summary line.
    /// </summary>
    static void UpdateLinkedGeometry()
    {
      object obj = Selection.SelectedObjects.SingleSelectedObject;
      GraphicComponentGroup group = obj as GraphicComponentGroup;
      Station station = obj as Station;
      List<Part> parts = new List<Part>();

      if (station != null)
      {
        AddPartsRec(station.GraphicComponents, parts);
      }
      else if (group != null)
      {
        // A group connected to a library is skipped entirely, matching how AddPartsRec skips
        // library components.
        if (group.Library == null)
        {
          AddPartsRec(group.GraphicComponents, parts);
        }
      }
      else
      {
        // Selected parts without a source, or whose HasGeometry is false, are ignored.
        foreach (object o in Selection.SelectedObjects)
        {
          Part part = o as Part;
          if (part != null && !string.IsNullOrEmpty(part.Source) && part.HasGeometry)
          {
            parts.Add(part);
          }
        }
      }

      string msgLogName = FileCommandsRes.UPDATE_LINKED_GEO + ": ";
      if (parts.Count == 0)
      {
        Logger.AddMessage(new LogMessage(msgLogName + FileCommandsRes.UPDATE_LINKED_GEO_NONEFOUND));
        return;
      }

      Cursor.Current = Cursors.WaitCursor;
      int nrUpdated = 0;
      int nrFailed = 0;
      foreach (Part part in parts)
      {
        string geoSource = part.Source;
        // A missing file is logged and skipped without counting as updated or failed, so it lands
        // in the middle count of the summary.
        if (!File.Exists(geoSource))
        {
          Logger.AddMessage(new LogMessage(msgLogName + FileCommandsRes.UPDATE_LINKED_GEO_FILENOTFOUND + " - " + geoSource));
          continue;
        }

        DateTime fileLastWrite = File.GetLastWriteTimeUtc(geoSource);
        DateTime sourceLastWrite = part.SourceDateTime;
        // Reloads only when the file's UTC write time is strictly later than the stored
        // SourceDateTime; an equal or older time counts as up to date.
        if (DateTime.Compare(fileLastWrite, sourceLastWrite) > 0)
        {
          Part newPart;
          try
          {
            newPart = Part.Load(geoSource);
          }
          catch (Exception ex)
          {
            ApplicationLogger.LogException(string.Format(FileCommandsRes.FailedToImport, geoSource), ex);
            nrFailed++;
            continue;
          }

          ReplacePartGeometry(part, newPart);
          // Storing the file's own time means a second update with no change on disk skips this
          // part.
          part.SourceDateTime = fileLastWrite;
          nrUpdated++;
          Logger.AddMessage(new LogMessage(msgLogName + geoSource));
        }
      }
      Cursor.Current = Cursors.Default;

      // Example: 5 parts, 2 updated, 1 failed gives the arguments 2, 2, 1; the middle value covers
      // parts that were up to date or whose file was missing.
      Logger.AddMessage(new LogMessage(string.Format(FileCommandsRes.UPDATE_LINKED_GEO_FINISHED, nrUpdated, parts.Count - nrUpdated - nrFailed, nrFailed)));
    }


    /// <summary>
    /// Empties the part's bodies and all three mesh levels, then refills them from newPart, so
    /// references to the part object stay valid.
    /// </summary>
    static void ReplacePartGeometry(Part part, Part newPart)
    {
      // ToArray snapshots the bodies so the loop can remove from part.Bodies while iterating.
      Body[] bodies = part.Bodies.ToArray();
      foreach (Body b in bodies)
        part.Bodies.Remove(b);

      DeleteMesh(part.Mesh[DetailLevels.Coarse]);
      DeleteMesh(part.Mesh[DetailLevels.Medium]);
      DeleteMesh(part.Mesh[DetailLevels.Fine]);

      // Rebuild runs after clearing so the mesh no longer shows the old geometry.
      part.Mesh.Rebuild();

      // When the loaded part has geometry its bodies are moved across, each detached from newPart
      // before being added to part; otherwise only mesh bodies are copied level by level.
      if (newPart.HasGeometry)
      {
        bodies = newPart.Bodies.ToArray();
        foreach (Body b in bodies)
        {
          newPart.Bodies.Remove(b);
          part.Bodies.Add(b);
        }
      }
      else
      {
        CopyMesh(part, newPart, DetailLevels.Coarse);
        CopyMesh(part, newPart, DetailLevels.Medium);
        CopyMesh(part, newPart, DetailLevels.Fine);

        part.Mesh.Rebuild();
        newPart.Mesh.Rebuild();
      }
    }

    /// <summary>
    /// Moves one detail level's mesh bodies. It does nothing if newPart has no mesh at that level
    /// and creates the target MeshPart when missing. The source list is cleared afterwards so the
    /// bodies end up in part only.
    /// </summary>
    static void CopyMesh(Part part, Part newPart, DetailLevels detailLevel)
    {
      if (newPart.Mesh[detailLevel] == null)
        return;

      if (part.Mesh[detailLevel] == null)
        part.Mesh[detailLevel] = new MeshPart();

      part.Mesh[detailLevel].Bodies.AddRange(newPart.Mesh[detailLevel].Bodies);
      newPart.Mesh[detailLevel].Bodies.Clear();
    }

    static void DeleteMesh(MeshPart meshPart)
    {
      if (meshPart != null)
        meshPart.Bodies.Clear();
    }

    /// <summary>
    /// Depth-first walk that skips any library-connected component, including its whole subtree,
    /// and recurses into groups. It keeps parts that have both a source and geometry.
    /// </summary>
    static void AddPartsRec(GraphicComponentCollection coll, List<Part> parts)
    {
      foreach (GraphicComponent component in coll)
      {
        if (component.Library != null)
          continue;

        GraphicComponentGroup group = component as GraphicComponentGroup;
        Part part = component as Part;

        if (group != null)
        {
          AddPartsRec(group.GraphicComponents, parts);
        }
        else if (part != null && !string.IsNullOrEmpty(part.Source) && part.HasGeometry)
        {
          parts.Add(part);
        }
      }
    }

    static void DeleteLinkedGeometry()
    {
      // Relies on the enable check having ensured a single part with a source is selected;
      // clearing Source unlinks it, and later updates ignore it.
      Part part = Selection.SelectedObjects.SingleSelectedObject as Part;
      part.Source = null;
    }

    static void AddOrEditLinkedGeometry(bool edit)
    {
      Part part = Selection.SelectedObjects.SingleSelectedObject as Part;
      ShellOpenFileDialog dialog = new ShellOpenFileDialog();
      dialog.DefaultExt = "sat";
      dialog.SetFilter(ImportGeometryCommandHandler.BuildFileFilter());
      // Edit opens in the current source's folder with that file preselected; Add opens in the
      // last-used geometry folder, falling back to the custom software document folder.
      if (edit)
      {
        dialog.InitialDirectory = Path.GetDirectoryName(part.Source);
        dialog.DefaultFileName = part.Source;
      }
      else
      {
        dialog.InitialDirectory = AppConfiguration.GetLastUsedPath("GeometryFiles", AppConfiguration.GetDocumentFolder(FolderType.CustomSoftware, true));
      }
      dialog.AddPlaces(AppConfiguration.GetDocumentFolders(FolderType.CustomSoftware, true).ToArray());
      dialog.AddPlaces(AppConfiguration.UserProjectDirectory);
      if (dialog.ShowDialog() == DialogResult.OK)
      {
        part.Source = dialog.FileName;
        // A 1900 timestamp is older than any real file time, so the comparison in
        // UpdateLinkedGeometry reloads the new file.
        part.SourceDateTime = new DateTime(1900, 1, 1);
        AppConfiguration.SetLastUsedPath("GeometryFiles", Path.GetDirectoryName(dialog.FileName));
        // The update reads the same selection, so this part is reloaded if it has geometry and its
        // file exists.
        UpdateLinkedGeometry();
      }
    }
  }
  #endregion
}
