using System;

namespace SelleVan.Utilities.Logging
{
    /// <summary>
    /// One logged event: its level, message and optional exception, stamped with the time it was
    /// made.
    /// </summary>
    public class TraceEvent
    {
        public TraceEvent(Level level, string message, Exception exception)
        {
            Timestamp = DateTime.Now;
            Level = level;
            Message = message;
            Exception = exception;
        }

        public DateTime Timestamp { get; private set; }

        public Level Level { get; private set; }

        public string Message { get; private set; }

        public Exception Exception { get; private set; }
    }
}
