/*
 * Screen-recording options page: Reset copies the stored "RobotStudio" Recorder.* options into the
 * controls, the user edits them, and Apply writes them back, while SetDefault loads the default
 * values instead. Every change handler sets Modified, and Apply and Reset clear it once the
 * controls match the stored values. m_curCodec carries the chosen compressor name between the
 * file-format combo, which rebuilds the compressor list for the selected format, the compression
 * combo, and Apply. HasErrors checks the folder and file name, and the text-change handlers show
 * the same kind of problem through the error provider.
 */
namespace ValleTia.StationManagement
{
    using ABB.Robotics.RobotStudio;
    using ABB.Robotics.RobotStudio.Environment;
    using ValleTia.GUISupport;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    [DesignTimeVisible(false)]
    public class RecorderPage : UserControl, IOptionsPage
    {
        private IContainer components;
        private ErrorProvider errorProvider1;
        /// <summary>
        /// Set to true by every change handler. Cleared only by Apply and Reset, which set control
        /// values and so trigger those handlers first.
        /// </summary>
        private bool m_modified;
        /// <summary>
        /// Name of the chosen compressor. Reset loads it from options, the compression combo
        /// updates it, Apply stores it, and the format handler uses it to reselect the same
        /// compressor after rebuilding the list.
        /// </summary>
        private string m_curCodec;
        private NumericUpDown numericUpDownFPS;
        private Label label1;
        private Label label2;
        private RadioButton radioButtonNoLimit;
        private GroupBox groupBox1;
        private Label label3;
        private RadioButton radioButtonLimit;
        private NumericUpDown numericUpDownMaxWidth;
        private Label label4;
        private NumericUpDown numericUpDownMaxHeight;
        private ComboBox comboBoxFileFormat;
        private ComboBox comboBoxCompression;
        private Label label6;
        private Label label7;
        private NumericUpDown numericUpDownStartTime;
        private NumericUpDown numericUpDownStopTime;
        private CheckBox checkBoxStopTime;
        private Label label8;
        private TextBox textBoxName;
        private Label label5;
        private Button buttonBrowse;
        private Label label9;
        private TextBox textBoxLocation;
        private CheckBox checkBoxMouseCursor;

        /// <summary>
        /// Maps the file-format combo text to the enum. Its keys must match the items added in the
        /// constructor, because GetSelectedFileFormat looks up by key and Reset looks up in reverse
        /// by value.
        /// </summary>
        private Dictionary<string, ScreenRecorderFileFormat> _formatMap = new Dictionary<string, ScreenRecorderFileFormat>();

        public RecorderPage()
        {
            InitializeComponent();
            // The combo is created in InitializeComponent, so items can only be added after it.
            comboBoxFileFormat.Items.Add("WMV");
            comboBoxFileFormat.Items.Add("MP4");

            _formatMap.Add("WMV", ScreenRecorderFileFormat.Windows_Media_Format);
            _formatMap.Add("MP4", ScreenRecorderFileFormat.MP4);

            // Only the page's direct children are disabled here. The width and height fields are
            // covered because groupBox1 is disabled, and radioButton_CheckedChanged keeps it
            // disabled.
            if (!ScreenRecorder.Enabled)
            {
                foreach (Control c in Controls) c.Enabled = false;
            }
        }

        public string Id { get { return "ScreenRecorder"; } }
        public string Caption { get { return OptionStrings.RecorderPage; } }
        public string Description { get { return OptionStrings.RecorderPage; } }
        public string GroupCaption { get { return OptionStrings.PAGE_GENERAL; } }
        public Control PageControl { get { return this; } }
        public bool Modified
        {
            get
            {
                return m_modified;
            }
            set
            {
                m_modified = value;
            }
        }

