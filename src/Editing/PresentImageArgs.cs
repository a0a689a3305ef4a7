/*
 * Event data carrying a presentation timestamp and a position, both settable after construction.
 */
using System;

namespace SelleVan.Editing
{
    class PresentImageArgs : EventArgs
    {
        public PresentImageArgs(long pts, long position)
        {
            Pts = pts;
            Position = position;
        }
        public long Pts { get; set; }
        public long Position { get; set; }

    }
}
