namespace ValleTia.StationManagement.LibraryManager
{
  partial class FileSystemDocumentProviderUi
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileSystemDocumentProviderUi));
      this.label1 = new System.Windows.Forms.Label();
      this.textBoxName = new System.Windows.Forms.TextBox();
      this.label2 = new System.Windows.Forms.Label();
      this.textBoxDir = new System.Windows.Forms.TextBox();
      this.label3 = new System.Windows.Forms.Label();
      this.button1 = new System.Windows.Forms.Button();
      this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
      this.checkBoxSearch = new System.Windows.Forms.CheckBox();
      this.radioButtonMenus = new System.Windows.Forms.RadioButton();
      this.radioButtonFlat = new System.Windows.Forms.RadioButton();
      this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
      this.checkBoxGallery = new System.Windows.Forms.CheckBox();
      this.comboBoxMenu = new System.Windows.Forms.ComboBox();
      this.label5 = new System.Windows.Forms.Label();
      this.checkBoxCache = new System.Windows.Forms.CheckBox();
      this.textBoxCacheDir = new System.Windows.Forms.TextBox();
      this.buttonBrowseCache = new System.Windows.Forms.Button();
      this.labelCacheDir = new System.Windows.Forms.Label();
      this.labelStyle = new System.Windows.Forms.Label();
      this.comboBoxFilter = new System.Windows.Forms.ComboBox();
      this.checkBoxPackageInstallSource = new System.Windows.Forms.CheckBox();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
      this.flowLayoutPanel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // textBoxName
      // 
      resources.ApplyResources(this.textBoxName, "textBoxName");
      this.textBoxName.Name = "textBoxName";
      this.textBoxName.TextChanged += new System.EventHandler(this.textBoxName_TextChanged);
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // textBoxDir
      // 
      resources.ApplyResources(this.textBoxDir, "textBoxDir");
      this.textBoxDir.Name = "textBoxDir";
      this.textBoxDir.TextChanged += new System.EventHandler(this.textBoxDir_TextChanged);
      // 
      // label3
      // 
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      // 
      // button1
      // 
      resources.ApplyResources(this.button1, "button1");
      this.button1.Name = "button1";
      this.button1.UseVisualStyleBackColor = true;
      this.button1.Click += new System.EventHandler(this.button1_Click);
      // 
      // errorProvider
      // 
      this.errorProvider.ContainerControl = this;
      // 
      // checkBoxSearch
      // 
      resources.ApplyResources(this.checkBoxSearch, "checkBoxSearch");
      this.checkBoxSearch.Name = "checkBoxSearch";
      this.checkBoxSearch.UseVisualStyleBackColor = true;
      // 
      // radioButtonMenus
      // 
      resources.ApplyResources(this.radioButtonMenus, "radioButtonMenus");
      this.radioButtonMenus.Name = "radioButtonMenus";
      this.radioButtonMenus.TabStop = true;
      this.radioButtonMenus.UseVisualStyleBackColor = true;
      // 
      // radioButtonFlat
      // 
      resources.ApplyResources(this.radioButtonFlat, "radioButtonFlat");
      this.radioButtonFlat.Name = "radioButtonFlat";
      this.radioButtonFlat.TabStop = true;
      this.radioButtonFlat.UseVisualStyleBackColor = true;
      // 
      // flowLayoutPanel1
      // 
      resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
      this.flowLayoutPanel1.Controls.Add(this.checkBoxGallery);
      this.flowLayoutPanel1.Controls.Add(this.comboBoxMenu);
      this.flowLayoutPanel1.Controls.Add(this.label5);
      this.flowLayoutPanel1.Name = "flowLayoutPanel1";
      // 
      // checkBoxGallery
      // 
      resources.ApplyResources(this.checkBoxGallery, "checkBoxGallery");
      this.checkBoxGallery.Name = "checkBoxGallery";
      this.checkBoxGallery.UseVisualStyleBackColor = true;
      this.checkBoxGallery.CheckedChanged += new System.EventHandler(this.checkBoxGallery_CheckedChanged);
      // 
      // comboBoxMenu
      // 
      this.comboBoxMenu.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxMenu.FormattingEnabled = true;
      resources.ApplyResources(this.comboBoxMenu, "comboBoxMenu");
      this.comboBoxMenu.Name = "comboBoxMenu";
      // 
      // label5
      // 
      resources.ApplyResources(this.label5, "label5");
      this.label5.Name = "label5";
      // 
      // checkBoxCache
      // 
      resources.ApplyResources(this.checkBoxCache, "checkBoxCache");
      this.checkBoxCache.Name = "checkBoxCache";
      this.checkBoxCache.UseVisualStyleBackColor = true;
      this.checkBoxCache.CheckedChanged += new System.EventHandler(this.checkBoxCache_CheckedChanged);
      // 
      // textBoxCacheDir
      // 
      resources.ApplyResources(this.textBoxCacheDir, "textBoxCacheDir");
      this.textBoxCacheDir.Name = "textBoxCacheDir";
      this.textBoxCacheDir.TextChanged += new System.EventHandler(this.textBoxCacheDir_TextChanged);
      // 
      // buttonBrowseCache
      // 
      resources.ApplyResources(this.buttonBrowseCache, "buttonBrowseCache");
      this.buttonBrowseCache.Name = "buttonBrowseCache";
      this.buttonBrowseCache.UseVisualStyleBackColor = true;
      this.buttonBrowseCache.Click += new System.EventHandler(this.buttonBrowseCache_Click);
      // 
      // labelCacheDir
      // 
      resources.ApplyResources(this.labelCacheDir, "labelCacheDir");
      this.labelCacheDir.Name = "labelCacheDir";
      // 
      // labelStyle
      // 
      resources.ApplyResources(this.labelStyle, "labelStyle");
      this.labelStyle.Name = "labelStyle";
      // 
      // comboBoxFilter
      // 
      resources.ApplyResources(this.comboBoxFilter, "comboBoxFilter");
      this.comboBoxFilter.FormattingEnabled = true;
      this.comboBoxFilter.Name = "comboBoxFilter";
      this.comboBoxFilter.TextChanged += new System.EventHandler(this.comboBoxFilter_TextChanged);
      // 
      // checkBoxPackageInstallSource
      // 
      resources.ApplyResources(this.checkBoxPackageInstallSource, "checkBoxPackageInstallSource");
      this.checkBoxPackageInstallSource.Name = "checkBoxPackageInstallSource";
      this.checkBoxPackageInstallSource.UseVisualStyleBackColor = true;
      this.checkBoxPackageInstallSource.CheckedChanged += new System.EventHandler(this.checkBoxPackageInstallSource_CheckedChanged);
      // 
      // FileSystemDocumentProviderUi
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.checkBoxPackageInstallSource);
      this.Controls.Add(this.comboBoxFilter);
      this.Controls.Add(this.labelStyle);
      this.Controls.Add(this.radioButtonFlat);
      this.Controls.Add(this.radioButtonMenus);
      this.Controls.Add(this.labelCacheDir);
      this.Controls.Add(this.buttonBrowseCache);
      this.Controls.Add(this.textBoxCacheDir);
      this.Controls.Add(this.checkBoxCache);
      this.Controls.Add(this.flowLayoutPanel1);
      this.Controls.Add(this.checkBoxSearch);
      this.Controls.Add(this.button1);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.textBoxDir);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.textBoxName);
      this.Controls.Add(this.label1);
      this.Name = "FileSystemDocumentProviderUi";
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
      this.flowLayoutPanel1.ResumeLayout(false);
      this.flowLayoutPanel1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.TextBox textBoxName;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.TextBox textBoxDir;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Button button1;
    private System.Windows.Forms.ErrorProvider errorProvider;
    private System.Windows.Forms.CheckBox checkBoxSearch;
    private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    private System.Windows.Forms.RadioButton radioButtonMenus;
    private System.Windows.Forms.RadioButton radioButtonFlat;
    private System.Windows.Forms.Label labelCacheDir;
    private System.Windows.Forms.Button buttonBrowseCache;
    private System.Windows.Forms.TextBox textBoxCacheDir;
    private System.Windows.Forms.CheckBox checkBoxCache;
    private System.Windows.Forms.ComboBox comboBoxMenu;
    private System.Windows.Forms.Label labelStyle;
    private System.Windows.Forms.CheckBox checkBoxGallery;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.ComboBox comboBoxFilter;
    private System.Windows.Forms.CheckBox checkBoxPackageInstallSource;
  }
}