        /// <summary>
        /// Whole-number fields are stored as int and times as double. With the stop box unchecked,
        /// 0.0 is stored, and Reset reads 0 back as "no stop time".
        /// </summary>
        public void Apply()
        {
            Options.SetValue("RobotStudio", "Recorder.FrameRate", Convert.ToInt32(numericUpDownFPS.Value));
            Options.SetValue("RobotStudio", "Recorder.LimitResolution", radioButtonLimit.Checked);
            Options.SetValue("RobotStudio", "Recorder.MaxWidth", Convert.ToInt32(numericUpDownMaxWidth.Value));
            Options.SetValue("RobotStudio", "Recorder.MaxHeight", Convert.ToInt32(numericUpDownMaxHeight.Value));
            Options.SetValue("RobotStudio", "Recorder.FileLocation", textBoxLocation.Text);
            Options.SetValue("RobotStudio", "Recorder.FileName", textBoxName.Text);
            // The enum name is stored as text, and Reset turns it back into the enum with
            // Enum.Parse.
            Options.SetValue("RobotStudio", "Recorder.FileFormat", GetSelectedFileFormat().ToString());
            Options.SetValue("RobotStudio", "Recorder.Compression", m_curCodec);
            double startTime = Convert.ToDouble(numericUpDownStartTime.Value);
            Options.SetValue("RobotStudio", "Recorder.StartTime", startTime);
            if (checkBoxStopTime.Checked)
            {
                // Example: start 5.0 and stop 3.0 store a stop time of 5.0.
                double stopTime = Math.Max(startTime, Convert.ToDouble(numericUpDownStopTime.Value)); //don't allow to stop before start
                Options.SetValue("RobotStudio", "Recorder.StopTime", stopTime);
            }
            else
            {
                Options.SetValue("RobotStudio", "Recorder.StopTime", 0.0);
            }
            Options.SetValue("RobotStudio", "Recorder.IncludeMouseCursor", checkBoxMouseCursor.Checked);
            Modified = false;
        }

        /// <summary>
        /// The casts assume each option holds an int, bool, double or string as written by Apply. A
        /// value of another type throws InvalidCastException.
        /// </summary>
        public void Reset()
        {
            numericUpDownFPS.Value = (int)Options.GetValue("RobotStudio", "Recorder.FrameRate");
            if ((bool)Options.GetValue("RobotStudio", "Recorder.LimitResolution"))
            {
                radioButtonLimit.Checked = true;
            }
            else
            {
                radioButtonNoLimit.Checked = true;
            }
            numericUpDownMaxWidth.Value = (int)Options.GetValue("RobotStudio", "Recorder.MaxWidth");
            numericUpDownMaxHeight.Value = (int)Options.GetValue("RobotStudio", "Recorder.MaxHeight");
            // NumericUpDown throws ArgumentOutOfRangeException if the stored value lies outside
            // the control's Minimum and Maximum (0 to 99999 for both times).
            numericUpDownStartTime.Value = (decimal)(double)Options.GetValue("RobotStudio", "Recorder.StartTime");
            numericUpDownStopTime.Value = (decimal)(double)Options.GetValue("RobotStudio", "Recorder.StopTime");
            // A stored stop time of 0 means none, so the box is unchecked and the field disabled.
            checkBoxStopTime.Checked = numericUpDownStopTime.Value > 0;
            numericUpDownStopTime.Enabled = checkBoxStopTime.Checked;
            textBoxLocation.Text = (string)Options.GetValue("RobotStudio", "Recorder.FileLocation");
            textBoxName.Text = (string)Options.GetValue("RobotStudio", "Recorder.FileName");
            m_curCodec = (string)Options.GetValue("RobotStudio", "Recorder.Compression");
            ScreenRecorderFileFormat fileFormat = (ScreenRecorderFileFormat)Enum.Parse(typeof(ScreenRecorderFileFormat), (string)Options.GetValue("RobotStudio", "Recorder.FileFormat"));
            // Any stored format ordered before Windows_Media_Format is replaced by WMV, and the
            // codec is forced to "WMV3" to match.
            if (fileFormat < ScreenRecorderFileFormat.Windows_Media_Format)
            {
                fileFormat = ScreenRecorderFileFormat.Windows_Media_Format;
                m_curCodec = "WMV3";
            }
            // Reverse lookup from enum to combo text. First throws InvalidOperationException if
            // the format is not one of the map's values.
            comboBoxFileFormat.Text = _formatMap.Where((kv) => kv.Value == fileFormat).Select((kv) => kv.Key).First();
            // The same format raises no change, so the codec list is rebuilt here for m_curCodec.
            comboBoxFileFormat_SelectedIndexChanged(comboBoxFileFormat, EventArgs.Empty);
            checkBoxMouseCursor.Checked = (bool)Options.GetValue("RobotStudio", "Recorder.IncludeMouseCursor");
            Modified = false;
        }

