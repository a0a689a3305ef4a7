/*
 * Extension methods over Timeline that find or create empty tracks, walk every track to check or
 * remove items by asset ID, rescale tracks and mark points after a frame-rate change, pair video
 * items with their audio, and shift or cut time ranges. The scans run from index Count - 3 or
 * Count - 2 down to 1, so index 0 and the topmost one or two tracks are never examined. Each
 * VideoTrack owns an AudioTrack that most methods process next to it. When no empty track
 * qualifies, the finders append a new VideoTrack through AddTrack and return it or its AudioTrack.
 */
using System;
using System.Collections.Generic;
using SelleVan.Common;
using SelleVan.Assets.Interface;
using SelleVan.Movie.Interface;
using SelleVan.Editing.Internal;

namespace SelleVan.Editing.Extensions
{
    public static class TimelineExtensions
    {
        /// <summary>
        /// Currently only search one empty video track from down to up by skipping 2 at the top
        /// </summary>
        public static VideoTrack GetEmptyVideoTrack(this Timeline timeline)
        {
            //find an empty track from depth to top
            for (int index = timeline.Tracks.Count - 3; index > 0; index--)
            {
                // With 6 tracks the loop reads indices 3, 2 and 1, and the first visible
                // VideoTrack with no items, from the highest index down, is returned. With fewer
                // than 4 tracks nothing is read.
                var track = timeline.Tracks[index] as VideoTrack;
                if (track != null && track.IsVisible && track.Items.Count==0)
                    return track;
            }

            // Reached when no track qualifies; the new track is added to the timeline before it is
            // returned, so each call without a free track grows the timeline by one.
            var newTrack = new VideoTrack(string.Empty);
            timeline.AddTrack(newTrack);
            return newTrack;
        }

        /// <summary>
        /// Currently only search one empty audio track from down to up by skipping 2 at the top
        /// </summary>
        public static AudioTrack GetEmptyAudioTrack(this Timeline timeline)
        {
            //for Video Tracks
            for (int index = timeline.Tracks.Count - 3; index > 0; index--)
            {
                // Only the AudioTracks of VideoTracks in this index range are tried; any other
                // track type at these indices is passed over.
                var track = timeline.Tracks[index] as VideoTrack;
                if (track != null && track.AudioTrack.IsVisible && track.AudioTrack.Items.Count==0)
                    return track.AudioTrack;
            }

            //for Music Track
            if (timeline.MusicTrack.IsVisible && timeline.MusicTrack.Items.Count == 0)
                return timeline.MusicTrack;
            //for Narration Track
            if (timeline.NarrationTrack.IsVisible && timeline.NarrationTrack.Items.Count == 0)
                return timeline.NarrationTrack;

            //If not exist an empty track ,create a new VideoTrack for AudioTrack
            var newTrack = new VideoTrack(string.Empty);
            // The new VideoTrack comes with its own AudioTrack, and that AudioTrack is what this
            // method returns.
            timeline.AddTrack(newTrack);
            return newTrack.AudioTrack;
        }

        internal static AudioTrack GetEmptyAudioTrackByIndex(this Timeline timeline, int index)
        {
            // videoTrackCount is the number of indices the loop visits. With 7 tracks it is 4 and
            // i runs 4, 3, 2, 1, so index 0 picks i = 4 and index 2 picks i = 2. An index of 4 or
            // more, or below 0, matches nothing, and the method falls back to the music track.
            // With 3 or fewer tracks the loop never runs, so the modulo is never taken with zero.
            int videoTrackCount = timeline.Tracks.Count - 3;

            //for Video Tracks
            for (int i = timeline.Tracks.Count - 3; i > 0; i--)
            {
                if (i % videoTrackCount == index)
                {
                    //in express mode, skip the movie's front-cover track
                    if (timeline.MovieMode == MovieMode.ExpressMode && i == timeline.Tracks.Count - 4)
                    {
                        // In ExpressMode the track at Count - 4 is passed over even when it
                        // matches and is empty.
                        continue;
                    }
                    var track = timeline.Tracks[i] as VideoTrack;
                    if (track != null && track.AudioTrack.IsVisible && track.AudioTrack.Items.Count == 0)
                    {
                        return track.AudioTrack;
                    }
                }
            }
            
            //for Music Track
            if (timeline.MusicTrack.IsVisible && timeline.MusicTrack.Items.Count == 0)
                return timeline.MusicTrack;
            //for Narration Track
            if (timeline.NarrationTrack.IsVisible && timeline.NarrationTrack.Items.Count == 0)
                return timeline.NarrationTrack;

            //If not exist an empty track ,create a new VideoTrack for AudioTrack
            var newTrack = new VideoTrack(string.Empty);
            timeline.AddTrack(newTrack);
            return newTrack.AudioTrack;
        }

