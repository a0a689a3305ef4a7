using System;
using System.Collections.Generic;
using SelleVan.Common;

namespace SelleVan.Movie.Interface
{
    /// <summary>
    /// This event will be fired when movie changed.
    /// </summary>
    public class MovieChangedEvent : CompositeWpfEvent<MovieChangedEventArgs>
    {
    }

    /// <summary>
    /// This class is used for event argument of changed event of movie.
    /// </summary>
    public class MovieChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public MovieChangedEventArgs()
        {
        }
    }


    /// <summary>
    /// This event will be fired when selected MovieItems changed.
    /// </summary>
    public class MovieSelectedChangedEvent : CompositeWpfEvent<MovieSelectedChangedEventArgs>
    {
    }

    /// <summary>
    /// Event arguments for MovieSelectedChangedEvent.
    /// </summary>
    public class MovieSelectedChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public MovieSelectedChangedEventArgs(List<IMovieItem> oldItems, List<IMovieItem> newItems)
        {
            OldSelectedItems = oldItems;
            NewSelectedItems = newItems;
        }

        /// <summary>
        /// Gets the MovieItem list that are selected befare the selected changing.
        /// </summary>
        public List<IMovieItem> OldSelectedItems { get; private set; }

        /// <summary>
        /// Gets the Movie List that are selected after the selected changing.
        /// </summary>
        public List<IMovieItem> NewSelectedItems { get; private set; }
    }


    /// <summary>
    /// This event will be fired when the time show style in time line changed.
    /// </summary>
    public class MovieTimeShowChangedEvent : CompositeWpfEvent<MovieTimeShowChangedEventArgs>
    {
    }

    /// <summary>
    /// Event arguments for the MovieTimeShowChangedEvent.
    /// </summary>
    public class MovieTimeShowChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public MovieTimeShowChangedEventArgs(long oldTime, long newTime)
        {
            OldTime = oldTime;
            NewTime = newTime;
        }

        /// <summary>
        /// Gets the method of time-show before the changing.
        /// </summary>
        public long OldTime { get; private set; }

        /// <summary>
        /// Gets the method of time-show after the changing.
        /// </summary>
        public long NewTime { get; private set; }
    }


    /// <summary>
    /// This event will be fired when various edit tools changed.
    /// </summary>
    public class MovieEditToolChangedEvent : CompositeWpfEvent<MovieEditToolChangedEventArgs>
    {
    }

    /// <summary>
    /// Event args of the MovieEditToolChangedEvent.
    /// </summary>
    public class MovieEditToolChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MovieEditToolChangedEventArgs(EditToolType oldTool, EditToolType newTool)
        {
            OldTool = oldTool;
            NewTool = newTool;
        }

        /// <summary>
        /// Gets the edit tool type before the timeline changed mode.
        /// </summary>
        public EditToolType OldTool { get; private set; }

        /// <summary>
        /// Gets the new edit tool type after the timeline changed.
        /// </summary>
        public EditToolType NewTool { get; private set; }
    }
}
