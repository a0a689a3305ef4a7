/*
 * Defines the flag sets and the player contract for previewing a clip before it is trimmed. A
 * caller opens a source with one of the Open or OpenMovie overloads, which take a path, an asset
 * id, an image, or separate video and audio. It then drives playback with play, pause, stop,
 * frame-step, speed and seek calls, and reads position, duration and capabilities back. Every
 * command reports success as a bool instead of throwing. State changes reach the caller through
 * StateUpdated. The viewer has both Close and IDisposable.Dispose.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using SelleVan.Assets.Interface;
using SelleVan.Assets;
using SelleVan.Preview.Interface;
using SelleVan.Utilities;

namespace SelleVan.Editing
{
    /// <summary>
	/// MediaType of media file
	/// </summary>
    [FlagsAttribute]
    public enum MediaType
    {
        /// <summary>
        /// Each kind is a single bit so kinds combine: a clip with picture and sound is Video |
        /// Audio = 0x03, and None (0) means no kind is known.
        /// </summary>
        None = 0x00,

        Video = 0x01,
        Audio = 0x02,
        Image = 0x04
    }

    /// <summary>
    /// Playback capabilities
    /// </summary>
    [Flags]
    public enum PlaybackCapability
    {
        /// <summary>
        /// One bit per operation: a player that can play, pause and seek reports CanPlay | CanPause
        /// | CanSeek = 0x01 | 0x02 | 0x08 = 0x0B.
        /// </summary>
        None = 0x00,

        CanPlay = 0x01,
        CanPause = 0x02,
        CanStop = 0x04,
        CanSeek = 0x08,
        CanChangeSpeed = 0x10,
        CanStepForward = 0x20,
        CanStepBackward = 0x40,
    }

    /// <summary>
    /// Indicate the interface of pre-trim-view
    /// </summary>
    public interface IPreTrimViewer : IDisposable
    {
        /// <summary>
        /// Open a movie by file name
        /// </summary>
        /// <param name="fileName">the file name of movie</param>
        /// <returns>open success or not</returns>
        bool OpenMovie(string fileName);

		/// <summary>
        /// Open a movie by file name
        /// Whether to use previous threads, true: used asynchronous thread, false: use main thread
        /// </summary>
        bool OpenMovie(string fileName, bool async);

        /// <summary>
        /// Open a external media by file name
        /// 1, Video should be called this
        /// 2, Image should be called this. 
        /// 3, Only external movie call this
        /// </summary>
        /// <param name="fileName">the file name of movie</param>
        /// <param name="mediaType">the type of movie</param>
        /// <returns>open success or not</returns>
        bool OpenMovie(string fileName, AssetType mediaType);

        /// <summary>
        /// Open a media by clip asset id
        /// </summary>
        /// <param name="assetID">the id of clip</param>
        /// <returns>open success or not</returns>
        bool Open(AssetId assetID);

        /// <summary>
        /// Open a media by clip asset id and it's really media type
        /// </summary>
        /// <param name="assetID">the id of clip</param>
        /// <param name="mediaType">the type of movie</param>
        /// <returns>open success or not</returns>
        bool Open(AssetId assetID, AssetType mediaType);

        /// <summary>
        /// Open a media by video clip id and audio clip id
        /// </summary>
        /// <param name="videoAssetID">the id of video clip</param>
        /// <param name="audioAssetID">the id of audio clip</param>
        /// <returns>open success or not</returns>
        bool Open(AssetId videoAssetID, AssetId audioAssetID);

        /// <summary>
        /// Open media by video file and audio file
        /// </summary>
        /// <param name="videoFile">the file name of video</param>
        /// <param name="audioFile">the file name of audio</param>
        bool Open(string videoFile, string audioFile);

        /// <summary>
        /// Open image by file name
        /// </summary>
        /// <param name="fileName">the file name of image</param>
        /// <returns>open success or not</returns>
        bool OpenImage(string fileName);

        /// <summary>
        /// Play the media
        /// </summary>
        bool PlayMovie();

        /// <summary>
        /// Stop the media
        /// </summary>
        bool StopMovie();

        /// <summary>
        /// Pause the movie
        /// </summary>
        bool PauseMovie();

        /// <summary>
        /// Reports success as a bool like the other commands, and is a separate call from Dispose.
        /// </summary>
        bool Close();

        /// <summary>
        /// Step the playback by one frame
        /// </summary>
        /// <param name="forward">Frame-step forward</param>
        bool PlayByFrameStep(bool forward);

        /// <summary>
        ///  Sets the rate at which the segment is played back on the current track.
        /// </summary>
        bool SetPlaySpeed(double ratio);

        /// <summary>
        /// Set current position to a new value
        /// </summary>
        bool SetCurrentPosition(long pos);

		/// <summary>
        /// set window size for auto-adjusting the video size
        /// </summary>
        bool SetWindowSize(int width, int height);

        /// <summary>
        /// set the preview to mute
        /// </summary>
        bool SetMute(bool mute);

        /// <summary>
        /// get current position for playtracker
        /// </summary>
        long GetCurrentPosition();

        /// <summary>
        /// Read-side counterpart of SetPlaySpeed.
        /// </summary>
        double GetCurrentPlaySpeed();

        /// <summary>
        /// Returns a PlaybackCapability combination. Test a single bit with a mask, for example
        /// (caps &amp; PlaybackCapability.CanSeek) != 0.
        /// </summary>
        PlaybackCapability GetPlaybackCapability();

        /// <summary>
        /// Gets the duration of the media that is playing on the current track, in reference time (100 nanosecond) units.
        /// </summary>
        long MediaDuration
        {
            // In 100-nanosecond units, a 10-second clip reads 10 × 10,000,000 = 100,000,000.
            get;
        }

        /// <summary>
        /// In reference clock, the granularity to update progress data
        /// </summary>
        uint ProgressUpdateFrequency
        {
            // Uses the same reference clock, where 10,000,000 units make one second, so that value
            // requests progress once per second.
            get;
            set;
        }

        /// <summary>
        /// Window handle (HWND) for the video output, held as an IntPtr.
        /// </summary>
        IntPtr PreviewHWnd
        {
            get;
            set;
        }

        /// <summary>
        /// Takes a window handle and a device-context handle, both as IntPtr, to repaint the
        /// current video into that window.
        /// </summary>
        void RepaintVideo(IntPtr hwnd, IntPtr hdc);

        /// <summary>
        /// Raised with PlaybackEventArgs through the StateUpdatedEventHandler delegate declared
        /// below.
        /// </summary>
        event StateUpdatedEventHandler StateUpdated;
    }

    /// <summary>
    /// Indicate arguments of state updated
    /// </summary>
    public delegate void StateUpdatedEventHandler(object sender, PlaybackEventArgs e);
}