        private void UpdateControls(bool rebuildCompressionCombo)
        {
        }

        public void SetDefault()
        {
            numericUpDownFPS.Value = (int)Options.GetDefaultValue("RobotStudio", "Recorder.FrameRate");
            if ((bool)Options.GetDefaultValue("RobotStudio", "Recorder.LimitResolution"))
            {
                radioButtonLimit.Checked = true;
            }
            else
            {
                radioButtonNoLimit.Checked = true;
            }
            numericUpDownMaxWidth.Value = (int)Options.GetDefaultValue("RobotStudio", "Recorder.MaxWidth");
            numericUpDownMaxHeight.Value = (int)Options.GetDefaultValue("RobotStudio", "Recorder.MaxHeight");
            numericUpDownStartTime.Value = (decimal)(double)Options.GetDefaultValue("RobotStudio", "Recorder.StartTime");
            numericUpDownStopTime.Value = (decimal)(double)Options.GetDefaultValue("RobotStudio", "Recorder.StopTime");
            checkBoxStopTime.Checked = numericUpDownStopTime.Value > 0;
            numericUpDownStopTime.Enabled = checkBoxStopTime.Checked;
            textBoxLocation.Text = (string)Options.GetDefaultValue("RobotStudio", "Recorder.FileLocation");
            textBoxName.Text = (string)Options.GetDefaultValue("RobotStudio", "Recorder.FileName");
            checkBoxMouseCursor.Checked = (bool)Options.GetDefaultValue("RobotStudio", "Recorder.IncludeMouseCursor");

            // Moving the index fires comboBoxFileFormat_SelectedIndexChanged, which rebuilds the
            // compressor list and keeps m_curCodec if the list offers it.
            comboBoxFileFormat.SelectedIndex = 0; //first index is WMV
        }

        /// <summary>
        /// An empty location fails because Directory.Exists returns false for it, while an empty
        /// file name passes because only its characters are checked.
        /// </summary>
        public bool HasErrors()
        {
            return !Directory.Exists(textBoxLocation.Text) || (textBoxName.Text.IndexOfAny(Path.GetInvalidFileNameChars()) != -1);
        }

        #region Event Handlers
        /// <summary>
        /// Shared by the frame-rate, width, height, start, stop and mouse-cursor controls.
        /// </summary>
        private void control_Changed(object sender, EventArgs e)
        {
            Modified = true;
        }

        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            // groupBox1 holds the width and height fields, which only take effect when the limit
            // is chosen, and stay disabled with the rest of the page when recording is not
            // available. Both radio buttons share this handler.
            groupBox1.Enabled = radioButtonLimit.Checked && ScreenRecorder.Enabled;
            Modified = true;
        }

