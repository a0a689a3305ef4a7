/*
 * Immutable event data holding a single duration value, stored exactly as the caller passed it.
 */
using System;

namespace SelleVan.Editing
{
    public class TimelineDurationChangeEventArgs : EventArgs
    {
        private long _duration;

        public TimelineDurationChangeEventArgs(long duration)
        {
            _duration = duration;
        }

        public long Duration
        {
            get { return _duration; }
        }
    }
}
