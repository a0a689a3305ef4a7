namespace SelleVan.Utilities.Logging
{
    /// <summary>
    /// Severity grows with the numeric value, Information being zero, so comparisons such as level
    /// &gt;= Warning keep working only if this order is kept.
    /// </summary>
    public enum Level
    {
        Information = 0,
        Warning,
        Error,
    }

    /// <summary>
    /// A listener writes log output under a name; after Close, further writes are not expected to
    /// succeed.
    /// </summary>
    public interface IListener
    {
        /// <summary>
        /// Closes a stream
        /// </summary>
        void Close();

        /// <summary>
        /// Writes a trace event into the log file
        /// </summary>
        /// <param name="traceEvent">The trace event to add</param>
        void AddEvent(TraceEvent traceEvent);

        /// <summary>
        /// Writes an information message to the log file.
        /// </summary>
        /// <param name="message">The message to add</param>
        void AddMessage(string message);

        /// <summary>
        /// Name of listener
        /// </summary>
        string Name { get; }
    }
}
