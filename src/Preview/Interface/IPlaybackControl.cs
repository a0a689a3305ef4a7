using Ellemex.EditingEngine;
using NEE;


namespace SelleVan.Preview.Interface {
    /// <summary>
    /// Playback control interface.
    /// </summary>
    public interface IPlaybackControl {
        /// <summary>
        /// Playback position.
        /// </summary>
        long Position { get; }

        /// <summary>
        /// Playback state.
        /// </summary>
        PlaybackState State { get; }

        /// <summary>
        /// Open a file for playback.
        /// </summary>
        /// <param name="file">file full path</param>
        void OpenFile( string file );

        /// <summary>
        /// Open NeTimeline for playback.
        /// </summary>
        /// <param name="timeline">NeTimeline instance.</param>
        void OpenNeTimeline( INeTimeline timeline );

        /// <summary>
        /// Playback current selected timeline.
        /// </summary>
        void UpdateCurrentTimeline( bool playbackStateChanged );
        
        /// <summary>
        /// Playback manager start,
        /// </summary>
        void Play();

        /// <summary>
        /// Playback manager pause.
        /// </summary>
        void Pause();

        /// <summary>
        /// Playback mananger stop.
        /// </summary>
        void Stop();

        /// <summary>
        /// Refresh playback manager, will keep the playback state, 
        /// that's to say, the state is not changed.
        /// </summary>
        void Refresh();
        
        /// <summary>
        /// Playback manager seek to the position for preview.
        /// </summary>
        void Seek( long position, bool async );

        /// <summary>
        /// Playback manager close.
        /// </summary>
        void Close();
        
    }
}
