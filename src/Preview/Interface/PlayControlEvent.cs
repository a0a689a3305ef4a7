using System;

using SelleVan.Common;
using SelleVan.Movie.Interface;

namespace SelleVan.Preview.Interface
{
    #region PreTrimActionEvent
    /// <summary>
    /// This event will be fired when preciese trim action occurred.
    /// </summary>
    public class PreTrimActionEvent : CompositeWpfEvent<PreTrimActionEventArgs>
    {
    }

    /// <summary>
    /// Event args of PreTrimActionEvent.
    /// </summary>
    public class PreTrimActionEventArgs : EventArgs
    {
        PreTrimAction TrimAction;

        /// <summary>
        /// Gets or sets the precise trim action.
        /// </summary>
        public PreTrimAction PreTrimAction
        {
            get
            {
                return TrimAction;
            }
            private set
            {
                TrimAction = value;
            }
        }

        /// <summary>
        /// Gets or sets the first aditional parameter.
        /// </summary>
        public object Parameter1 { get; set; }

        /// <summary>
        /// Gets or sets the second additional parameter.
        /// </summary>
        public object Parameter2 { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public PreTrimActionEventArgs(PreTrimAction action)
        {
            this.PreTrimAction = action;
        }

        /// <summary>
        /// Construtor
        /// </summary>
        public PreTrimActionEventArgs(PreTrimAction action, object parameter1, object parameter2)
        {
            this.PreTrimAction = action;
            this.Parameter1 = parameter1;
            this.Parameter2 = parameter2;
        }
    }
    #endregion

    #region PlaybackTimeChangedEvent
    /// <summary>
    /// This event will be raised when the timeline runing.
    /// </summary>
    public class PlaybackTimeChangedEvent : CompositeWpfEvent<PlaybackTimeChangedEventArgs>
    {
    }

    /// <summary>
    /// Event args of the PlaybackTimeChangedEvent.
    /// </summary>
    public class PlaybackTimeChangedEventArgs : EventArgs
    {
        PlaybackState state;
        /// <summary>
        /// Gets the playback state.
        /// </summary>
        public PlaybackState State
        {
            get { return state; }
        }

        long position;
        /// <summary>
        /// Gets the current position of the playback.
        /// </summary>
        public long Position
        {
            get { return position; }
        }

        /// <summary>
        /// Constructor of PlaybackTimeChangedEventArgs.
        /// </summary>
        public PlaybackTimeChangedEventArgs(PlaybackState playbackState, long currentplayposition)
        {
            state = playbackState;
            position = currentplayposition;
        }
    }
    #endregion

    #region PreviewSelectedChangedEvent
    /// <summary>
    /// This event will be raised when the selected item changed.
    /// </summary>
    public class PreviewSelectedChangedEvent : CompositeWpfEvent<PreviewSelectedChangedEventArgs>
    {
    }
    /// <summary>
    /// Event args for PreviewSelectedChangedEvent.
    /// </summary>
    public class PreviewSelectedChangedEventArgs : EventArgs
    {
        ItemId itemID;
        /// <summary>
        /// Gets the new item id.
        /// </summary>
        public ItemId NewItem
        {
            get { return itemID; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public PreviewSelectedChangedEventArgs(ItemId ItemID)
        {
            itemID = ItemID;
        }
    }
    #endregion

    #region PlaybackStateChangedEvent
    /// <summary>
    /// This event will be raised when the playback state changed.
    /// </summary>
    public class PlaybackStateChangedEvent : CompositeWpfEvent<PlaybackStateChangedEventArgs>
    {
    }

    /// <summary>
    /// Event args for the PlaybackStateChangedEvent.
    /// </summary>
    public class PlaybackStateChangedEventArgs : EventArgs
    {
        PlaybackState state;
        /// <summary>
        /// Gets the playback state.
        /// </summary>
        public PlaybackState State
        {
            get { return state; }
        }

        long position;
        /// <summary>
        /// Gets the current position.
        /// </summary>
        public long Position
        {
            get { return position; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PlaybackStateChangedEventArgs(PlaybackState playbackState, long currentplayposition)
        {
            state = playbackState;
            position = currentplayposition;
        }
    }
    #endregion

    #region PlaybackCommandChangedEvent
    /// <summary>
    /// This event will be raised when the playback command changed.
    /// </summary>
    public class PlaybackCommandChangedEvent : CompositeWpfEvent<PlaybackCommandChangedEventArgs>
    {
    }

    /// <summary>
    /// Event args for the PlaybackCommandChangedEvent.
    /// </summary>
    public class PlaybackCommandChangedEventArgs : EventArgs
    {
        PlaybackCommand playbackCommand;
        /// <summary>
        /// Gets the playback command.
        /// </summary>
        public PlaybackCommand PlaybackCommand
        {
            get { return playbackCommand; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public PlaybackCommandChangedEventArgs(PlaybackCommand command)
        {
            playbackCommand = command;
        }
    }
    #endregion

    #region PreviewSliderSeekEvent
    public class PreviewSliderSeekEvent : CompositeWpfEvent<PreviewSliderSeekEventArgs>
    {
    }

    public class PreviewSliderSeekEventArgs : EventArgs
    {
        PreviewSliderSeekAction sliderSeekAction;
        public PreviewSliderSeekAction SliderSeekAction
        {
            get { return sliderSeekAction; }
        }
        
        public PreviewSliderSeekEventArgs(PreviewSliderSeekAction action)
        {
            sliderSeekAction = action;
        }
    }
    #endregion
}