        internal static VideoTrack GetEmptyVideoTrackByIndex(this Timeline timeline, int index)
        {
            // VideoTracks are gathered from index Count - 3 down to 1, so list position 0 holds
            // the highest of them.
            List<VideoTrack> videoTrackList = new List<VideoTrack>();
            //find an empty track from depth to top
            for (int i = timeline.Tracks.Count - 3; i > 0; i--)
            {
                VideoTrack videoTrack = timeline.Tracks[i] as VideoTrack;
                if (videoTrack != null)
                    videoTrackList.Add(videoTrack);
            }

            var videoTrackListCount = videoTrackList.Count;
            
            // Guards the modulo below against a zero count.
            if (videoTrackListCount > 0)
            {
                for (int i = 0; i < videoTrackListCount; i++)
                {
                    // For i below the list count, i % count equals i, so only list position index
                    // is tried. With VideoTracks at 4, 3, 2 and 1, index 1 means track 3. Unlike
                    // GetEmptyAudioTrackByIndex, index counts list positions, not raw track
                    // indices.
                    if (i % videoTrackListCount == index)
                    {
                        var videoTrack = videoTrackList[i];
                        if (videoTrack.IsVisible && videoTrack.Items.Count == 0)
                        {
                            return videoTrack;
                        }
                    }
                }
            }
            

            // Also reached when index is negative or not below the count, or when the chosen track
            // is hidden or has items.
            var newVideoTrack = new VideoTrack(string.Empty);
            timeline.AddTrack(newVideoTrack);
            return newVideoTrack;
        }

        public static void UpdateItemsAssetID(this IMovie movie)
        {
            // The as-cast yields null for an IMovie that isn't a Timeline, and the Timeline
            // overload then does nothing.
            UpdateItemsAssetID(movie as Timeline);
        }

        public static void UpdateItemsAssetID(this Timeline timeline)
        {
            if (timeline != null)
            {
                foreach (var track in timeline.Tracks)
                {
                    for (int i = 0; i < track.Items.Count; i++)
                    {
                        var item = track.Items[i];

                        if (item is AVFileItem)
                        {
                            // A false result steps i back so the same position is read again. If
                            // the check has taken the item out of Items, the next item has moved
                            // into that position and would otherwise be skipped.
                            if (!(item as AVFileItem).CheckItemAssetID(timeline))
                                i--;
                        }
                        else if (item is ImageItem)
                        {
                            if (!(item as ImageItem).CheckItemAssetID(timeline))
                                i--;
                        }
                        else if (item is PlaceholderItem)
                        {
                            (item as PlaceholderItem).CheckItemAssetID(timeline);
                        }
                        else if (item is CompositeItem)
                        {
                            (item as CompositeItem).CheckItemAssetID(timeline);
                        }
                    }

                    // The owned AudioTrack is walked the same way, but only its AVFileItem entries
                    // are checked.
                    if (track is VideoTrack)
                    {
                        AudioTrack audioTrack = (track as VideoTrack).AudioTrack;
                        for(int i = 0; i < audioTrack.Items.Count;i ++)
                        {
                            var audioItem = audioTrack.Items[i];

                            if (audioItem is AVFileItem)
                            {
                                if (!(audioItem as AVFileItem).CheckItemAssetID(timeline))
                                    i--;
                            }
                            
                        }
                    }
                }
            }
        }

