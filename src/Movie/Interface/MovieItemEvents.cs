using System;
using System.Collections.Generic;
using SelleVan.Common;

namespace SelleVan.Movie.Interface
{
    /// <summary>
    /// This event will be fired when a new MovieItem added to the movie collection.
    /// </summary>
    public class ItemAddedEvent : CompositeWpfEvent<ItemAddedEventArgs>
    {
    }

    /// <summary>
    /// Event arguments for ItemAddedEvent.
    /// </summary>
    public class ItemAddedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the MovieItem list that has been added to movie.
        /// </summary>
        public List<IMovieItem> AddedItems { get; private set; }

        public ItemAddedEventArgs(List<IMovieItem> movieItems)
        {
            AddedItems = movieItems;
        }
    }


    /// <summary>
    /// This event will be fired when there is action in MovieItem properties'change.
    /// </summary>
    public class ItemActionEvent : CompositeWpfEvent<ItemActionEventArgs>
    {
    }

    /// <summary>
    /// Event arguments for the ItemActionEvent.
    /// </summary>
    public class ItemActionEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ItemActionEventArgs(ItemAction action, IMovieItem item = null, long startPos = -1, long stopPos = -1)
        {
            Action = action;
            Item = item;
            StartPos = startPos;
            StopPos = stopPos;
        }

        /// <summary>
        /// Gets or sets the action of MovieItems have been changed.
        /// </summary>
        public ItemAction Action { get; private set; }

        /// <summary>
        /// Gets or sets the IMovieItem if the action is add/remove item.
        /// </summary>
        public IMovieItem Item { get; private set; }

        /// <summary>
        /// Gets or sets the start position of the item changing, like copy, paste, splitasset actions.
        /// </summary>
        public long StartPos { get; private set; }

        /// <summary>
        /// Gets or sets the stoping position of the item changing.
        /// </summary>
        public long StopPos { get; private set; }
    }
}
