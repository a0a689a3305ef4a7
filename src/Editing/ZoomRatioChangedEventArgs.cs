/*
 * Carries the old and new zoom ratio and duration for a zoom change; the durations may be absent,
 * and all values are settable only inside the assembly.
 */
using System;

namespace SelleVan.Editing
{
    public sealed class ZoomRatioChangedEventArgs : EventArgs
    {
        public ZoomRatioChangedEventArgs()
        {
        }

        public double OldZoomRatio { get; internal set; }

        public double NewZoomRatio { get; internal set; }

        public long? OldDuration { get; internal set; }

        public long? NewDuration { get; internal set; }

        public ZoomRatioChangedType Type { get; internal set; }
    }
}
