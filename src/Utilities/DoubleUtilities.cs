using System;

namespace SelleVan.Utilities
{
    /// <summary>
    /// Compares doubles within three tolerances, each tighter than the one before: AreClose for
    /// ratios and property values, AreMoreClose for frame-rate changes, AreVeryClose for picking the
    /// exact NTSC rate. Even the tightest one treats 29.97 and 59.94 as 30000/1001 and 60000/1001.
    /// </summary>
    public static class DoubleUtilities
    {
        private const double CloseTolerance = 1e-2;
        private const double MoreCloseTolerance = 1e-3;
        private const double VeryCloseTolerance = 1e-4;

        public static bool AreClose(this double value1, double value2)
        {
            return AreWithin(value1, value2, CloseTolerance);
        }

        public static bool AreMoreClose(this double value1, double value2)
        {
            return AreWithin(value1, value2, MoreCloseTolerance);
        }

        public static bool AreVeryClose(this double value1, double value2)
        {
            return AreWithin(value1, value2, VeryCloseTolerance);
        }

        /// <summary>
        /// Equal values, infinities included, are always close.
        /// </summary>
        private static bool AreWithin(double value1, double value2, double tolerance)
        {
            return value1 == value2 || Math.Abs(value1 - value2) < tolerance;
        }
    }
}
