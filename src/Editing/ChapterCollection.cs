/*
 * An observable list of chapters that informs its ChapterManager after every change notification.
 * On add, remove and move, it first tells every chapter to refresh its default name, since those
 * names come from list positions, and then raises the range change. A reset only raises the range
 * change, and other actions are ignored.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace SelleVan.Editing
{
    internal class ChapterCollection : ObservableCollection<Chapter>
    {
        private ChapterManager _manager = null;
        internal ChapterManager ChapterManager 
        {
            // The manager must be assigned before the first change notification, or the getter
            // throws ArgumentNullException.
            get
            {
                if (_manager == null)
                {
                    throw new ArgumentNullException();
                }
                return _manager;
            }
            set
            {
                _manager = value;
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // The base runs first, so collection subscribers see the change before the name and
            // range notifications.
            base.OnCollectionChanged(e);

            NotifyCollectionChangedAction action = e.Action;
            switch (action)
            {
                case NotifyCollectionChangedAction.Reset:
                    this.ChapterManager.NotifyChapterRangeChanged();
                    break;
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Move:
                    // update name index of every chapter
                    foreach (Chapter chapter in this)
                    {
                        chapter.NotifyIndexChanged();
                    }
                    this.ChapterManager.NotifyChapterRangeChanged();
                    break;
                default:
                    break;
            }
        }
    }
}
