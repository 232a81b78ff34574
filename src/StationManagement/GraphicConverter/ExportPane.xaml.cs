/*
 * Tool window content that exports the selected object's geometry. Construction binds the single
 * selected project object and lists each converter able to export it. Choosing a format swaps in
 * the options panel registered for that format's default extension, and stores the panel in
 * _currentOptionsControl. Export asks for a writable file name, shows a progress dialog and runs
 * the export with the panel's settings. When the converter supports cancelling, a background loop
 * watches the dialog for a cancel request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ValleTia.GUISupport;
using ValleTia.StationManagement.FileCommands;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;

namespace ValleTia.StationManagement.GraphicConverter
{
	/// <summary>
	/// Interaction logic for ExportPane.xaml
	/// </summary>
	public partial class ExportPane : UserControl
	{
		public ExportPane()
		{
			this.InitializeComponent();
			this.BindSelection();
		}

		private ProjectObject _boundObject;


		internal ProjectObject BoundObject
		{
			get
			{
				return _boundObject;
			}
		}
		private static Dictionary<string, Func<IOptionsControl>> _optionsControls;
		internal static Dictionary<string, Func<IOptionsControl>> OptionsControls
		{
			get
			{
				// The table is created on first use, so registration can happen before any pane
				// exists.
				if (_optionsControls == null)
				{
					_optionsControls = new Dictionary<string, Func<IOptionsControl>>();
				}
				return _optionsControls;
			}
		}

		private void BindSelection()
		{
			_boundObject = ABB.Robotics.RobotStudio.Selection.SelectedObjects.SingleSelectedObject as ABB.Robotics.RobotStudio.ProjectObject;

			//Clear previous selection
			this.FileFormat.Items.Clear();
			this.FileFormat.SelectedIndex = -1;

			if (_boundObject != null)
			{
				foreach (ABB.Robotics.RobotStudio.Stations.GraphicConverter conv in ApiServices.GraphicConverter.GetConverters().Where(c => c.SupportsExport && c.CanExport(_boundObject)))
				{
					this.FileFormat.Items.Add(new FileFormatItem()
					{
						Caption = conv.DisplayName,
						Filter = conv.GetExportFilter(_boundObject),
						DefaultExt = conv.GetExportExtensions(_boundObject).FirstOrDefault()
					});

				}
				if (this.FileFormat.Items.Count > 0)
				{
					// Selecting the first format raises FileFormat_SelectionChanged, which loads
					// its options panel.
					this.FileFormat.SelectedIndex = 0;
				}
			}
		}

		private void FileFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.Options.Children.Count > 0)
			{
				this.Options.Children.Clear();
			}
			// The reset keeps Export from using settings from the previously chosen format.
			_currentOptionsControl = null;

			if (this.FileFormat.SelectedIndex == -1)
			{
				return;
			}

			FileFormatItem item = (FileFormatItem)this.FileFormat.SelectedItem;
			Func<IOptionsControl> optionCtrlCreator;
			// A format with no registered factory gets no panel.
			if (OptionsControls.TryGetValue(item.DefaultExt, out optionCtrlCreator))
			{
				IOptionsControl ctrl = optionCtrlCreator();

				this.Options.Children.Add(ctrl as UserControl);
				_currentOptionsControl = ctrl;
				// This lets the panel fit its defaults to the object, as the COLLADA panel does
				// for hidden objects.
				ctrl.AdjustSettings(this.BoundObject);
			}
		}

		private IOptionsControl _currentOptionsControl;

		private async void Export_Click(object sender, RoutedEventArgs e)
		{
			CancellationTokenSource cts = null;
			ProgressDialog progressDlg = null;
			GraphicExportSettings settings = null;
			// Settings stay null when the chosen format has no panel, and Export then receives null.
			if (_currentOptionsControl != null)
			{
				settings = _currentOptionsControl.GetSettings();
			}

			//Get filename
			FileFormatItem item = (FileFormatItem)this.FileFormat.SelectedItem;//The filter

			ShellSaveFileDialog dialog = new ShellSaveFileDialog();
			dialog.SetFilter(item.Filter);
			dialog.DefaultExt = item.DefaultExt;
			dialog.DefaultFileName = FileServices.FixFileName(_boundObject.Name, "");
			dialog.InitialDirectory = AppConfiguration.GetLastUsedPath("GeometryFiles", AppConfiguration.GetDocumentFolder(FolderType.StationSubDirectory, true));
			dialog.AddPlaces(AppConfiguration.GetDocumentFolders(FolderType.StationSubDirectory, true).ToArray());
			dialog.AddPlaces(AppConfiguration.UserProjectDirectory);
			// The dialog reopens until the name is new, or names an existing file that is not
			// read-only and is writable; Cancel leaves without exporting.
			while (true)
			{
				if (dialog.ShowDialog(UIEnvironment.MainWindow) == System.Windows.Forms.DialogResult.Cancel)
				{
					return;
				}

				if (!File.Exists(dialog.FileName) ||
					(!File.GetAttributes(dialog.FileName).HasFlag(FileAttributes.ReadOnly) &&
					FileServices.CheckWriteAccess(dialog.FileName)))
				{
					break;
				}
				else
				{
					ShellTaskDialog.ShowErrorMessage(FileCommandsRes.SAVE_FILE_ERROR_FILE_EXIST_AND_READ_ONLY);

				}
			}
			string filename = dialog.FileName;
			progressDlg = await ProgressDialog.ShowThreaded(UIEnvironment.MainWindow);
			cts = new CancellationTokenSource();
			try
			{
				progressDlg.SetState(Resource.ExportingGeometry);
				progressDlg.SupportsProgress = false;

				// The converter is looked up again from the chosen file name, only to check cancel
				// support.
				ABB.Robotics.RobotStudio.Stations.GraphicConverter converter = ApiServices.GraphicConverter.GetConverter(filename, false, true);
				if (converter != null && converter.SupportsCancel())
				{
					converter.SetCancellationToken(cts.Token);
					progressDlg.SupportsCancel = true;
					// The loop checks every 500 ms and ends on a user cancel or once the token is
					// cancelled, which the finally block does after the export.
					Task.Run(async () =>
					{
						var token = cts.Token;
						while (true)
						{
							if (progressDlg.CancelRequested)
							{
								cts.Cancel();
								break;
							}
							if (token.IsCancellationRequested)
							{
								break;
							}
							await Task.Delay(500);
						}
					});
				}
				else
				{
					// A null cts marks the export as not cancellable, so the success message is
					// always logged.
					cts = null;
				}

				UsageLogger.Log("ExportGeometry", Path.GetExtension(filename));

				// The call is not awaited, so the export runs to completion on this thread before
				// the next line.
				ApiServices.GraphicConverter.Export(_boundObject, filename, settings);



				// The folder is remembered even when the export was cancelled.
				AppConfiguration.SetLastUsedPath("GeometryFiles", Path.GetDirectoryName(filename));
				if (cts == null || !cts.IsCancellationRequested)
				{
					string objectName = _boundObject.Name;
					if (_boundObject is Station)
					{
						objectName = Resource.Station;
					}
					Logger.AddMessage(string.Format(Resource.ExportedForrmat, objectName));
				}

			}
			catch (Exception ex)
			{
				ApplicationLogger.LogException(ex);
			}
			finally
			{
				// Cancelling here also ends the polling loop once the export has finished.
				if (cts != null)
				{
					cts.Cancel();
				}
				progressDlg.Close();
			}
		}
	}
}
