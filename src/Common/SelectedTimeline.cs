namespace SelleVan.Common
{
    public class SelectedTimeline
    {
        /// <summary>
        /// The engine's timeline XML of the selected part.
        /// </summary>
        public string NeeStream;

        /// <summary>
        /// In 100-ns units.
        /// </summary>
        public long Duration;
    }
}
