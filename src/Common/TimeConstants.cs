using SelleVan.Utilities;

namespace SelleVan.Common
{
    public static class TimeConstants
    {
        /// <summary>
        /// Media times count 100-ns units, 10,000,000 per second.
        /// </summary>
        public const long HundredNanosecondsPerSecond = RefTime.Units;
    }
}
