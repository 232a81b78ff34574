// Host stand-in: quantities and the measuring units values are shown in.
using System;
using System.Globalization;

namespace ABB.Robotics.RobotStudio.Quantity
{

    /// <summary>A display unit: SI values are multiplied by Factor and shown with the abbreviation.</summary>
    public class MeasuringUnit
    {
        public MeasuringUnit(string abbreviation, double factor, int decimals)
        {
            Abbreviation = abbreviation;
            Factor = factor;
            Decimals = decimals;
        }

        public string Abbreviation { get; }
        public double Factor { get; }
        public int Decimals { get; }

        public double ConvertFromSI(double value)
        {
            return value * Factor;
        }

        public string ConvertFromSIToDisplayString(double value)
        {
            return System.Math.Round(ConvertFromSI(value), Decimals).ToString(CultureInfo.CurrentCulture) + " " + Abbreviation;
        }
    }

    /// <summary>Lengths are stored in meters and shown in millimeters unless another unit is made active.</summary>
    public static class Length
    {
        public static MeasuringUnit ActiveMeasuringUnit { get; set; } = new MeasuringUnit("mm", 1000, 2);
    }
}