        /// <summary>
        /// An exact name match is selected inside the loop, and the fallback to the first
        /// compressor runs only afterwards, so a match always wins. Example: with m_curCodec "WMV3"
        /// offered third, the third entry is selected; if it is not offered, the first entry is
        /// selected and its name replaces m_curCodec through
        /// comboBoxCompression_SelectedIndexChanged. If no compressors are offered, the list stays
        /// empty.
        /// </summary>
        private void comboBoxFileFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            comboBoxCompression.Items.Clear();
            CompressorInfo[] compressors = ScreenRecorder.GetCompressors(GetSelectedFileFormat());
            foreach (CompressorInfo info in compressors)
            {
                comboBoxCompression.Items.Add(info);
                if (info.Name == m_curCodec)
                {
                    comboBoxCompression.SelectedItem = info;
                }
            }
            if ((compressors.Length > 0) && (comboBoxCompression.SelectedItem == null))
            {
                comboBoxCompression.SelectedItem = compressors[0];
            }
            Modified = true;
        }

        private ScreenRecorderFileFormat GetSelectedFileFormat()
        {
            string selection = comboBoxFileFormat.Text;
            ScreenRecorderFileFormat fileFormat;
            //if selection could not be found then fall back to the default format (WMV)
            if (!(_formatMap.TryGetValue(selection, out fileFormat))) fileFormat = ScreenRecorderFileFormat.Windows_Media_Format;
            return fileFormat;
        }

        private void comboBoxCompression_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps m_curCodec in step with the list, so Apply and later format switches use this
            // choice.
            m_curCodec = ((CompressorInfo)comboBoxCompression.SelectedItem).Name;
            Modified = true;
        }

        private void checkBoxStopTime_CheckedChanged(object sender, EventArgs e)
        {

            numericUpDownStopTime.Enabled = checkBoxStopTime.Checked;
            Modified = true;
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            // The dialog opens at the current location and lists the user project directory as a
            // place. Only OK changes the text, which fires textBoxLocation_TextChanged to validate
            // it and set Modified.
            ShellFolderBrowser dlg = new ShellFolderBrowser();
            dlg.AddPlaces(new string[] { AppConfiguration.UserProjectDirectory });
            dlg.SelectedPath = textBoxLocation.Text;
            if (dlg.ShowDialog() == DialogResult.OK)
                textBoxLocation.Text = dlg.SelectedPath;
        }

        private void textBoxLocation_TextChanged(object sender, EventArgs e)
        {
            Modified = true;
            // Invalid path characters are tested before the directory lookup. Passing null to
            // SetError clears the error icon.
            if (textBoxLocation.Text.IndexOfAny(Path.GetInvalidPathChars()) != -1 || !Directory.Exists(textBoxLocation.Text))
            {
                errorProvider1.SetError(textBoxLocation, OptionStrings.INVALID_PATH);
            }
            else
            {
                errorProvider1.SetError(textBoxLocation, null);
            }
        }

        private void textBoxName_TextChanged(object sender, EventArgs e)
        {
            Modified = true;
            // Only the characters are checked here, so an empty name shows no error.
            if (textBoxName.Text.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                errorProvider1.SetError(textBoxName, OptionStrings.INVALID_FILENAME);
            }
            else
            {
                errorProvider1.SetError(textBoxName, null);
            }
        }

        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // errorProvider1 was created with this container, so disposing components disposes it.
            // The child controls are disposed by the base class.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated Code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecorderPage));
            this.numericUpDownFPS = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.radioButtonNoLimit = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.numericUpDownMaxHeight = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownMaxWidth = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.radioButtonLimit = new System.Windows.Forms.RadioButton();
            this.comboBoxFileFormat = new System.Windows.Forms.ComboBox();
            this.comboBoxCompression = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.numericUpDownStartTime = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownStopTime = new System.Windows.Forms.NumericUpDown();
            this.checkBoxStopTime = new System.Windows.Forms.CheckBox();
            this.label8 = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.label9 = new System.Windows.Forms.Label();
            this.textBoxLocation = new System.Windows.Forms.TextBox();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.checkBoxMouseCursor = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFPS)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxHeight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxWidth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownStartTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownStopTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // numericUpDownFPS
            // 
            resources.ApplyResources(this.numericUpDownFPS, "numericUpDownFPS");
            this.numericUpDownFPS.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.numericUpDownFPS.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numericUpDownFPS.Name = "numericUpDownFPS";
            this.numericUpDownFPS.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDownFPS.ValueChanged += new System.EventHandler(this.control_Changed);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // radioButtonNoLimit
            // 
            resources.ApplyResources(this.radioButtonNoLimit, "radioButtonNoLimit");
            this.radioButtonNoLimit.Name = "radioButtonNoLimit";
            this.radioButtonNoLimit.TabStop = true;
            this.radioButtonNoLimit.UseVisualStyleBackColor = true;
            this.radioButtonNoLimit.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.numericUpDownMaxHeight);
            this.groupBox1.Controls.Add(this.numericUpDownMaxWidth);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // numericUpDownMaxHeight
            // 
            resources.ApplyResources(this.numericUpDownMaxHeight, "numericUpDownMaxHeight");
            this.numericUpDownMaxHeight.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.numericUpDownMaxHeight.Minimum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numericUpDownMaxHeight.Name = "numericUpDownMaxHeight";
            this.numericUpDownMaxHeight.Value = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numericUpDownMaxHeight.ValueChanged += new System.EventHandler(this.control_Changed);
            // 
            // numericUpDownMaxWidth
            // 
            resources.ApplyResources(this.numericUpDownMaxWidth, "numericUpDownMaxWidth");
            this.numericUpDownMaxWidth.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.numericUpDownMaxWidth.Minimum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numericUpDownMaxWidth.Name = "numericUpDownMaxWidth";
            this.numericUpDownMaxWidth.Value = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numericUpDownMaxWidth.ValueChanged += new System.EventHandler(this.control_Changed);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // radioButtonLimit
            // 
            resources.ApplyResources(this.radioButtonLimit, "radioButtonLimit");
            this.radioButtonLimit.Name = "radioButtonLimit";
            this.radioButtonLimit.TabStop = true;
            this.radioButtonLimit.UseVisualStyleBackColor = true;
            this.radioButtonLimit.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // comboBoxFileFormat
            // 
            resources.ApplyResources(this.comboBoxFileFormat, "comboBoxFileFormat");
            this.comboBoxFileFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFileFormat.FormattingEnabled = true;
            this.comboBoxFileFormat.Name = "comboBoxFileFormat";
            this.comboBoxFileFormat.SelectedIndexChanged += new System.EventHandler(this.comboBoxFileFormat_SelectedIndexChanged);
            // 
            // comboBoxCompression
            // 
            resources.ApplyResources(this.comboBoxCompression, "comboBoxCompression");
            this.comboBoxCompression.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCompression.FormattingEnabled = true;
            this.comboBoxCompression.Name = "comboBoxCompression";
            this.comboBoxCompression.SelectedIndexChanged += new System.EventHandler(this.comboBoxCompression_SelectedIndexChanged);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // numericUpDownStartTime
            // 
            this.numericUpDownStartTime.DecimalPlaces = 1;
            resources.ApplyResources(this.numericUpDownStartTime, "numericUpDownStartTime");
            this.numericUpDownStartTime.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
            this.numericUpDownStartTime.Name = "numericUpDownStartTime";
            this.numericUpDownStartTime.Value = new decimal(new int[] {
            5,
            0,
            0,
            65536});
            this.numericUpDownStartTime.ValueChanged += new System.EventHandler(this.control_Changed);
            // 
            // numericUpDownStopTime
            // 
            this.numericUpDownStopTime.DecimalPlaces = 1;
            resources.ApplyResources(this.numericUpDownStopTime, "numericUpDownStopTime");
            this.numericUpDownStopTime.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
            this.numericUpDownStopTime.Name = "numericUpDownStopTime";
            this.numericUpDownStopTime.ValueChanged += new System.EventHandler(this.control_Changed);
            // 
            // checkBoxStopTime
            // 
            resources.ApplyResources(this.checkBoxStopTime, "checkBoxStopTime");
            this.checkBoxStopTime.Name = "checkBoxStopTime";
            this.checkBoxStopTime.UseVisualStyleBackColor = true;
            this.checkBoxStopTime.CheckedChanged += new System.EventHandler(this.checkBoxStopTime_CheckedChanged);
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // textBoxName
            // 
            resources.ApplyResources(this.textBoxName, "textBoxName");
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.TextChanged += new System.EventHandler(this.textBoxName_TextChanged);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // buttonBrowse
            // 
            resources.ApplyResources(this.buttonBrowse, "buttonBrowse");
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // textBoxLocation
            // 
            resources.ApplyResources(this.textBoxLocation, "textBoxLocation");
            this.textBoxLocation.Name = "textBoxLocation";
            this.textBoxLocation.TextChanged += new System.EventHandler(this.textBoxLocation_TextChanged);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // checkBoxMouseCursor
            // 
            resources.ApplyResources(this.checkBoxMouseCursor, "checkBoxMouseCursor");
            this.checkBoxMouseCursor.Name = "checkBoxMouseCursor";
            this.checkBoxMouseCursor.UseVisualStyleBackColor = true;
            this.checkBoxMouseCursor.CheckedChanged += new System.EventHandler(this.control_Changed);
            // 
            // RecorderPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBoxMouseCursor);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.textBoxLocation);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.checkBoxStopTime);
            this.Controls.Add(this.numericUpDownStopTime);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.numericUpDownStartTime);
            this.Controls.Add(this.comboBoxCompression);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.comboBoxFileFormat);
            this.Controls.Add(this.radioButtonLimit);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.radioButtonNoLimit);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.numericUpDownFPS);
            this.Name = "RecorderPage";
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFPS)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxHeight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxWidth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownStartTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownStopTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
