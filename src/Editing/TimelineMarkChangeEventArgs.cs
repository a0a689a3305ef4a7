/*
 * Immutable event data pairing the kind of mark change with the new mark position; both are fixed
 * at construction and exposed read-only.
 */
using System;

namespace SelleVan.Editing
{
    public class TimelineMarkChangeEventArgs : EventArgs
    {
        private TimelineMarkChangeType _type;
        private long _newMark;

        public TimelineMarkChangeEventArgs(TimelineMarkChangeType type, long newMark)
        {
            _type = type;
            _newMark = newMark;
        }

        public TimelineMarkChangeType Type
        {
            get { return _type; }
        }

        public long NewMark
        {
            get { return _newMark; }
        }
    }
}
