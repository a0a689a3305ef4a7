/*
 * Event data describing a change to a set of VisualItems: the action taken plus lists of new and
 * old items.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SelleVan.Editing
{
    internal sealed class NotifyItemsChangedEventArgs : EventArgs
    {
        internal NotifyItemsChangedEventArgs()
        {
        }

        internal NotifyItemsChangedEventArgs(NotifyItemsChangedAction action, IList<VisualItem> newItems, IList<VisualItem> oldItems)
        {
            Action = action;
            NewItems = newItems;
            OldItems = oldItems;
        }

        /// <summary>
        /// Single-item form: a Remove action puts the item into OldItems and leaves NewItems null.
        /// Every other action puts it into NewItems and leaves OldItems null, so readers must
        /// null-check whichever list they do not expect.
        /// </summary>
        internal NotifyItemsChangedEventArgs(NotifyItemsChangedAction action, VisualItem changedItem)
        {
            Action = action;
            if (Action == NotifyItemsChangedAction.Remove)
            {
                OldItems = new List<VisualItem>();
                OldItems.Add(changedItem);
            }
            else
            {
                NewItems = new List<VisualItem>();
                NewItems.Add(changedItem);
            }
        }

        //
        // Summary:
        //     New items involved in the change.
        internal IList<VisualItem> NewItems { get; private set; }
        //
        // Summary:
        //     Old items involved in the change.
        internal IList<VisualItem> OldItems { get; private set; }
        //
        // Summary:
        //     The action that caused the event.
        internal NotifyItemsChangedAction Action { get; private set; }
    }
}
