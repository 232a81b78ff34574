using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Documents;

namespace ValleTia.StationManagement.LibraryManager
{
    public class OnlineDocumentProviderUi : UserControl, ValleTia.GUISupport.IDialogPage
    {
        bool _canApply;

        OnlineDocumentProvider _provider;

        private IContainer components;
        private Label label1;
        private TextBox textBoxName;
        private Label label3;
        private ErrorProvider errorProvider;
        private CheckBox checkBoxSearch;
        private FlowLayoutPanel flowLayoutPanel1;
        private RadioButton radioButtonMenus;
        private RadioButton radioButtonFlat;
        private ComboBox comboBoxMenu;
        private Label labelStyle;
        private CheckBox checkBoxGallery;
        private Label label5;
        private ComboBox comboBoxFilter;
        private TextBox textBoxUrl;
        private Label label2;

        public OnlineDocumentProviderUi(DocumentProvider provider)
        {
            InitializeComponent();

            CommandBarPopup menu;
            menu = CommandBarPopup.FromID("MenuComponents");
            comboBoxMenu.Items.Add(menu);

            menu = CommandBarPopup.FromID("MenuGeometry");
            comboBoxMenu.Items.Add(menu);

            _provider = provider as OnlineDocumentProvider;

            textBoxName.Text = _provider.DisplayName;
            textBoxUrl.Text = _provider.Url;
            comboBoxFilter.Text = _provider.Filter;
            comboBoxMenu.SelectedItem = CommandBarPopup.FromID(_provider.GalleryMenu);
            checkBoxGallery.Checked = _provider.GalleryStyle != GalleryStyle.None;
            radioButtonMenus.Checked = _provider.GalleryStyle == GalleryStyle.Studio;
            radioButtonFlat.Checked = _provider.GalleryStyle == GalleryStyle.Flat;
            checkBoxGallery_CheckedChanged(checkBoxGallery, EventArgs.Empty);
            checkBoxSearch.Checked = _provider.IncludeInSearch;

            if (textBoxName.Left < label1.Right)
            {
                textBoxName.Left = label1.Right;
            }
        }

        public event EventHandler Activated;

        public bool Apply()
        {
            _provider.DisplayName = textBoxName.Text.Trim();
            _provider.Url = textBoxUrl.Text.Trim();
            _provider.Filter = comboBoxFilter.Text.Trim();
            CommandBarPopup item = comboBoxMenu.SelectedItem as CommandBarPopup;
            _provider.GalleryMenu = item != null ? item.Id : String.Empty;
            _provider.GalleryStyle = checkBoxGallery.Checked ?
                (radioButtonMenus.Checked ? GalleryStyle.Studio : GalleryStyle.Flat) : GalleryStyle.None;
            _provider.IncludeInSearch = checkBoxSearch.Checked;

            return true;
        }

        public bool CanApply
        {
            get { return _canApply; }
            internal set
            {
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
            get { return Resources.Online; }
        }

        public Bitmap Icon
        {
            get { return null; }
        }

        #region Widget handlers
        private void ValidateInput()
        {
            bool ok = true;
            errorProvider.Clear();

            if (string.IsNullOrEmpty(textBoxName.Text.Trim()))
            {
                ok = false;
            }

            if (string.IsNullOrEmpty(textBoxUrl.Text.Trim()))
            {
                ok = false;
            }

            if (comboBoxFilter.Text.IndexOfAny(Path.GetInvalidPathChars()) != -1)
            {
                ok = false;
                errorProvider.SetError(comboBoxFilter, Resources.InvalidFilter);
            }

            CanApply = ok;
        }

        private void textBoxName_TextChanged(object sender, EventArgs e)
        {
            ValidateInput();
        }

        private void textBoxUrl_TextChanged(object sender, EventArgs e)
        {
            ValidateInput();
        }

        private void checkBoxGallery_CheckedChanged(object sender, EventArgs e)
        {
            radioButtonFlat.Enabled = radioButtonMenus.Enabled = labelStyle.Enabled = checkBoxGallery.Checked;
        }

        private void textBoxCacheDir_TextChanged(object sender, EventArgs e)
        {
            ValidateInput();
        }

        private void comboBoxFilter_TextChanged(object sender, EventArgs e)
        {
            ValidateInput();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(OnlineDocumentProviderUi));
            this.label1 = new Label();
            this.textBoxName = new TextBox();
            this.label3 = new Label();
            this.errorProvider = new ErrorProvider(this.components);
            this.checkBoxSearch = new CheckBox();
            this.radioButtonMenus = new RadioButton();
            this.radioButtonFlat = new RadioButton();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.checkBoxGallery = new CheckBox();
            this.comboBoxMenu = new ComboBox();
            this.label5 = new Label();
            this.labelStyle = new Label();
            this.comboBoxFilter = new ComboBox();
            this.label2 = new Label();
            this.textBoxUrl = new TextBox();
            ((ISupportInitialize)(this.errorProvider)).BeginInit();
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
            this.textBoxName.TextChanged += new EventHandler(this.textBoxName_TextChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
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
            this.checkBoxGallery.CheckedChanged += new EventHandler(this.checkBoxGallery_CheckedChanged);
            // 
            // comboBoxMenu
            // 
            this.comboBoxMenu.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxMenu.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxMenu, "comboBoxMenu");
            this.comboBoxMenu.Name = "comboBoxMenu";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // labelStyle
            // 
            resources.ApplyResources(this.labelStyle, "labelStyle");
            this.labelStyle.Name = "labelStyle";
            // 
            // comboBoxFilter
            // 
            this.comboBoxFilter.FormattingEnabled = true;
            this.comboBoxFilter.Items.AddRange(new object[] {
                resources.GetString("comboBoxFilter.Items"),
                resources.GetString("comboBoxFilter.Items1"),
                resources.GetString("comboBoxFilter.Items2")});
            resources.ApplyResources(this.comboBoxFilter, "comboBoxFilter");
            this.comboBoxFilter.Name = "comboBoxFilter";
            this.comboBoxFilter.TextChanged += new EventHandler(this.comboBoxFilter_TextChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // textBoxUrl
            // 
            resources.ApplyResources(this.textBoxUrl, "textBoxUrl");
            this.textBoxUrl.Name = "textBoxUrl";
            this.textBoxUrl.TextChanged += new EventHandler(this.textBoxUrl_TextChanged);
            // 
            // OnlineDocumentProviderUi
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.comboBoxFilter);
            this.Controls.Add(this.labelStyle);
            this.Controls.Add(this.radioButtonFlat);
            this.Controls.Add(this.radioButtonMenus);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.checkBoxSearch);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBoxUrl);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.label1);
            this.Name = "OnlineDocumentProviderUi";
            ((ISupportInitialize)(this.errorProvider)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

}
