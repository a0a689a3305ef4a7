using System.IO;

namespace SelleVan.Utilities.Logging.Layout
{
    /// <summary>
    /// A layout formats each event into the given writer and supplies text placed once at the start
    /// and once at the end of a file.
    /// </summary>
    public interface ILayout
    {
        /// <summary>
        /// Prepares a string for log file write.
        /// </summary>
        /// <param name="writer">the text for log file write.</param>
        /// <param name="traceEvent">log message</param>
        void Format(TextWriter writer, TraceEvent traceEvent);

        /// <summary>
        /// Text written first into the file.
        /// </summary>
        string Header { get; }

        /// <summary>
        /// Text written last into the file.
        /// </summary>
        string Footer { get; }
    }
}
