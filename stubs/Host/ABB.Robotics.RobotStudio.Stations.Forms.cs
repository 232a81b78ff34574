// Host stand-in: station controls (3D view control, numeric text box) the add-in uses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace ABB.Robotics.RobotStudio.Stations.Forms
{

    public enum GraphicDetailLevel
    {
        Auto = -2,
        Coarse = 0,
        Medium = 1,
        Fine = 2
    }

    public enum GraphicStereoMode
    {
        None,
        Rift
    }

    /// <summary>What the graphics device of the 3D view supports.</summary>
    public class GraphicCapabilities
    {
        /// <summary>
        /// Unless they are set, these values are fixed in this stub: advanced lighting reads false
        /// and the sample limit reads 8 whatever the device. The host reports what the graphics
        /// device actually supports.
        /// </summary>
        public bool SupportsAdvancedLighting { get; set; }
        public int MaxMultiSampleCount { get; set; } = 8;
    }

    /// <summary>
    /// The 3D view of a station. The stand-in draws nothing; it keeps the view's state, and its
    /// screenshots are bitmaps of the asked size filled with the background colour.
    /// </summary>
    public class GraphicControl : Control
    {
        private static readonly List<GraphicControl> _all = new List<GraphicControl>();
        private static GraphicControl _active;

        public GraphicControl()
        {
            _all.Add(this);
            if (_active == null)
                _active = this;
            ShowButtons = true;
            MultiSampleCount = 1;
        }

        public static GraphicCapabilities Capabilities { get; } = new GraphicCapabilities();

        /// <summary>The view that last had focus (the first one made, until another is focused).</summary>
        public static GraphicControl ActiveGraphicControl
        {
            get { return _active; }
            set { _active = value; }
        }

        public static IEnumerable<GraphicControl> GetAllGraphicControls()
        {
            return _all.ToArray();
        }

        public static bool IsStereoModeAvailable(GraphicStereoMode mode)
        {
            // Only None is reported as available in this stub, whereas the host reports a headset
            // mode as available when the stereo hardware for it is present.
            return mode == GraphicStereoMode.None;
        }

        /// <summary>The object the view shows (a station).</summary>
        public ProjectObject RootObject { get; set; }
        public ClipPlane ClipPlane { get; set; }
        public bool ShowButtons { get; set; }
        public int MultiSampleCount { get; set; }

        /// <summary>The object last zoomed to, and the zoom factor used.</summary>
        public ProjectObject ExaminedObject { get; private set; }
        public float ExamineFactor { get; private set; }

        public void ExamineObject(ProjectObject obj, float factor)
        {
            ExaminedObject = obj;
            ExamineFactor = factor;
            Invalidate();
        }

        public Bitmap ScreenShot(GraphicComponent component, int width, int height, ScreenshotOptions options)
        {
            var bmp = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bmp))
                g.Clear((options & ScreenshotOptions.Background) != 0 ? BackColor : Color.Transparent);
            return bmp;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            _active = this;
            base.OnGotFocus(e);
        }

        protected override void Dispose(bool disposing)
        {
            _all.Remove(this);
            if (_active == this)
                _active = _all.Count > 0 ? _all[0] : null;
            base.Dispose(disposing);
        }
    }

    /// <summary>A text box for a number in a quantity's display unit, checked against limits.</summary>
    public class NumericTextBox : TextBox
    {
        private double _value;
        private bool _isValid = true;
        private bool _updating;

        public NumericTextBox()
        {
            MinValue = double.MinValue;
            MaxValue = double.MaxValue;
            StepSize = 1;
            ShowLabel = true;
            _updating = true;
            Text = FormatValue(0);
            _updating = false;
        }

        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public double StepSize { get; set; }
        public bool ShowLabel { get; set; }
        public BuiltinQuantity Quantity { get; set; }
        public ErrorProvider ErrorProviderControl { get; set; }

        /// <summary>True once the user has typed in the box (cleared by the owner after applying).</summary>
        public bool UserEdited { get; set; }

        public bool IsValid
        {
            get { return _isValid; }
        }

        public double Value
        {
            get { return _value; }
            set
            {
                _updating = true;
                try
                {
                    Text = FormatValue(value);
                }
                finally
                {
                    _updating = false;
                }
                SetValue(value);
                Validate(value);
            }
        }

        public event EventHandler ValueChanged;
        public event EventHandler IsValidChanged;

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (_updating)
                return;
            UserEdited = true;
            double v;
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out v))
            {
                SetValue(v);
                Validate(v);
            }
            else
            {
                SetValid(false, "Not a number");
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (ReadOnly || (e.KeyCode != Keys.Up && e.KeyCode != Keys.Down))
                return;
            double v = _value + (e.KeyCode == Keys.Up ? StepSize : -StepSize);
            Value = System.Math.Max(MinValue, System.Math.Min(MaxValue, v));
            UserEdited = true;
            e.Handled = true;
        }

        private void SetValue(double v)
        {
            if (v == _value)
                return;
            _value = v;
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Validate(double v)
        {
            bool ok = v >= MinValue && v <= MaxValue;
            SetValid(ok, ok ? string.Empty : string.Format(CultureInfo.CurrentCulture, "{0} - {1}", FormatValue(MinValue), FormatValue(MaxValue)));
        }

        private void SetValid(bool valid, string message)
        {
            ErrorProviderControl?.SetError(this, message);
            if (valid == _isValid)
                return;
            _isValid = valid;
            IsValidChanged?.Invoke(this, EventArgs.Empty);
        }

        private static string FormatValue(double v)
        {
            return v.ToString("G", CultureInfo.CurrentCulture);
        }
    }
}
