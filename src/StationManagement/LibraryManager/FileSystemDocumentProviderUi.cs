/*
 * Edits the settings of a file-system document provider as a dialog page: the constructor copies
 * the provider's values into the controls, and Apply writes them back into the same provider.
 * Edits to the name, directory, cache directory or filter text run ValidateInput, which sets
 * CanApply so a host can enable its Apply button. Change handlers keep dependent controls in step:
 * caching is offered only for network directories, the style options follow the gallery box, and
 * marking the provider a package install source clears and locks the cache, gallery and search
 * options.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using ABB.Robotics.RobotStudio.Documents;
using ABB.Robotics.RobotStudio.Environment;

using ValleTia.GUISupport;

namespace ValleTia.StationManagement.LibraryManager
{
  public partial class FileSystemDocumentProviderUi : System.Windows.Forms.UserControl, ValleTia.GUISupport.IDialogPage
  {
    /// <summary>
    /// Backing value for CanApply; it only changes when validation runs, which the constructor
    /// triggers whenever it gives a text box a different value.
    /// </summary>
    bool _canApply;
    /// <summary>
    /// The provider being edited; Apply writes straight into it, so there is no separate copy to
    /// commit or discard.
    /// </summary>
    FileSystemDocumentProvider _provider; 

    public FileSystemDocumentProviderUi(DocumentProvider provider)
    {
      InitializeComponent();

      // The combo box holds the popup objects themselves, and Apply stores the selected one's Id.
      var menu = CommandBarPopup.FromID("MenuComponents");
      comboBoxMenu.Items.Add(menu);
      menu = CommandBarPopup.FromID("MenuGeometry");
      comboBoxMenu.Items.Add(menu);

      comboBoxFilter.Items.Clear();
      comboBoxFilter.Items.Add("*.rslib;*.rsxml");
      // Every extension the graphic converter reports becomes a wildcard, e.g. ".x" and ".y" give
      // "*.x;*.y"; with no extensions only the first entry is offered.
      string extFilter = string.Join(";", RobotStudio.API.Internal.ApiServices.GraphicConverter.GetExtensions().Select(ext => "*" + ext).ToArray());
      if (!string.IsNullOrEmpty(extFilter))
        comboBoxFilter.Items.Add(extFilter);
      _provider = provider as FileSystemDocumentProvider;
      textBoxName.Text = _provider.DisplayName;
      textBoxDir.Text = _provider.Url;
      comboBoxFilter.Text = _provider.Filter;
      comboBoxMenu.SelectedItem = CommandBarPopup.FromID(_provider.GalleryMenu);
      // GalleryStyle maps onto one check box and two radios: None leaves all three off, while
      // Menus or Flat checks the box and the matching radio.
      checkBoxGallery.Checked = _provider.GalleryStyle != GalleryStyle.None;
      radioButtonMenus.Checked = _provider.GalleryStyle == GalleryStyle.Menus;
      radioButtonFlat.Checked = _provider.GalleryStyle == GalleryStyle.Flat;
      checkBoxSearch.Checked = _provider.IncludeInSearch;
      // Setting this fires checkBoxCache_CheckedChanged while the cache text box may still be
      // empty, so a default path can be filled in; the next line then replaces it with the stored
      // directory.
      checkBoxCache.Checked = !string.IsNullOrEmpty(_provider.LocalDirectory);
      textBoxCacheDir.Text = _provider.LocalDirectory;
      // Assigned last because its handler, when checked, overrides the cache, gallery, search and
      // filter values loaded above.
      checkBoxPackageInstallSource.Checked = _provider.IsPackageInstallSource;

      // Moves the name box right if the label's resource text makes the label wider than the
      // layout allows.
      if (textBoxName.Left < label1.Right)
        textBoxName.Left = label1.Right;
    }

    public event EventHandler Activated;

    public bool Apply()
    {
      _provider.DisplayName = textBoxName.Text.Trim();
      // The whitespace is trimmed before the separator, so "C:\lib\ " is stored as "C:\lib".
      _provider.Url = textBoxDir.Text.Trim().TrimEnd(System.IO.Path.DirectorySeparatorChar);
      _provider.Filter = comboBoxFilter.Text.Trim();
      CommandBarPopup menu = comboBoxMenu.SelectedItem as CommandBarPopup;
      // No selection stores an empty menu ID.
      _provider.GalleryMenu = menu == null ? string.Empty : menu.Id;
      // With the gallery checked and neither radio set, Flat is stored.
      _provider.GalleryStyle = checkBoxGallery.Checked ?  (radioButtonMenus.Checked ? GalleryStyle.Menus : GalleryStyle.Flat) : GalleryStyle.None;
      _provider.IncludeInSearch = checkBoxSearch.Checked;
      // An unchecked cache stores an empty local directory, which the constructor reads back as
      // caching off.
      _provider.LocalDirectory = checkBoxCache.Checked ? textBoxCacheDir.Text.Trim() : string.Empty;
      _provider.IsPackageInstallSource = checkBoxPackageInstallSource.Checked;
      // Always succeeds; the input has already been checked through CanApply.
      return true;
    }

    public bool CanApply
    {
      get
      {
        return _canApply;
      }
      internal set
      {
        // Raising the event only on an actual change stops repeated validation with the same
        // result from notifying the host again.
        if (value != _canApply)
        {
          _canApply = value;
          if (CanApplyChanged != null)
            CanApplyChanged(this, EventArgs.Empty);
        }
      }
    }

    public event EventHandler CanApplyChanged;

    public string Caption
    {
      get
      {
        return Resources.FileSystem;
      }
    }

    public System.Drawing.Bitmap Icon
    {
      get
      {
        return null;
      }
    }

    void ValidateInput()
    {
      // Every check runs even after one fails, so all error icons show at once; empty fields block
      // Apply without an icon.
      bool enableApply = true;
      errorProvider.Clear();
      if (string.IsNullOrEmpty(textBoxName.Text.Trim()))
        enableApply = false;
      if (string.IsNullOrEmpty(textBoxDir.Text.Trim()))
        enableApply = false;
      else if (!System.IO.Directory.Exists(textBoxDir.Text))
      {
        enableApply = false;
        errorProvider.SetError(textBoxDir, Resources.DirectoryNotFound);
      }
      // The cache path is only checked while caching is on, and it must not be a network path.
      if (checkBoxCache.Checked)
      {
        if (string.IsNullOrEmpty(textBoxCacheDir.Text.Trim()))
          enableApply = false;
        else if (RobotStudio.API.Internal.FileServices.IsNetworkPath(textBoxCacheDir.Text.Trim()))
        {
          enableApply = false;
          errorProvider.SetError(textBoxCacheDir, Resources.CacheDirLocal);
        }
      }
      // Only characters invalid in a path are rejected, so wildcards and ";" separators pass.
      if (comboBoxFilter.Text.IndexOfAny(System.IO.Path.GetInvalidPathChars()) != -1)
      {
        enableApply = false;
        errorProvider.SetError(comboBoxFilter, Resources.InvalidFilter);
      }
      CanApply = enableApply;
    }

    void control_Changed(object sender, EventArgs e)
    {
      ValidateInput();
    }

    private void button1_Click(object sender, EventArgs e)
    {
      ShellFolderBrowser fb = new ShellFolderBrowser();
      fb.SelectedPath = textBoxDir.Text;
      if (fb.ShowDialog(this) == DialogResult.OK)
      {
        textBoxDir.Text = fb.SelectedPath;
      }
    }

    private void checkBoxLibrary_CheckedChanged(object sender, EventArgs e)
    {
      this.radioButtonMenus.Enabled = this.radioButtonFlat.Enabled = checkBoxGallery.Checked;
    }

    private void buttonBrowseCache_Click(object sender, EventArgs e)
    {
      ShellFolderBrowser fb = new ShellFolderBrowser();
      fb.SelectedPath = textBoxCacheDir.Text;
      // A network folder picked here is ignored and the text is left unchanged.
      if (fb.ShowDialog(this) == DialogResult.OK && !RobotStudio.API.Internal.FileServices.IsNetworkPath(fb.SelectedPath))
      {
        textBoxCacheDir.Text = fb.SelectedPath;
      }
    }

    private void textBoxDir_TextChanged(object sender, EventArgs e)
    {
      // For a local directory the cache is unchecked and disabled, so Apply will store an empty
      // local directory.
      if (RobotStudio.API.Internal.FileServices.IsNetworkPath(textBoxDir.Text))
        checkBoxCache.Enabled = true;
      else
      {
        checkBoxCache.Checked = false;
        checkBoxCache.Enabled = false;
      }
      ValidateInput();
    }

    private void checkBoxCache_CheckedChanged(object sender, EventArgs e)
    {
      this.labelCacheDir.Enabled = this.textBoxCacheDir.Enabled = this.buttonBrowseCache.Enabled = checkBoxCache.Checked;
      // Filled only when empty, so a custom path survives toggling; the name "Parts" gives
      // LibraryCache\Parts under the user's RobotStudio directory.
      if (string.IsNullOrEmpty(textBoxCacheDir.Text))
        textBoxCacheDir.Text = System.IO.Path.Combine(AppConfiguration.UserRobotStudioDirectory, "LibraryCache", textBoxName.Text);
    }

    private void textBoxName_TextChanged(object sender, EventArgs e)
    {
      // Only a path still under the default LibraryCache folder follows name edits; a custom cache
      // path is left alone.
      if (checkBoxCache.Checked && textBoxCacheDir.Text.StartsWith(System.IO.Path.Combine(AppConfiguration.UserRobotStudioDirectory, "LibraryCache"), StringComparison.InvariantCultureIgnoreCase))
        textBoxCacheDir.Text = System.IO.Path.Combine(AppConfiguration.UserRobotStudioDirectory, "LibraryCache", textBoxName.Text);
      ValidateInput();
    }

    private void checkBoxGallery_CheckedChanged(object sender, EventArgs e)
    {
      this.labelStyle.Enabled = this.radioButtonFlat.Enabled = this.radioButtonMenus.Enabled = checkBoxGallery.Checked;
      if(checkBoxGallery.Checked && RobotStudio.API.Internal.FileServices.IsNetworkPath(textBoxDir.Text.Trim()))
      {
        // Answering No unchecks the box, which re-enters this handler with Checked false and only
        // disables the style controls.
        if (MessageBox.Show(this, Resources.RemoteGalleryWarning, "", MessageBoxButtons.YesNo) == DialogResult.No)
          checkBoxGallery.Checked = false;
      }
    }

    private void textBoxCacheDir_TextChanged(object sender, EventArgs e)
    {
      ValidateInput();
    }

    private void comboBoxFilter_TextChanged(object sender, EventArgs e)
    {
      ValidateInput();
    }

    private void checkBoxPackageInstallSource_CheckedChanged(object sender, EventArgs e)
    {
      if (checkBoxPackageInstallSource.Checked)
      {
        // Values are cleared, not just disabled, so Apply stores no cache, no gallery and no
        // search; unchecking re-enables the controls but restores none of these values.
        this.checkBoxCache.Checked = false;
        checkBoxCache.Enabled = this.labelCacheDir.Enabled = this.textBoxCacheDir.Enabled = this.buttonBrowseCache.Enabled = false;
        this.checkBoxGallery.Checked = false;
        checkBoxGallery.Enabled = this.label5.Enabled = this.comboBoxMenu.Enabled = false;
        this.checkBoxSearch.Checked = false;
        this.checkBoxSearch.Enabled = false;
        this.comboBoxFilter.Enabled = false;
        this.comboBoxFilter.Text = "*.rspak";
      }
      else
      {
        this.checkBoxCache.Enabled = this.labelCacheDir.Enabled = this.textBoxCacheDir.Enabled = this.buttonBrowseCache.Enabled = true;
        this.checkBoxGallery.Enabled = this.label5.Enabled = this.comboBoxMenu.Enabled = true;
        this.checkBoxSearch.Enabled = true;
        this.comboBoxFilter.Enabled = true;
      }
    }

  }
}
