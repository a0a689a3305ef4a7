// Stand-in for the usage telemetry client (Google Analytics helper): it sends nothing.
namespace SelleVan.Common
{
    public sealed class GAnalyticsHelper
    {
        private static readonly GAnalyticsHelper s_instance = new GAnalyticsHelper();

        public static GAnalyticsHelper Instance
        {
            get { return s_instance; }
        }

        /// <summary>No usage data leaves the program here.</summary>
        public void TrackEvent(string category, string action, string label, string screen)
        {
        }
    }
}
