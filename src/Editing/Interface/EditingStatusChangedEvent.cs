/*
 * Defines an event type, derived from CompositeWpfEvent, whose arguments record a status
 * transition as two EditingStatus values, the previous and the new one. Both are fixed at
 * construction and only readable afterwards.
 */
using System;
using SelleVan.Common;

namespace SelleVan.Editing.Interface
{
    public class EditingStatusChangedEvent : CompositeWpfEvent<EditingStatusChangedEventArgs>
    {
    }

    public class EditingStatusChangedEventArgs : EventArgs
    {
        private EditingStatus oldStatus;
        private EditingStatus newStatus;

        public EditingStatus OldStatus
        {
            get 
            {
                return this.oldStatus;
            }
        }

        public EditingStatus NewStatus
        {
            get
            {
                return this.newStatus;
            }
        }

        /// <summary>
        /// The values are stored unchanged, and nothing stops old and new from being equal.
        /// </summary>
        public EditingStatusChangedEventArgs(EditingStatus oldS, EditingStatus newS)
        {
            this.oldStatus = oldS;
            this.newStatus = newS;
        }
    }
}
