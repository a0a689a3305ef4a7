using System;

namespace SelleVan.Editing
{
    public class DurationChangedEventArgs : EventArgs
    {
        public DurationChangedEventArgs()
        {
        }

        public DurationChangedEventArgs(DurationChangedAction action, long oldDuration, long newDuration)
        {
            Action = action;
            OldDuration = oldDuration;
            NewDuration = newDuration;
        }

        //
        // Summary:
        //     The action that caused the event.
        public DurationChangedAction Action { get; set; }

        //
        // Summary:
        // The duration before the change.
        public long OldDuration { get; set; }

        //
        // Summary:
        // The duration after the change.
        public long NewDuration { get; set; }
    }
}