        public static void RemoveItemsByAssetID(this Timeline timeline, IList<AssetId> assetIDList, Action<VisualItem> removeFunc = null)
        {
            // Timelines in ExpressMode use Express removal; every other mode uses Normal.
            var mode = TrackOperateMode.Normal;

            if (timeline.MovieMode == MovieMode.ExpressMode)
                mode = TrackOperateMode.Express;

            // Each ID makes a full pass over AllTracks, so the work grows with the number of IDs
            // times the number of items.
            foreach (var id in assetIDList)
            {
                //find the items with the specified AssetID in all tracks
                foreach (var track in timeline.AllTracks)
                {
                    if (track is VideoTrack)
                    {
                        // Iterates a copy of Items so that removing an item does not disturb the
                        // enumeration.
                        foreach (var item in new List<VisualItem>(track.Items))
                        {
                            //if found, removed directly
                            if (item.AssetID == id)
                            {
                                // A given removeFunc replaces track.Remove only for video-track
                                // items; audio-track items below are always removed with
                                // track.Remove.
                                if (removeFunc != null)
                                {
                                    removeFunc(item);
                                }
                                else
                                {
                                    track.Remove(item, mode);
                                }
                                
                            }
                            else if (item is CompositeItem)
                            {
                                CompositeItem citem = item as CompositeItem;
                                var duration = item.Duration;

                                foreach (var nestedItem in new List<VisualItem>(citem.NestedItems))
                                {
                                    if (nestedItem.AssetID == id)
                                    {
                                        // A matching item nested in a composite is not removed. It
                                        // is replaced by a black background image for the
                                        // timeline's aspect ratio that keeps the nested item's
                                        // start, duration and frame rate. When the image ID comes
                                        // back null, the nested item stays. One image is created
                                        // for each match.
                                        AssetId blackBackgroundImageAssetId = TimelineHelpers.CreateBlackBackgroundImage(timeline.MyLibrary, timeline.MySetting.AspectRatio.DoubleValue);

                                        if (blackBackgroundImageAssetId != null)
                                        {
                                            var imageItem = new ImageItem(blackBackgroundImageAssetId, nestedItem.StartTime, nestedItem.Duration, nestedItem.FrameRate);
                                            citem.ReplaceItem(nestedItem, imageItem);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    
                    else if (track is AudioTrack)
                    {
                        foreach (var item in new List<VisualItem>(track.Items))
                        {
                            //if found, removed directly
                            if (item.AssetID == id)
                            {
                                track.Remove(item, mode);
                            }
                        }
                    }
                }
            }
        }

        public static void UpdateItemsFrameRate(this IMovie movie, double oldFrameRate, double newFrameRate)
        {
            UpdateItemsFrameRate(movie as Timeline, oldFrameRate, newFrameRate);
        }

        public static void UpdateItemsFrameRate(this Timeline timeline, double oldFrameRate, double newFrameRate)
        {
            if (timeline != null)
            {
                // Returns at once when the two rates are close by DoubleUtilities.AreMoreClose,
                // leaving tracks, marks, IsModified and the undo history untouched.
                if (DoubleUtilities.AreMoreClose(oldFrameRate, newFrameRate))
                {
                    return;
                }

                foreach (var track in timeline.Tracks)
                {
                    // Every track, and the AudioTrack of every VideoTrack, takes the new rate.
                    track.FrameRate = newFrameRate;

                    if (track is VideoTrack)
                    {
                        (track as VideoTrack).AudioTrack.FrameRate = newFrameRate;
                    }
                }

                // Duration is recomputed after the rates change, and the change notification fires
                // only when the value differs.
                var timelineDuration = timeline.GetDuration(false);
                if (timeline.Duration != timelineDuration)
                {
                    timeline.Duration = timelineDuration;
                    timeline.NotifyDurationChanged(timelineDuration);
                }

                // Get durationFrameCount Count at markIn and markOut accurately and shouldn't round the durationFrameCount
                // case 8559
                var durationTimeIn = RefTime.FrameCountToDuration(timeline.MarkIn, oldFrameRate);
                // Converting through time: a MarkIn of 300 at 30 fps is 10 s, which becomes 250
                // frames at 25 fps.
                timeline.MarkIn = RefTime.DurationToFrameCount(durationTimeIn, newFrameRate);

                var durationTimeOut = RefTime.FrameCountToDuration(timeline.MarkOut, oldFrameRate);
                timeline.MarkOut = RefTime.DurationToFrameCount(durationTimeOut, newFrameRate);

                // Set only after the tracks, duration and both marks have been converted.
                timeline.IsModified = true;
                timeline.UndoHistory.Flush();
            }
        }

        internal static void BuildItemsLinkageInformation(this Timeline timeline)
        {
            if (timeline == null)
            {
                return;
            }

            foreach (var track in timeline.Tracks)
            {
                if (track is VideoTrack)
                {
                    VideoTrack videoTrack = track as VideoTrack;
                    // VideoTracks without an AudioTrack are skipped.
                    if (videoTrack.AudioTrack != null)
                    {
                        foreach (var videoItem in videoTrack.Items)
                        {
                            SourceItem sourceVideoItem = videoItem as SourceItem;

                            if (sourceVideoItem != null)
                            {
                                foreach (var audioItem in videoTrack.AudioTrack.Items)
                                {
                                    SourceItem sourceAudioItem = audioItem as SourceItem;

                                    // A video item and an audio item from the same VideoTrack's
                                    // AudioTrack are linked to each other when both are
                                    // SourceItems with equal Name and StartTime. Each match
                                    // overwrites the link, so a video item with several matches
                                    // ends up linked to the last one. Items with no match keep
                                    // whatever LinkedItem they had.
                                    if (sourceAudioItem != null && sourceVideoItem.Name == sourceAudioItem.Name
                                        && sourceVideoItem.StartTime == sourceAudioItem.StartTime)
                                    {
                                        sourceVideoItem.LinkedItem = sourceAudioItem;
                                        sourceAudioItem.LinkedItem = sourceVideoItem;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get index for first video track which is not empty
        /// </summary>
        /// <returns>
        /// >=0: normal track index.
        /// -1: The track with storyboard clip is invisiable
        /// -2: The track with storyboard clip is locked(still visiable)
        /// </returns>
        public static int GetFirstNonEmptyVideoTrackIndex(this Timeline timeline)
        {
            if (timeline != null)
            {
                VideoTrack videoTrack = GetFirstNonEmptyVideoTrack(timeline);
                if (videoTrack != null)
                {
                    // Visibility is tested before the lock, so a track that is both hidden and
                    // locked gives -1.
                    if (!videoTrack.IsItemsVisible)
                    {
                        return -1;
                    }

                    else if (videoTrack.IsItemsLocked)
                    {
                        return -2;
                    }

                    return timeline.Tracks.IndexOf(videoTrack);
                }
            }

            // 0 is also returned for a null timeline or when no video track has content.
            return 0;
        }

        internal static VideoTrack GetFirstNonEmptyVideoTrack(this Timeline timeline)
        {
            if (timeline != null)
            {
                // This scan starts at Count - 2, one index higher than the empty-track finders,
                // and stops above index 0. The first VideoTrack with content, counted from the
                // top, is returned.
                for (int index = timeline.Tracks.Count - 2; index > 0; index--)
                {
                    var track = timeline.Tracks[index];

                    // Get DurationWithInvisibleItems instead of Duration for case 5504
                    if ((track is VideoTrack) && (track.DurationWithInvisibleItems > 0))
                    {
                        return track as VideoTrack;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Shift all items forward or backward.
        /// only shift tracks unlocked
        /// </summary>
        public static void ShiftAllItems(this Timeline timeline, long startTime, long offset)
        {
            if (timeline != null)
            {
                foreach (Track track in timeline.Tracks)
                {
                    if (!track.IsItemsLocked)
                    {
                        track.Shift(startTime, offset);
                    }

                    var videoTrack = track as VideoTrack;
                    // The owned AudioTrack follows its own IsItemsLocked, not the video track's,
                    // so audio can move under a locked video track and stay fixed under an
                    // unlocked one.
                    if (videoTrack != null && !videoTrack.AudioTrack.IsItemsLocked)
                    {
                        videoTrack.AudioTrack.Shift(startTime, offset);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the items from startTime to startTime + offset
        /// </summary>
        public static void ShiftRemove(this Timeline timeline, long startTime, long offset)
        {
            if (timeline != null)
            {
                foreach (Track track in timeline.Tracks)
                {
                    // SubtitleTrack entries are skipped. Unlike ShiftAllItems, no lock is checked
                    // here, so locked tracks and their AudioTracks are also passed to ShiftRemove.
                    if (!(track is SubtitleTrack))
                    {
                        track.ShiftRemove(startTime, offset);
                        var videoTrack = track as VideoTrack;
                        if (videoTrack != null)
                        {
                            videoTrack.AudioTrack.ShiftRemove(startTime, offset);
                        }
                    }
                }
            }
        }
    }
}
