/*
 * Event data carrying one TimelineChangeAction; it is set in the constructor and stays writable
 * afterwards.
 */
using System;

namespace SelleVan.Editing
{
    public class TimelineChangedEventArgs : EventArgs
    {
        public TimelineChangedEventArgs(TimelineChangeAction type)
        {
            this.Type = type;
        }

        public TimelineChangeAction Type { get; set; }
    }
}
