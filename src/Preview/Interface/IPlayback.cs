using System;
using Ellemex.EditingEngine;
using NEE;

namespace SelleVan.Preview.Interface {

    /// <summary>
    /// Playback event.
    /// </summary>
    public enum PlaybackEvent {

        /// <summary>
        /// Unknown command.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Position changed command.
        /// </summary>
        PositionChanged = 1,

        /// <summary>
        /// On media opened.
        /// </summary>
        MediaOpened = 2,

        /// <summary>
        /// Media updated event.
        /// </summary>
        MediaUpdated = 3,

        /// <summary>
        /// Media failed event.
        /// </summary>
        MediaFailed = 4,

        /// <summary>
        /// Media ended event.
        /// </summary>
        MediaEnded = 5,

        /// <summary>
        /// Media closed event.
        /// </summary>
        MediaClosed = 6,

        /// <summary>
        /// Playback state has changed.
        /// </summary>
        StateChanged = 7,

        /// <summary>
        /// Image updated.
        /// </summary>
        ImageUpdated = 8,

        /// <summary>
        /// Out of memory event.
        /// </summary>
        OutOfMemory = 9,

        /// <summary>
        /// Not enough physical memory event.
        /// </summary>
        NotEnoughPhysicalMemory = 10,

        /// <summary>
        /// Video updated event.
        /// </summary>
        VideoUpdated = 11,
        
        /// <summary>
        /// Background rendering state.
        /// </summary>
        BGRenderingState = 12
        
    }

    /// <summary>
    /// Playback state.
    /// </summary>
    public enum PlaybackState {

        /// <summary>
        /// Playback stops state.
        /// </summary>
        Stopped,

        /// <summary>
        /// The same as Stopped.
        /// </summary>
        Stop = Stopped,

        /// <summary>
        /// Playback pauses state.
        /// </summary>
        Paused,

        /// <summary>
        /// Playback running state.
        /// </summary>
        Running

    }

    /// <summary>
    /// Playback interface.
    /// </summary>
    public interface IPlayback : IBackgroundRender, IDisposable {

        /// <summary>
        /// Speed ratio.
        /// </summary>
        double SpeedRatio { get; set; }

        /// <summary>
        /// Playback volume.
        /// </summary>
        double Volume { get; set; }

        /// <summary>
        /// Playback event changed event handler.
        /// </summary>
        event EventHandler<PlaybackEventArgs> PlaybackEventChanged;

        /// <summary>
        /// Loads <see cref="NeTimeline"/> for playback.
        /// </summary>
        /// <param name="timeline">the NeTimeline to play.</param>
        /// <param name="frameRate">the timeline's framw rate</param>
        /// <param name="timelineId">the guid of timeline, the timeline changed event will reset the br</param>
        /// <param name="isForceRebuild">the flag that whether rebuild the graph</param>
        void Load( NeTimeline timeline, double frameRate, bool isForceRebuild, string timelineId );

        /// <summary>
        /// start play.
        /// </summary>
        void Play();

        /// <summary>
        /// Pause play.
        /// </summary>
        void Pause();

        /// <summary>
        /// Stop play.
        /// </summary>
        void Stop();

        /// <summary>
        /// Refresh playback, reset the player but keep the playback state.
        /// </summary>
        void Refresh();
        
        /// <summary>
        /// Seek position for play.
        /// </summary>
        void Seek( long position, bool async );

        /// <summary>
        /// Update audio format.
        /// </summary>
        /// <param name="timeline">NeTimeline</param>
        /// <param name="frameRate">timeline frame rate.</param>
        void UpdateAudioFormat(NeTimeline timeline, double frameRate);
    }
}
