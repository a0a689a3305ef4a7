/*
 * The layout a listener gets when none is given: one line per event with the bracketed timestamp,
 * the level and the message, followed by the exception when the event carries one.
 */
using System;
using System.IO;

namespace SelleVan.Utilities.Logging.Layout
{
    public class DefaultLayout : ILayout
    {
        public void Format(TextWriter writer, TraceEvent traceEvent)
        {
            if (traceEvent == null)
            {
                throw new ArgumentNullException("traceEvent");
            }
            writer.Write("[");
            DateFormatter.Format(writer, traceEvent.Timestamp);
            writer.Write("] ");
            writer.Write(traceEvent.Level.ToString().PadRight(12));
            writer.Write(traceEvent.Message);
            writer.WriteLine();
            if (traceEvent.Exception != null)
            {
                writer.WriteLine(traceEvent.Exception.ToString());
            }
        }

        public string Header
        {
            get { return "Time           Level       Message"; }
        }

        public string Footer
        {
            get { return "End of trace"; }
        }
    }
}
