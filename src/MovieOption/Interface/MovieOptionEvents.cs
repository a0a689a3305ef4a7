using System;
using SelleVan.Common;

namespace SelleVan.MovieOption.Interface
{
    /// <summary>
    /// This event will be fired when movie output option has changed.
    /// </summary>
    public class MovieOptionChangedEvent : CompositeWpfEvent<MovieOptionChangedEventArgs>
    {
    }

    /// <summary>
    /// Event arguments for MovieOptionChangedEvent.
    /// </summary>
    public class MovieOptionChangedEventArgs : EventArgs
    {
        IMovieSetting oldSetting;
        /// <summary>
        /// Gets the setting before changing.
        /// </summary>
        public IMovieSetting OldSetting
        {
            get { return oldSetting; }
        }

        IMovieSetting newSetting;
        /// <summary>
        /// Gets the setting after changing.
        /// </summary>
        public IMovieSetting NewSetting
        {
            get { return newSetting; }
        }

        /// <summary>
        /// COnstructor.
        /// </summary>
        public MovieOptionChangedEventArgs(IMovieSetting olds, IMovieSetting news)
        {
            oldSetting = olds;
            newSetting = news;
        }
    }
}
