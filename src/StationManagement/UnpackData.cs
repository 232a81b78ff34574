using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using RobotStudio.API.Internal;
using RobotStudio.API.Persistence;

namespace ValleTia.StationManagement
{
	/// <summary>
	/// Structure that holds all data that is created when unpacking
	/// </summary>
	public class UnpackData : IUnpackData
	{
		/// <summary>
		/// Path containing unpacked data. Data located in this directory should be deleted.
		/// </summary>
		public string TempUnpackPath;

		/// <summary>
		/// Filename of the station file that is to be loaded. This file is in the the unpacked data.
		/// </summary>
		public string StationFileName;

		/// <summary>
		/// Indicates if this is the new (SWF 5.12+) stationpack format or the old one
		/// </summary>
		public bool NewFormat;

		/// <summary>
		/// When opening stations that reference a library the policy dictates how the
		/// referenced libraries should be imported
		/// </summary>
		public LibraryLoadPolicy LibraryPolicy;

		/// <summary>
		/// Clears the temporary path if it exists
		/// </summary>
		public void ClearTemp()
		{
			// Any failure during deletion is swallowed, so cleanup never throws to the caller.
			try
			{
				if (TempUnpackPath != null && Directory.Exists(TempUnpackPath))
				{
					// The path is cleared only after a successful delete, so a failed delete
					// leaves it set and a later call can retry.
					FileServices.DeleteDirectory(TempUnpackPath, true);
					TempUnpackPath = null;
				}
			}
			catch
			{ }
		}

		/// <summary>
		/// Indicates if there are any libs in packaged station
		/// </summary>
		public bool HasLibs()
		{
			// TempUnpackPath must be set; ClearTemp sets it to null, so call this before cleaning
			// up. The folder is "Libraries" in the new format and "Library" in the old one.
			var libraryDir = Path.Combine(TempUnpackPath, NewFormat ? "Libraries" : "Library");
			// Only files directly in the folder count; subfolders are not searched.
			return Directory.Exists(libraryDir) && Directory.GetFiles(libraryDir).Length > 0;
		}

		/// <summary>
		/// List of systems referenced by this station
		/// </summary>
		public List<UnpackSystemData> Systems = new List<UnpackSystemData>();
	}

	/// <summary>
	/// Represents a single system in a pack&go
	/// </summary>
	public class UnpackSystemData
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="systemName">Name of the original system</param>
		/// <param name="backupName">Name of existing robotware</param>
		/// <param name="originalRobotWare">Robotware that system was created with</param>
		/// <param name="externalOptions">External options that the system uses</param>
		public UnpackSystemData(string systemName, string backupName, UnpackMediaData originalRobotWare, List<UnpackMediaData> externalOptions)
		{
			SystemName = systemName;
			OriginalRobotWare = originalRobotWare;
			BackupName = backupName;
			// Restoring the backup is the default; callers may turn it off.
			RestoreBackup = true;
			// The wrapper is a read-only view over the caller's list, so later changes to that
			// list still show through.
			ExternalOptions = new System.Collections.ObjectModel.ReadOnlyCollection<UnpackMediaData>(externalOptions);
		}

		/// <summary>
		/// Name of the original system
		/// </summary>
		public string SystemName { get; }

		/// <summary>
		/// The name of the body of the robotware that is to be restored
		/// </summary>
		public string BackupName { get; }

		/// <summary>
		/// Robotware that system was created with
		/// </summary>
		public UnpackMediaData OriginalRobotWare { get; }

		/// <summary>
		/// External options that the system uses
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<UnpackMediaData>
			ExternalOptions { get; }

		/// <summary>
		/// Robotware to use when creating the new system
		/// </summary>
		public RobotStudio.Services.Systems.RobotWareInfo SelectedRobotWare
		{
			get; set;
		}

		/// <summary>
		/// Restore backup if possible
		/// </summary>
		public bool RestoreBackup
		{
			get; set;
		}
	}

	/// <summary>
	/// Represents a robotware (or possible option) on disk in the import structure
	/// </summary>
	public class UnpackMediaData
	{
		/// <summary>
		/// Path to media (directory)
		/// </summary>
		public string Path;

		/// <summary>
		/// Version of media
		/// </summary>
		public Version version;

		/// <summary>
		/// Name of the media
		/// </summary>
		public string Name;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="path">Path</param>
		public UnpackMediaData(string path)
		{
			Path = path;
			Name = System.IO.Path.GetFileName(path);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="path">Path for the media. Should be an existing directory.</param>
		/// <param name="name">Name of the media. Usually the same ad the directory.</param>
		public UnpackMediaData(string path, string name)
		{
			Path = path;
			Name = name;
			if (Name.StartsWith("RobotWare", StringComparison.OrdinalIgnoreCase))
			{
				// "RobotWare" is 9 characters. Stripping it plus leading '_' or ' ' turns
				// "RobotWare_6.12.2" into "6.12.2".
				Name = Name.Substring(9).TrimStart('_', ' ');
			}

			int[] numbers = Name.Split(new[] { ' ', '_', '.' })
				.Select(s =>
				{
					int n;
					return int.TryParse(s, out n) ? n : -1;
				})
				.Where(n => n != -1)
				.ToArray();

			if (numbers.Length > 1)
			{
				// With four or more numbers, the larger of the third and fourth becomes the build
				// part and the smaller the revision: [6, 12, 2, 1] gives 6.12.2.1. With three
				// numbers, [6, 12, 3] gives 6.12.3.0.
				int build = numbers.Length > 3 ? Math.Max(numbers[2], numbers[3]) : (numbers.Length > 2 ? numbers[2] : 0);
				int revision = numbers.Length > 3 ? Math.Min(numbers[2], numbers[3]) : 0;
				version = new Version(numbers[0], numbers[1], build, revision);
			}
			else
			{
				// With fewer than two numbers the version is 0.0.
				version = new Version();
			}
		}

		/// <summary>
		/// Human readable representation of this media
		/// </summary>
		/// <returns>Name of media</returns>
		public override string ToString()
		{
			return Name;
		}
	}
}
