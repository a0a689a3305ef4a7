/*
 * Playback contract: reports position and state, opens a file or an NEE timeline, plays, pauses,
 * stops, refreshes, seeks and closes.
 */
using SelleVan.Common;
using SelleVan.Editing.Serialization;
using NeeLib = NEE;

namespace SelleVan.Preview.Interface
{
    public interface IPlaybackController
    {
        long Position { get; }
        PlaybackState State { get; }
        void OpenFile(string file);
        void OpenNeTimeline(NeeLib.INeTimeline timeline);
        /// <summary>
        /// isNeedRebuild defaults to false, so callers that omit it pass only the playback-state
        /// flag.
        /// </summary>
        void UpdateCurrentTimeline(bool playbackStateChanged, bool isNeedRebuild = false);
        void Play();
        void Pause();
        void Stop();  
        void Refresh();       
        void Seek(long position, bool async);
        void Close();
    }
}
