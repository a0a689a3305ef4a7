using SelleVan.Common;

namespace SelleVan.Movie.Interface
{
    /// <summary>
    /// Describes the range on the duration.
    /// </summary>
    public class TimelineRange
    {
        /// <summary>
        /// Blank constructor
        /// </summary>
        public TimelineRange()
        {
        }

        /// <summary>
        /// Constructor  Time unit,  1/10,000,000 second
        /// </summary>
        public TimelineRange(long startTime, long duration)
        {
            this.StartTime = startTime;
            this.Duration = duration;
        }

        /// <summary>
        /// Start time of the duration.  Time unit,  1/10,000,000 second
        /// </summary>
        public long StartTime
        {
            get;
            set;
        }

        /// <summary>
        /// Duration.  Time unit,  1/10,000,000 second
        /// </summary>
        public long Duration
        {
            get;
            set;
        }
    }
}
