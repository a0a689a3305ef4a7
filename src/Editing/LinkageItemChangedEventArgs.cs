/*
 * Event data carrying one SourceItem; it is set in the constructor and stays writable afterwards.
 */
using System;

namespace SelleVan.Editing
{
    internal class LinkageItemChangedEventArgs : EventArgs
    {
        public LinkageItemChangedEventArgs(SourceItem sourceItem)
        {
            SourceItem = sourceItem;
        }

        public SourceItem SourceItem { get; set; }
    }
}
