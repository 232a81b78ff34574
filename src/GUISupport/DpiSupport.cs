using System;
using System.Drawing;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// Scales sizes designed for 96 DPI to the screen's DPI.
    /// </summary>
    public static class DpiSupport
    {
        private static float s_factor;

        /// <summary>
        /// Screen DPI / 96.
        /// </summary>
        public static float Factor
        {
            get
            {
                if (s_factor <= 0f)
                {
                    try
                    {
                        using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                            s_factor = g.DpiX / 96f;
                    }
                    catch (Exception)
                    {
                        s_factor = 1f;
                    }
                }
                return s_factor;
            }
        }

        /// <summary>
        /// The value scaled by the DPI factor, but by at least <paramref name="minFactor"/>.
        /// </summary>
        public static int Adjust(int value, float minFactor)
        {
            return (int)Math.Round(value * Math.Max(Factor, minFactor));
        }

        public static Size Adjust(Size size, float minFactor)
        {
            return new Size(Adjust(size.Width, minFactor), Adjust(size.Height, minFactor));
        }
    }
}
