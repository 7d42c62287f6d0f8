using System;

namespace Lorralor.Assemble.Model.Compatibility
{
    /// <summary>
    /// Rounding and scaling of connector values, and the decimal form in which SerializeMfc writes
    /// floating point numbers: a power byte (the number of decimal places, 0 to 15) and the value
    /// times ten to that power as an integer.
    /// </summary>
    public static class MathMfc
    {
        private const int MaxPow = 15;

        public static double Round(double value, int decimalPlaces)
        {
            return Math.Round(value, Math.Min(Math.Max(decimalPlaces, 0), 15), MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Maps value from the range fromMin..fromMax linearly onto toMin..toMax, e.g. 5 from 0..10
        /// onto 10..30 gives 20. An empty source range gives toMin.
        /// </summary>
        public static double ConvertLinear(double value, double fromMin, double fromMax, double toMin, double toMax)
        {
            if (fromMax == fromMin) return toMin;
            return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
        }

        public static double ConvertLinear(double value, double fromMin, double fromMax, double toMin, double toMax, int decimalPlaces)
        {
            return Round(ConvertLinear(value, fromMin, fromMax, toMin, toMax), decimalPlaces);
        }

        /// <summary>
        /// Maps value from the raw range rawMin..rawMax onto min..max (note the order: the target
        /// range comes first), e.g. 127.5 from 0..255 onto 0..100 gives 50.
        /// </summary>
        public static double RangeValue(double value, double min, double max, double rawMin, double rawMax)
        {
            return ConvertLinear(value, rawMin, rawMax, min, max);
        }

        public static double RangeValue(double value, double min, double max, double rawMin, double rawMax, int decimalPlaces)
        {
            return Round(RangeValue(value, min, max, rawMin, rawMax), decimalPlaces);
        }

        /// <summary>
        /// Returns the power (decimal places) and sets scaled to value * 10^power as a two's
        /// complement long, with the fewest decimal places that keep the value.
        /// </summary>
        public static byte ConvertDouble2ULong(double value, out ulong scaled)
        {
            long mantissa;
            byte pow = Scale(value, 9.0e18, 1e-13, out mantissa);
            scaled = (ulong)mantissa;
            return pow;
        }

        public static double ConvertULong2Double(ulong scaled, byte pow)
        {
            return (long)scaled / Math.Pow(10, pow & 0x0F);
        }

        /// <summary>
        /// As ConvertDouble2ULong for a float: returns the power, scaled gets the integer.
        /// </summary>
        public static byte ConvertFloat2Int(float value, out int scaled)
        {
            long mantissa;
            byte pow = Scale(value, 2.0e9, 1e-6, out mantissa);
            scaled = (int)mantissa;
            return pow;
        }

        public static float ConvertInt2Float(int scaled, byte pow)
        {
            return (float)(scaled / Math.Pow(10, pow & 0x0F));
        }

        private static byte Scale(double value, double limit, double tolerance, out long mantissa)
        {
            byte pow = 0;
            double current = value;
            while (pow < MaxPow && Math.Abs(current - Math.Round(current)) > Math.Abs(current) * tolerance)
            {
                double next = value * Math.Pow(10, pow + 1);
                if (Math.Abs(next) >= limit) break;
                pow++;
                current = next;
            }
            mantissa = Math.Abs(current) < limit ? (long)Math.Round(current) : (current < 0 ? -(long)limit : (long)limit);
            return pow;
        }
    }
}
