using System;

namespace Fenvato.MathUtils
{
    /// <summary>
    /// Small numeric helpers used by the configurator (clamping, rounding, interpolation)
    /// </summary>
    public static class MathUtils
    {
        /// <summary>
        /// Limits the value to the range [min, max]
        /// </summary>
        public static int Clamp(int value, int min, int max)
        {
            // min is tested first, so when min > max the result is min for values below min and
            // max for all others.
            return value < min ? min : value > max ? max : value;
        }

        /// <summary>
        /// Limits the value to the range [min, max]
        /// </summary>
        public static float Clamp(float value, float min, float max)
        {
            // Comparisons with NaN are false, so NaN is returned unchanged.
            return value < min ? min : value > max ? max : value;
        }

        /// <summary>
        /// Rounds to the nearest integer with the given midpoint rule
        /// </summary>
        public static int Round(float value, MidpointRounding mode)
        {
            return (int)Math.Round(value, mode);
        }

        /// <summary>
        /// Rounds to the nearest integer with the given midpoint rule
        /// </summary>
        public static int Round(double value, MidpointRounding mode)
        {
            return (int)Math.Round(value, mode);
        }

        /// <summary>
        /// Rounds to the given number of fractional digits
        /// </summary>
        public static float Round(float value, int digits)
        {
            // Math.Round without a mode rounds midpoints to even, so 2.5 with 0 digits gives 2.
            // The result goes through double and back to float, so it may not be exactly the
            // decimal value.
            return (float)Math.Round(value, digits);
        }

        /// <summary>
        /// Rounds to the given number of fractional digits with the given midpoint rule
        /// </summary>
        public static float Round(float value, int digits, MidpointRounding mode)
        {
            return (float)Math.Round(value, digits, mode);
        }

        /// <summary>
        /// Rounds to the nearest multiple of the divisor
        /// </summary>
        /// <param name="value"></param>
        /// <param name="divisor"></param>
        /// <returns></returns>
        public static int RoundToDivisible(double value, int divisor)
        {
            // Rounds the quotient, then multiplies: 17 / 5 = 3.4 gives 15, and 12.5 / 5 = 2.5
            // rounds away from zero to 3, which also gives 15.
            return (int)Math.Round(value / divisor, MidpointRounding.AwayFromZero) * divisor;
        }

        /// <summary>
        /// In an unchecked context, negating int.MinValue wraps back to int.MinValue.
        /// </summary>
        public static int Abs(int value) => value < 0 ? -value : value;

        public static long Abs(long value) => value < 0 ? -value : value;

        public static float Abs(float value) => Math.Abs(value);

        public static double Abs(double value) => Math.Abs(value);

        public static float Sqrt(float value) => (float)Math.Sqrt(value);

        public static int Min(int a, int b) => a < b ? a : b;

        public static int Max(int a, int b) => a > b ? a : b;

        public static double Max(double a, double b) => Math.Max(a, b);

        /// <summary>
        /// Linear mapping of the value from the range [fromLow, fromHigh] to [toLow, toHigh]
        /// (interpolation between two points; values outside the range are extrapolated)
        /// </summary>
        public static double Map(double value, double fromLow, double fromHigh, double toLow, double toHigh)
        {
            // Example: Map(5, 0, 10, 100, 200) = 150. When fromHigh equals fromLow the division
            // gives infinity or NaN.
            return toLow + (value - fromLow) * (toHigh - toLow) / (fromHigh - fromLow);
        }
    }
}
