/*
 * Keeps a main video track, its audio track and a list of registered overlay tracks aligned in
 * time while clips are added, replaced, removed, moved, cut, trimmed and given transitions. Each
 * edit on the video track is mirrored by shifting, trimming or removing items on the audio and
 * overlay tracks by the same amount at the same point. Music, narration, text and effect tracks
 * are reached through the timeline that owns the video track, and edits that change length also
 * refit the movie theme music there. Fade and cross transitions on video clips are copied onto
 * overlay items whose edges line up with the clip, and can be backed up by clip position and
 * restored after a reorder. Stretchable clips are watched for zoom ratio preview changes so
 * related text items are retimed. Overlay tracks must be registered with AddOverlayTrack before
 * the edits that should move them, and Dispose releases the event subscriptions.
 */
using SelleVan.Assets.Interface;
using SelleVan.Common;
using SelleVan.Editing.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace SelleVan.Editing
{
    /// <summary>
    /// Only the video track is stored; the audio track, timeline, music, narration and effect
    /// tracks are all reached through it. After Dispose sets it to null, any member that goes
    /// through the VideoTrack property throws.
    /// </summary>
    public sealed class ExpressTrackOperation : IDisposable
    {
        /// <summary>
        /// Set once by the constructor and cleared by Dispose; null also means the event handlers
        /// have been detached.
        /// </summary>
        private VideoTrack _videoTrack;
        /// <summary>
        /// Returned as is by OverlayTracks, so callers may add to it directly as well as through
        /// AddOverlayTrack. Every edit method walks this list in order.
        /// </summary>
        private IList<Track> _overlayTracks = new List<Track>();

        public ExpressTrackOperation(VideoTrack videoTrack)
        {
            _videoTrack = videoTrack;

            // A null track is accepted here and nothing is subscribed, but the VideoTrack property
            // throws on first use.
            if (_videoTrack != null)
            {
                // Clips already on the track are subscribed first; the collection handler attached
                // next covers clips added or removed later.
                SubscribeZoomRatioPreviewChangedEvent(_videoTrack.ReadOnlyItems.OfType<IStretchableItem>());
                ((INotifyCollectionChanged)_videoTrack.ReadOnlyItems).CollectionChanged += VideoTrack_CollectionChanged;
            }
        }

        /// <summary>
        /// Throws ArgumentNullException when the instance was built with a null track or has been
        /// disposed; the properties below all depend on it.
        /// </summary>
        public VideoTrack VideoTrack
        {
            get
            {
                if (_videoTrack == null)
                {
                    throw new ArgumentNullException("VideoTrack");
                }
                return _videoTrack;
            }
        }

        public AudioTrack AudioTrack
        {
            get { return this.VideoTrack.AudioTrack; }
        }

        public IList<VisualItem> VideoTrackItems
        {
            get { return this.VideoTrack.ReadOnlyItems; }
        }

        public IList<VisualItem> AudioTrackItems
        {
            get { return this.AudioTrack.ReadOnlyItems; }
        }

        public IList<Track> OverlayTracks
        {
            get { return _overlayTracks; }
        }

        /// <summary>
        /// Looked up on each access by walking the video track's parents, so the music, narration
        /// and effect properties below fail the same way if the track has no owning timeline.
        /// </summary>
        private Timeline Timeline
        {
            get { return this.VideoTrack.FindParent<Timeline>(); }
        }

        private AudioTrack MusicTrack
        {
            get { return this.Timeline.MusicTrack; }
        }

        private AudioTrack NarrationTrack
        {
            get { return this.Timeline.NarrationTrack; }
        }

        private EffectTrack EffecTrack
        {
            get { return this.Timeline.EffectTrack; }
        }

        /// <summary>
        /// Holds a cloned cross transition taken from the clip at the edit index, together with its
        /// start relative to that clip, so it can be placed onto whichever clip ends up at that
        /// index. Replace and Add(int, IList) set it to null at both their start and end.
        /// </summary>
        private TranInfo _preTransition = null;

        /// <summary>
        /// Replaces the clip at index with items[0]; any further entries in items are not used.
        /// When index equals the clip count, the only change made is dropping the fade-in of
        /// items[0] if the last clip has a fade-out. Afterwards theme music is refitted and a
        /// captured cross transition is reapplied to the clip at index.
        /// </summary>
        public void Replace(int index, IList<VisualItem> items, bool checkLinkItem = false, long exStartTime = 0, AudioItem newAudioItem = null)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            if (items == null || items.Count == 0)
            {
                throw new ArgumentNullException("items");
            }

            _preTransition = null;

            // Kept apart from index so the restore block below reads the position the edit started
            // at.
            int transitionIndex = index;

            ReadOnlyObservableCollection<VisualItem> visualItems = this.VideoTrack.ReadOnlyItems;

            if (index < visualItems.Count && index >= 0)
            {
                SourceItem oldItem = visualItems[index] as SourceItem;

                // Only Cross fade-ins are captured. TimeDiff is the transition start minus the
                // clip start; for a clip at 10000 whose cross starts at 9000, TimeDiff is -1000.
                if (oldItem.FadeInTransition != null && oldItem.FadeInTransition.TransitionType == TransitionType.Cross)
                {
                    this._preTransition = new TranInfo(oldItem.FadeInTransition.Clone() as TransitionItem, oldItem.FadeInTransition.StartTime - oldItem.StartTime);
                }
                if (oldItem != null)
                {
                    VisualItem replItem = items[0];
                    VisualItem newVideoItem = replItem;
                    // These two flags choose among four paths: neither set is a plain replace; a
                    // new audio item only; old linked audio only; or both, where the new pair is
                    // linked afterwards.
                    bool hasLinked = HasLinkedItem(oldItem);
                    bool hasNewAudioItem = newAudioItem != null;

                    if (!hasLinked && !hasNewAudioItem)
                    {
                        VideoTrack.Replace(oldItem, newVideoItem, false, true);
                    }
                    else
                    {
                        VisualItem oldVideoItem = null;
                        AudioItem oldAudioItem = null;
                        AudioTrack oldAudioTrack = null;

                        // Works out the old video/audio pair from whichever side oldItem is on, so
                        // the branches below can handle both halves whether the old clip is video,
                        // image or audio.
                        if (oldItem is VideoItem || oldItem is ImageItem)
                        {
                            oldVideoItem = oldItem;

                            if (oldItem is VideoItem)
                            {
                                oldAudioItem = (oldItem as VideoItem).LinkedItem as AudioItem;
                            }
                            else
                            {
                                oldAudioItem = (oldItem as ImageItem).LinkedItem as AudioItem;
                            }
                        }
                        else
                        {
                            oldAudioItem = oldItem as AudioItem;
                            oldVideoItem = oldAudioItem.LinkedItem;
                        }

                        if (oldAudioItem != null)
                        {
                            // The old audio is unlinked before any replacement, and its parent
                            // track is found so the audio can be replaced or removed in that
                            // track.
                            oldAudioItem.RemoveLinkedItem();
                            oldAudioTrack = oldAudioItem.FindParent<AudioTrack>();
                        }
                        VisualItem newVideo = newVideoItem;
                        // The incoming video and audio are unlinked first so no earlier link
                        // survives into the new placement; LinkVideoAndAudio relinks them only in
                        // the final branch.
                        if (newVideo != null)
                        {
                            (newVideo as SourceItem).RemoveLinkedItem();
                        }

                        if (newAudioItem != null)
                        {
                            newAudioItem.RemoveLinkedItem();
                        }

                        // In this branch only the video track is replaced when an old video clip
                        // exists; otherwise the old audio item is replaced by the new one in its
                        // own track.
                        if (hasNewAudioItem && !hasLinked)
                        {
                            if (oldVideoItem != null)
                            {
                                VideoTrack.Replace(oldVideoItem, newVideoItem, false, true);
                            }
                            else
                            {
                                oldAudioTrack.Replace(oldAudioItem, newAudioItem, false, true);
                            }
                        }
                        else if (!hasNewAudioItem)
                        {
                            if (newVideoItem is VideoItem)
                            {
                                this.VideoTrack.Replace(oldVideoItem, newVideoItem, false, true);
                                if (oldAudioTrack != null)
                                {
                                    oldAudioTrack.Remove(oldAudioItem, TrackOperateMode.Overwrite, true);
                                }
                            }
                            else if (newVideoItem is ImageItem)
                            {
                                this.VideoTrack.Replace(oldVideoItem, newVideoItem, false, true);
                                if (oldAudioTrack != null)
                                {
                                    oldAudioTrack.Remove(oldAudioItem, TrackOperateMode.Overwrite, true);
                                }
                            }
                        }
                        else
                        {
                            // Both sides change: video and audio are replaced in place and the new
                            // pair is linked in both directions.
                            this.VideoTrack.Replace(oldVideoItem, newVideo, false, true);
                            if (oldAudioTrack != null)
                            {
                                oldAudioTrack.Replace(oldAudioItem, newAudioItem, false, true);
                            }
                            LinkVideoAndAudio(newVideo, newAudioItem);
                        }
                    }
                }
            }
            else if (index == visualItems.Count)
            {
                // Appending after the last clip: if that clip already fades out, the incoming
                // fade-in is cleared so the junction does not carry both.
                if (index > 0)
                {
                    SourceItem oldItem = visualItems[index - 1] as SourceItem;
                    SourceItem newItem = items[0] as SourceItem;
                    if (oldItem.FadeOutTransition != null && newItem.FadeInTransition != null)
                    {
                        newItem.FadeInTransition = null;
                    }
                }
            }

            // Theme music is refitted before the transition is restored, so the restore reads clip
            // times after all track changes.
            this.UpdateMovieThemeMusic();
            if (this._preTransition != null)
            {
                ReadOnlyObservableCollection<VisualItem> currentItems = this.VideoTrack.ReadOnlyItems;

                // Index 0 is skipped because a cross transition needs a previous clip to blend
                // from.
                if (transitionIndex < currentItems.Count && transitionIndex > 0)
                {
                    SourceItem prevItem = currentItems[transitionIndex - 1] as SourceItem;
                    SourceItem newItem = currentItems[transitionIndex] as SourceItem;
                    // The start is rebuilt from the new clip's start plus the stored TimeDiff, but
                    // never earlier than the end of the previous clip's own fade-in, so the two
                    // transitions do not overlap.
                    long newStartTime = newItem.StartTime + this._preTransition.TimeDiff;

                    if (prevItem.FadeInTransition != null)
                    {
                        newStartTime = Math.Max(prevItem.FadeInTransition.StartTime + prevItem.FadeInTransition.Duration, newStartTime);
                    }

                    this._preTransition.TranItem.StartTime = newStartTime;
                    // The end is capped at the new clip's end, at its fade-out start and at the
                    // next clip's fade-in start, whichever comes first.
                    long newEndTime = Math.Min(this._preTransition.TranItem.StartTime + this._preTransition.TranItem.Duration, newItem.StartTime + newItem.Duration);

                    if (newItem.FadeOutTransition != null)
                    {
                        newEndTime = Math.Min(newEndTime, newItem.FadeOutTransition.StartTime);
                    }
                    if (transitionIndex + 1 < currentItems.Count)   //the item is not the last one
                    {
                        SourceItem nextItem = currentItems[transitionIndex + 1] as SourceItem;
                        if (nextItem.FadeInTransition != null)
                        {
                            newEndTime = Math.Min(newEndTime, nextItem.FadeInTransition.StartTime);
                        }
                    }
                    // offset is the room left minus the transition length. Example: start 9000,
                    // duration 2000, cap 10500 gives offset -500; since -500 + 2000 > 0 the
                    // transition is kept and 500 is passed to Trim. If offset plus duration is
                    // zero or less there is no room and the transition is dropped.
                    long offset = newEndTime - newStartTime - this._preTransition.TranItem.Duration;
                    if (offset + this._preTransition.TranItem.Duration > 0)
                    {
                        if (offset < 0)
                        {
                            this._preTransition.TranItem.Trim(false, -offset, false);
                        }

                        this._preTransition.TranItem.CrossItem = prevItem;
                        newItem.FadeInTransition = this._preTransition.TranItem;
                    }
                }
            }

            this._preTransition = null;
        }

        /// <summary>
        /// True only for a VideoItem, ImageItem or AudioItem whose LinkedItem is set; null and
        /// every other type give false.
        /// </summary>
        public static bool HasLinkedItem(VisualItem item)
        {
            if (item == null)
            {
                return false;
            }
            if (item is VideoItem)
            {
                var vitem = item as VideoItem;
                if (vitem != null && vitem.LinkedItem != null)
                {
                    return true;
                }
            }
            if (item is ImageItem)
            {
                var vitem = item as ImageItem;
                if (vitem != null && vitem.LinkedItem != null)
                {
                    return true;
                }
            }
            if (item is AudioItem)
            {
                var vitem = item as AudioItem;
                if (vitem != null && vitem.LinkedItem != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Links the two items both ways and selects the audio side. If either is not a SourceItem
        /// nothing changes and false is returned; Replace ignores the return value.
        /// </summary>
        private static bool LinkVideoAndAudio(VisualItem newVideoItem, VisualItem newAudioItem)
        {
            if (newVideoItem is SourceItem && newAudioItem is SourceItem)
            {
                var v = newVideoItem as SourceItem;
                var a = newAudioItem as SourceItem;
                v.LinkedItem = a;
                a.LinkedItem = v;
                a.IsSelected = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inserts one clip at index with a start time equal to the previous clip's end, picks or
        /// creates its audio, and shifts the audio, overlay, music and narration tracks to match.
        /// Returns silently when the timeline does not allow insertion.
        /// </summary>
        public void Add(int index, VisualItem item, bool addAudioAuto = true)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (!this.Timeline.IsAllowedToInsert)
            {
                return;
            }

            //The item is a newly added item which has not been inserted into the AV track, so its StartTime may be wrong.
            //Correct the item's start time first.
            long startTime = 0;

            // Example: a previous clip at 4000 lasting 3000 gives a start of 7000; index 0 gives
            // 0. An index past the clip count throws from the list indexer.
            if (index > 0)
            {
                VisualItem previousVideoItem = this.VideoTrackItems[index - 1];
                startTime = previousVideoItem.StartTime + previousVideoItem.Duration;
            }
            item.StartTime = startTime;

            VisualItem newVideoItem = item;
            // Captured before insertion because the shifts and the AVSync calls below need the
            // insertion point and length as they were before the tracks move.
            long newStartTime = newVideoItem.StartTime;
            long cuttedDuration = newVideoItem.Duration;
            AudioItem newAudioItem = null;

            SourceItem videoItemInVideoTrack = newVideoItem as SourceItem;
            if (videoItemInVideoTrack != null && videoItemInVideoTrack.LinkedItem != null)
            {
                // Audio is chosen in priority order: the clip's linked item (moved to the clip's
                // start), then the first audio item of a composite, then, only when addAudioAuto
                // is true, one created from the video clip.
                videoItemInVideoTrack.LinkedItem.StartTime = videoItemInVideoTrack.StartTime;
                newAudioItem = videoItemInVideoTrack.LinkedItem as AudioItem;
            }
            else if (videoItemInVideoTrack is CompositeItem && (videoItemInVideoTrack as CompositeItem).AudioItems != null && (videoItemInVideoTrack as CompositeItem).AudioItems.Count > 0)
            {
                newAudioItem = (videoItemInVideoTrack as CompositeItem).AudioItems[0] as AudioItem;
                newAudioItem.StartTime = videoItemInVideoTrack.StartTime;
            }
            else if (addAudioAuto)
            {
                newAudioItem = TimelineHelper.CreateAudioItemFromVideoItem(newVideoItem as VideoItem);
            }

            // Audio longer than the clip is cut back to the clip length. Example: video 5000,
            // audio 6000 gives Trim(false, -1000).
            if (newAudioItem != null)
                if (newAudioItem.Duration > videoItemInVideoTrack.Duration)
                    newAudioItem.Trim(false, videoItemInVideoTrack.Duration - newAudioItem.Duration);

            #region HaveMovieWizardItem
            // With a theme, the middle theme music length is updated first, then the gap between
            // the last clip and the one before it decides how much the tracks move.
            if (this.Timeline.HasMovieThemeItem)
            {
                UpdateMiddleMovieThemeDuration(cuttedDuration);

                //Adjust the music track and overlay tracks
                VisualItem lastItem = this.VideoTrack.GetLastItem();
                VisualItem tempPreviousItem = this.VideoTrack.GetPreviousItem(lastItem);
                // Example: the last clip starts at 20000 and the previous one ends at 18000, so
                // the gap is 2000. A 5000 clip then needs 3000 more, and video, audio and overlays
                // shift by 3000 from the insertion point; a gap of at least the clip length shifts
                // nothing.
                long blankDuration = lastItem.StartTime - (tempPreviousItem.StartTime + tempPreviousItem.Duration);
                if (blankDuration > 0)
                {
                    if (blankDuration < item.Duration)
                    {
                        long extendOffset = item.Duration - blankDuration;
                        this.VideoTrack.Shift(newStartTime, extendOffset);
                        this.AudioTrack.Shift(newStartTime, extendOffset);

                        foreach (Track eachOverlayTrack in this.OverlayTracks)
                        {
                            eachOverlayTrack.Shift(newStartTime, extendOffset);
                        }
                    }

                    this.VideoTrack.Insert(item, TrackOperateMode.Overlap);
                    // Zoomed clips get no audio item on the audio track.
                    if ((newAudioItem != null) && !item.IsZoomed)
                    {
                        this.AudioTrack.Insert(newAudioItem, TrackOperateMode.Overlap);
                    }
                }
                else
                {
                    // No gap to absorb: overlays shift by the full clip length. The audio track
                    // shifts only when no audio item is inserted, so later audio stays lined up
                    // with the video.
                    foreach (Track eachOverlayTrack in this.OverlayTracks)
                    {
                        eachOverlayTrack.Shift(newStartTime, cuttedDuration);
                    }

                    this.VideoTrack.Insert(item, TrackOperateMode.Overlap);
                    if ((newAudioItem != null) && !item.IsZoomed)
                    {
                        this.AudioTrack.Insert(newAudioItem, TrackOperateMode.Overlap);
                    }
                    else
                    {
                        this.AudioTrack.Shift(newStartTime, cuttedDuration);
                    }
                }
            }
            #endregion
            else
            {
                // Without a theme, overlays always shift by the clip length, then the clip and its
                // audio are inserted the same way as in the gap-free theme case.
                foreach (Track eachOverlayTrack in this.OverlayTracks)
                {
                    eachOverlayTrack.Shift(newStartTime, cuttedDuration);
                }

                this.VideoTrack.Insert(item, TrackOperateMode.Overlap);
                if ((newAudioItem != null) && !item.IsZoomed)
                {
                    this.AudioTrack.Insert(newAudioItem, TrackOperateMode.Overlap);
                }
                else
                {
                    this.AudioTrack.Shift(newStartTime, cuttedDuration);
                }
            }

            //Adjust the music and narration tracks.
            VisualItem lastItemInVideoTrack = this.VideoTrack.GetLastItem();
            // Music is synced only without a theme, since theme music is resized by
            // UpdateMiddleMovieThemeDuration instead. Narration is synced in both cases. Neither
            // moves when the new clip became the last one.
            if (!this.Timeline.HasMovieThemeItem && lastItemInVideoTrack != item)
            {
                //For music track
                AVSync(this.Timeline.MusicTrack, newStartTime, cuttedDuration, this.Timeline.MainVideoTrack.Duration);
            }

            if (lastItemInVideoTrack != item)
            {
                //For narration track
                AVSync(this.Timeline.NarrationTrack, newStartTime, cuttedDuration, this.Timeline.MainVideoTrack.Duration);
            }
        }

        /// <summary>
        /// Opens a gap of offset in an audio track at addTime, starting from the first item in
        /// track order that ends at or after addTime. Example: an item spanning 3000–8000, addTime
        /// 5000, offset 2000 gives Shift(8000, 2000), so the item is not split. If that item starts
        /// at or after addTime, the shift starts at addTime. Only one Shift is made, and nothing
        /// happens when addTime &gt;= maxTime or offset &lt;= 0.
        /// </summary>
        internal static void AVSync(AudioTrack audioTrack, long addTime, long offset, long maxTime)
        {
            if (audioTrack == null || addTime < 0 || offset <= 0 || maxTime < 0)
            {
                return;
            }
            if (addTime < maxTime)
            {
                foreach (var visualItem in audioTrack.Items)
                {
                    if (visualItem.StartTime + visualItem.Duration >= addTime)
                    {
                        long newStartTime = addTime;
                        if (visualItem.StartTime < addTime && visualItem.StartTime + visualItem.Duration > addTime)
                        {
                            newStartTime = visualItem.StartTime + visualItem.Duration;
                        }
                        audioTrack.Shift(newStartTime, offset);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless the timeline has a theme item. The music is treated as theme music
        /// only when every music item belongs to the MovieWizard group and none has the Music asset
        /// type.
        /// </summary>
        internal static void UpdateMovieThemeMusic(Timeline timeline, long offset = 0)
        {
            if (!timeline.HasMovieThemeItem)
            {
                return;
            }

            bool isBeforeThemenMusic = true;
            foreach (var item in timeline.MusicTrack.Items)
            {
                //NOTE: support all music resource as Movie Theme
                if (item.GroupType != ItemGroupType.MovieWizard)
                {
                    isBeforeThemenMusic = false;
                    break;
                }
                if (item.AssetType == AssetType.Music)
                {
                    isBeforeThemenMusic = false;
                    break;
                }
            }

            if (isBeforeThemenMusic)
            {
                AudioTrack devindeTrackYj = timeline.MusicTrack;

                if (devindeTrackYj.Items.Count() > 0)
                {
                    // The target length is the music track's current length plus offset. A clone
                    // of the first item with its right offsets reset is taken before any removal,
                    // so a template still exists if every item is removed.
                    long orignalThemenItem = devindeTrackYj.Duration + offset;
                    VisualItem newMusic = devindeTrackYj.ReadOnlyItems[0].Clone() as VisualItem;
                    newMusic.RightOffset = 0;
                    newMusic.RightOffset1X = 0;
                    // A snapshot is enumerated because items are removed from the track inside the
                    // loop. Only items with a nonzero left or right offset are removed.
                    foreach (var item in devindeTrackYj.Items.ToList())
                    {
                        if (item.RightOffset != 0 || item.LeftOffset != 0)
                        {
                            devindeTrackYj.Remove(item, TrackOperateMode.Overlap, true);
                        }
                    }
                    // The clone is inserted only when the removals left the track empty; then the
                    // track is fitted to the project, using the computed length when offset is
                    // nonzero and 0 otherwise.
                    if (devindeTrackYj.Items.Count() == 0)
                    {
                        devindeTrackYj.Insert(newMusic, TrackOperateMode.Overwrite);
                    }
                    if (offset != 0)
                    {
                        devindeTrackYj.FitThemeMusicToProject(timeline, orignalThemenItem);
                    }
                    else
                    {
                        devindeTrackYj.FitThemeMusicToProject(timeline, 0);
                    }
                }
            }
        }


        /// <summary>
        /// Inserts the items one by one at consecutive indexes through Add(int, VisualItem, bool),
        /// then refits theme music and reapplies a cross transition captured from the clip that was
        /// at index. Capture here needs index &gt; 0.
        /// </summary>
        public void Add(int index, IList<VisualItem> items, bool checkLinkItem = false)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            if (items == null || items.Count == 0)
            {
                throw new ArgumentNullException("items");
            }

            _preTransition = null;

            int transitionIndex = index;

            ReadOnlyObservableCollection<VisualItem> visualItems = this.VideoTrack.ReadOnlyItems;

            if (index < visualItems.Count && index > 0)
            {
                SourceItem oldItem = visualItems[index] as SourceItem;

                if (oldItem.FadeInTransition != null && oldItem.FadeInTransition.TransitionType == TransitionType.Cross)
                {
                    this._preTransition = new TranInfo(oldItem.FadeInTransition.Clone() as TransitionItem, oldItem.FadeInTransition.StartTime - oldItem.StartTime);
                }
            }
            else if (index == visualItems.Count)
            {
                if (index > 0)
                {
                    SourceItem oldItem = visualItems[index - 1] as SourceItem;
                    SourceItem newItem = items[0] as SourceItem;
                    if (oldItem.FadeOutTransition != null && newItem.FadeInTransition != null)
                    {
                        newItem.FadeInTransition = null;
                    }
                }
            }

            // index is incremented after each call so the items keep their list order. With
            // checkLinkItem set, a SourceItem gets addAudioAuto true only when it already has a
            // linked item, so no audio is created for unlinked source clips; any other item always
            // allows it.
            foreach (VisualItem item in items)
            {
                if (checkLinkItem)
                {
                    var videoItem = item as SourceItem;
                    if (videoItem != null)
                        Add(index++, item, videoItem.LinkedItem != null);
                    else
                        Add(index++, item, true);
                }
                else
                    Add(index++, item, true);
            }

            this.UpdateMovieThemeMusic();

            // Same restore as in Replace: the captured cross goes onto the clip now at the
            // original index, limited by the previous fade-in end, the clip end, its fade-out and
            // the next clip's fade-in, and is dropped when no room is left.
            if (this._preTransition != null)
            {
                ReadOnlyObservableCollection<VisualItem> currentItems = this.VideoTrack.ReadOnlyItems;

                if (transitionIndex < currentItems.Count && transitionIndex > 0)
                {
                    SourceItem prevItem = currentItems[transitionIndex - 1] as SourceItem;
                    SourceItem newItem = currentItems[transitionIndex] as SourceItem;
                    long newStartTime = newItem.StartTime + this._preTransition.TimeDiff;

                    if (prevItem.FadeInTransition != null)
                    {
                        newStartTime = Math.Max(prevItem.FadeInTransition.StartTime + prevItem.FadeInTransition.Duration, newStartTime);
                    }

                    this._preTransition.TranItem.StartTime = newStartTime;
                    long newEndTime = Math.Min(this._preTransition.TranItem.StartTime + this._preTransition.TranItem.Duration, newItem.StartTime + newItem.Duration);

                    if (newItem.FadeOutTransition != null)
                    {
                        newEndTime = Math.Min(newEndTime, newItem.FadeOutTransition.StartTime);
                    }
                    if (transitionIndex + 1 < currentItems.Count)
                    {
                        SourceItem nextItem = currentItems[transitionIndex + 1] as SourceItem;
                        if (nextItem.FadeInTransition != null)
                        {
                            newEndTime = Math.Min(newEndTime, nextItem.FadeInTransition.StartTime);
                        }
                    }
                    long offset = newEndTime - newStartTime - this._preTransition.TranItem.Duration;
                    if (offset + this._preTransition.TranItem.Duration > 0)
                    {
                        if (offset < 0)
                        {
                            this._preTransition.TranItem.Trim(false, -offset, false);
                        }

                        this._preTransition.TranItem.CrossItem = prevItem;
                        newItem.FadeInTransition = this._preTransition.TranItem;
                    }
                }
            }

            this._preTransition = null;
        }

        /// <summary>
        /// Removes one clip from the video track in Overlap mode, then deals with its audio: linked
        /// audio is removed; a composite with audio items has each one removed; in every other case
        /// the audio track is pulled back by the clip's duration at the clip's start.
        /// </summary>
        public void Remove(VisualItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            this.VideoTrack.Remove(item, TrackOperateMode.Overlap, true);

            SourceItem videoItem = item as SourceItem;
            if (videoItem.LinkedItem != null)
                this.AudioTrack.Remove(videoItem.LinkedItem, TrackOperateMode.Overlap, true);
            else
            {
                if (item is CompositeItem)
                {
                    if (item.IsRidBlackEdge || ((item as CompositeItem).AudioItems != null && (item as CompositeItem).AudioItems.Count > 0))
                    {
                        CompositeItem compositeItem = item as CompositeItem;
                        if (compositeItem.AudioItems != null && compositeItem.AudioItems.Count > 0)
                        {
                            foreach (AudioItem audioItem in compositeItem.AudioItems)
                            {
                                this.AudioTrack.Remove(audioItem, TrackOperateMode.Overlap, true);
                            }
                        }
                        else
                        {
                            this.AudioTrack.Shift(item.StartTime, -item.Duration);
                        }
                    }
                    else
                    {
                        this.AudioTrack.Shift(item.StartTime, -item.Duration);
                    }
                }
                else
                {
                    this.AudioTrack.Shift(item.StartTime, -item.Duration);
                }
            }

            //Before we cut video item, firstly we get overlay item and deal with them firstly.
            foreach (Track eachOverlayTrack in this.OverlayTracks)
            {
                IList<VisualItem> currentOverlayItems = new List<VisualItem>(1);
                currentOverlayItems.Add(item);

                var overlayItem = eachOverlayTrack.Items.Intersect(currentOverlayItems, new VisualItemRangeCompare()).ToList().FirstOrDefault();

                if (overlayItem != null && overlayItem.StartTime < item.StartTime && overlayItem.StartTime + overlayItem.Duration > item.StartTime + item.Duration)
                {
                    //in the middle
                    overlayItem.Trim(false, -item.Duration);
                    eachOverlayTrack.ShiftRemove(overlayItem.StartTime + overlayItem.Duration, item.Duration);
                }
                else
                {
                    eachOverlayTrack.ShiftRemove(item.StartTime, item.Duration);
                }
            }

            //Adjust the music item.
            if(item.GroupType != ItemGroupType.MovieWizard && this.Timeline.HasMovieThemeItem)
            {
                UpdateMiddleMovieThemeDuration(-item.Duration);
            }
            else if (item.GroupType ==  ItemGroupType.MovieWizard && this.EffecTrack.Items.Count > 0)
            {
                this.EffecTrack.RemoveAll();
            }

            // A theme clip at time 0 opens the movie, so music (unless its first item is theme
            // music) and narration are pulled back by that clip's length.
            if (item.GroupType == ItemGroupType.MovieWizard && item.StartTime == 0)
            {
                if (MusicTrack.Items.Count > 0 && MusicTrack.Items[0].GroupType != ItemGroupType.MovieWizard)
                {
                    MusicTrack.Shift(0, -item.Duration);
                }

                if (NarrationTrack.Items.Count > 0)
                {
                    NarrationTrack.Shift(0, -item.Duration);
                }
            }
        }

        //Fixes the issue of too complicated order of multi-clip selection
        private static int CompareByStartTime(VisualItem x, VisualItem y)
        {
            // A null on either side compares equal. A later start sorts first, so the list is
            // ordered by descending start time.
            if (x == null || y == null)
            {
                return 0;
            }

            if (x.StartTime > y.StartTime)
            {
                return -1;
            }
            else if (x.StartTime < y.StartTime)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        public void Remove(IList<VisualItem> items)
        {
            if (items == null || items.Count == 0)
            {
                throw new ArgumentNullException("items");
            }

            // The caller's list is copied so its order is left unchanged. The copy is sorted from
            // latest to earliest start, so removals run from the end of the track towards the
            // start. Theme music is refitted once after all removals.
            List<VisualItem> sortedItems = new List<VisualItem>(items);
            
            //Fixes the issue of too complicated order of multi-clip selection
            sortedItems.Sort(CompareByStartTime);

            foreach (VisualItem item in sortedItems)
            {
                Remove(item);
            }
            
            this.UpdateMovieThemeMusic();
        }

        public void Move(int oldIndex, int newIndex)
        {
            // Wraps the single index in a list so both overloads share one path.
            IList<int> oldIndexes = new List<int>(1);
            oldIndexes.Add(oldIndex);
            Move(oldIndexes, newIndex);
        }

        /// <summary>
        /// One entry per SourceItem clip in track order, holding a cloned fade-in or a null
        /// placeholder, plus one extra entry after the last clip for its fade-out.
        /// RestoreTransitions reads it by position, so it must match the current clip order.
        /// </summary>
        private IList<TranInfo> _oldTransitions;

        /// <summary>
        /// Each TimeDiff is stored relative to the owning clip's start. Example: a clip at 10000
        /// whose fade-out starts at 13000 stores 3000. The list is reused and cleared on each call.
        /// </summary>
        public void BackupTransitions()
        {
            if (this._oldTransitions == null)
            {
                this._oldTransitions = new List<TranInfo>();
            }
            else
            {
                this._oldTransitions.Clear();
            }
            var curVideoItems = this.VideoTrackItems;

            for (int i = 0; i < curVideoItems.Count; i++)
            {
                SourceItem item = curVideoItems[i] as SourceItem;
                if (item != null)
                {
                    TransitionItem fadeInTran = item.FadeInTransition;
                    if (fadeInTran != null)
                    {
                        this._oldTransitions.Add(new TranInfo(fadeInTran.Clone() as TransitionItem, fadeInTran.StartTime - item.StartTime));
                    }
                    else
                    {
                        this._oldTransitions.Add(new TranInfo(null, 0));
                    }
                    if (i == curVideoItems.Count - 1)
                    {
                        TransitionItem fadeOutTran = item.FadeOutTransition;

                        if (fadeOutTran != null)
                        {
                            this._oldTransitions.Add(new TranInfo(fadeOutTran.Clone() as TransitionItem, fadeOutTran.StartTime - item.StartTime));
                        }
                        else
                        {
                            this._oldTransitions.Add(new TranInfo(null, 0));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Must run after BackupTransitions and before the clips leave the track, since positions
        /// come from IndexOf on the current items. Clips not found and repeated clips are skipped.
        /// Entry index+1 is removed for each, from the highest index down so earlier removals do
        /// not move later positions. Example: with four clips, deleting clip 1 removes entry 2.
        /// </summary>
        public void DeleteBackupTransitions(IList<VisualItem> delItems)
        {
            var oldVideoItems = this.VideoTrackItems;
            List<int> delIndex = new List<int>();

            foreach(var delItem in delItems)
            {
                int tmpIndex = oldVideoItems.IndexOf(delItem);
                if (tmpIndex >= 0 && !delIndex.Contains(tmpIndex))
                    delIndex.Add(tmpIndex);
            }

            delIndex.Sort();
            for(int i=delIndex.Count-1;i>=0;i--)
            {
                this._oldTransitions.RemoveAt(delIndex[i]+1);
            }
        }

        /// <summary>
        /// Reapplies the backup by position to the clips now on the track. Fade-ins become Cross
        /// transitions with the clip before them, and the last clip's fade-out is rebuilt. A second
        /// pass then shortens fade-ins that would run into the next clip's fade-in.
        /// </summary>
        public void RestoreTransitions()
        {
            var curVideoItems = this.VideoTrackItems;

            for (int i = 0; i < curVideoItems.Count; i++)
            {
                SourceItem item = curVideoItems[i] as SourceItem;
                if (item != null)
                {
                    var fadeInTran = this._oldTransitions[i].TranItem;

                    if (fadeInTran != null)
                    {
                        long leftStart = 0;
                        if (i > 0)
                        {
                            SourceItem prevItem = curVideoItems[i - 1] as SourceItem;
                            if (prevItem != null)
                            {
                                fadeInTran.TransitionType = TransitionType.Cross;
                                fadeInTran.CrossItem = prevItem;
                                leftStart = prevItem.StartTime;

                                // When TimeDiff + previous duration <= 0, the stored start would
                                // fall before the previous clip begins. The floor then moves to
                                // the end of the previous clip's fade-in if that ends inside the
                                // clip, or else to its midpoint. Example: previous clip 0–4000
                                // with no fade-in and TimeDiff -5000 give a floor of 2000; an item
                                // at 4000 then starts its transition at max(-1000, 2000) = 2000.
                                if (this._oldTransitions[i].TimeDiff + prevItem.Duration <= 0)
                                {
                                    if (prevItem.FadeInTransition != null && prevItem.FadeInTransition.StartTime + prevItem.FadeInTransition.Duration < prevItem.StartTime + prevItem.Duration)
                                    {
                                        leftStart = Math.Max(leftStart, prevItem.FadeInTransition.StartTime + prevItem.FadeInTransition.Duration);
                                    }
                                    else
                                    {
                                        leftStart += prevItem.Duration / 2;
                                    }
                                }
                            }
                        }

                        fadeInTran.StartTime = Math.Max(item.StartTime + this._oldTransitions[i].TimeDiff, leftStart);
                    }

                    // Assigned even when the backup slot was null, which clears any fade-in the
                    // clip carries now.
                    item.FadeInTransition = fadeInTran;

                    TransitionItem fadeOutTran = null;
                    // Only the last clip gets a fade-out, from the extra entry. When the clip's
                    // fade-in diff is not positive, the floor is the end of that fade-in (if
                    // inside the clip) or the clip's midpoint, raised to clip end plus the
                    // fade-out diff when that diff is not positive. Example: clip 10000 lasting
                    // 6000, fade-in ending 10500, fade-out diff 4000 gives max(14000, 10500) =
                    // 14000.
                    if (i == curVideoItems.Count - 1)
                    {
                        fadeOutTran = this._oldTransitions[i + 1].TranItem;
                        if (fadeOutTran != null)
                        {
                            fadeOutTran.TransitionType = TransitionType.FadeOut;
                            long fadeOutStartTime = item.StartTime;
                            if (this._oldTransitions[i].TimeDiff <= 0)
                            {
                                if (item.FadeInTransition != null && item.FadeInTransition.StartTime + item.FadeInTransition.Duration < item.StartTime + item.Duration)
                                {
                                    fadeOutStartTime = Math.Max(fadeOutStartTime, item.FadeInTransition.StartTime + item.FadeInTransition.Duration);
                                }
                                else
                                {
                                    fadeOutStartTime += item.Duration / 2;
                                }

                                if (this._oldTransitions[i + 1].TimeDiff <= 0)
                                {
                                    fadeOutStartTime = Math.Max(fadeOutStartTime, item.StartTime + item.Duration + this._oldTransitions[i + 1].TimeDiff);
                                }
                            }
                            fadeOutTran.StartTime = Math.Max(item.StartTime + this._oldTransitions[i + 1].TimeDiff, fadeOutStartTime);
                        }
                    }

                    item.FadeOutTransition = fadeOutTran;
                }
            }

            // Each fade-in is shortened so it ends no later than the clip's end or, when a next
            // clip exists, that clip's fade-in start. Example: a fade-in from 9000 lasting 3000 on
            // a clip ending at 11000 becomes 2000.
            for (int i = 0; i < curVideoItems.Count; i++)
            {
                SourceItem currentItem = curVideoItems[i] as SourceItem;
                if (currentItem != null)
                {
                    if (currentItem.FadeInTransition != null)
                    {
                        if (i != curVideoItems.Count - 1)
                        {
                            SourceItem nextItem = curVideoItems[i + 1] as SourceItem;
                            long endTime = currentItem.StartTime + currentItem.Duration;
                            if (nextItem != null && nextItem.FadeInTransition != null)
                            {
                                endTime = Math.Min(endTime, nextItem.FadeInTransition.StartTime);
                            }
                            currentItem.FadeInTransition.Duration = Math.Min(currentItem.FadeInTransition.Duration, endTime - currentItem.FadeInTransition.StartTime);
                        }
                        else
                        {
                            long endTime = currentItem.StartTime + currentItem.Duration;
                            currentItem.FadeInTransition.Duration = Math.Min(currentItem.FadeInTransition.Duration, endTime - currentItem.FadeInTransition.StartTime);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the clips at oldIndexes so they sit together, in ascending index order, at
        /// newIndex. Their audio and the overlay items lying over them move along. newIndex may
        /// equal the clip count, meaning the end.
        /// </summary>
        public void Move(IList<int> oldIndexes, int newIndex)
        {
            if (oldIndexes == null || oldIndexes.Count == 0)
            {
                throw new ArgumentNullException("oldIndexes");
            }
            if (newIndex < 0 || newIndex > this.VideoTrackItems.Count)
            {
                throw new ArgumentOutOfRangeException("newIndex");
            }

            // A sorted copy is used so the caller's list stays untouched and the reverse loops
            // visit the highest index first.
            oldIndexes = new List<int>(oldIndexes);
            (oldIndexes as List<int>).Sort();

            #region Handle the overlay items.
            //When it moves an video item, then it MUST deal with its overlay items.
            for (int i = oldIndexes.Count - 1; i >= 0; i--)
            {
                // newIndex counts positions in the track before removal, so it is lowered once for
                // each moved clip in front of it. Example: moving [1, 2] to 5 gives 3.
                if (oldIndexes[i] < newIndex)
                {
                    newIndex--;
                }
            }

            // oldOverlayTracks maps each moved clip to clones of its overlays per track.
            // deletedTextItems maps a clip to its cloned text overlay. mergedTextItems groups
            // clips by that text overlay's start, so clips that shared one text can be merged
            // again after the move.
            Dictionary<VisualItem, Dictionary<Track, List<VisualItem>>> oldOverlayTracks = new Dictionary<VisualItem, Dictionary<Track, List<VisualItem>>>();
            List<VisualItem> movedItems = new List<VisualItem>();
            Dictionary<long, List<VisualItem>> mergedTextItems = new Dictionary<long, List<VisualItem>>();
            Dictionary<VisualItem, VisualItem> deletedTextItems = new Dictionary<VisualItem, VisualItem>();

            // Clips are collected from the highest index down, so movedItems starts in descending
            // order; it is reversed before reinsertion.
            for (int i = oldIndexes.Count - 1; i >= 0; i--)
            {
                int index = oldIndexes[i];
                VisualItem item = this.VideoTrackItems[index];

                movedItems.Add(item);

                Dictionary<Track, List<VisualItem>> overlays = new Dictionary<Track, List<VisualItem>>(this.OverlayTracks.Count);

                IList<VisualItem> currentOverItems = new List<VisualItem>(1);
                currentOverItems.Add(item);

                var overlayItems = this.OverlayTracks.ToList();
                for (int j = 0; j < overlayItems.Count; j++)
                {
                    Track eachTrack = overlayItems[j];

                    // Clones are kept because ShiftRemove below takes the originals out of the
                    // overlay tracks; the clones are what get reinserted.
                    var tmpOverlayItem = eachTrack.Items.Intersect(currentOverItems, new VisualItemRangeCompare()).ToList().Select(delegate(VisualItem tmpItem)
                    {
                        return tmpItem.Clone() as VisualItem;
                    }).ToList();
                    if (tmpOverlayItem.Count > 0)
                    {
                        // For a composite with text, property changes on the clone's text effect
                        // are forwarded to the composite's first text item, and the originals are
                        // detached from it.
                        if (item is CompositeItem && (item as CompositeItem).TextItems.Count > 0)
                        {
                            TextItem textItem = (item as CompositeItem).TextItems[0] as TextItem;
                            if (tmpOverlayItem[0] is TextItem)
                            {
                                (tmpOverlayItem[0] as TextItem).TextEffectProperty.PropertyChanged += textItem.OnSyncTextEffectPropertyChanged;
                            }

                            foreach (var tmpItem in eachTrack.Items.Intersect(currentOverItems, new VisualItemRangeCompare()).ToList())
                            {
                                if (tmpItem is TextItem)
                                {
                                    (tmpItem as TextItem).TextEffectProperty.PropertyChanged -= textItem.OnSyncTextEffectPropertyChanged;
                                }
                            }
                        }

                        overlays.Add(eachTrack, tmpOverlayItem);
                        oldOverlayTracks[item] = overlays;
                        // Text merging is tracked only when exactly one overlay track exists and
                        // the first overlapping clone is a TextItem.
                        if (this.OverlayTracks.Count == 1 && tmpOverlayItem[0] is TextItem)
                        {
                            deletedTextItems.Add(item, tmpOverlayItem[0]);
                            if (mergedTextItems.ContainsKey(tmpOverlayItem[0].StartTime))
                            {
                                // Inserting at the front undoes the descending loop, so each group
                                // ends in ascending index order. Example: clips 4 then 2 sharing
                                // text at 8000 give [clip 2, clip 4].
                                mergedTextItems[tmpOverlayItem[0].StartTime].Insert(0, item);
                            }
                            else
                            {
                                mergedTextItems.Add(tmpOverlayItem[0].StartTime, new List<VisualItem> { item });
                            }
                        }
                    }
                }
            }

            // Every moved SourceItem is taken out with its audio, handled the same way as in
            // Remove, and its range is closed on every overlay track, before any clip is
            // reinserted.
            foreach (VisualItem item in movedItems)
            {
                SourceItem videoItem = item as SourceItem;
                if (videoItem != null)
                {
                    this.VideoTrack.Remove(item, TrackOperateMode.Overlap, true);

                    if (videoItem.LinkedItem != null)
                        this.AudioTrack.Remove(videoItem.LinkedItem, TrackOperateMode.Overlap, true);
                    else if (item is CompositeItem && (item as CompositeItem).AudioItems != null && (item as CompositeItem).AudioItems.Count > 0)
                    {
                        VisualItem audioItem = (item as CompositeItem).AudioItems[0];
                        this.VideoTrack.AudioTrack.Remove(audioItem, TrackOperateMode.Overlap, true);
                    }
                    else
                    {
                        this.AudioTrack.Shift(videoItem.StartTime, -videoItem.Duration);
                    }

                    var overlayTrackItems = this.OverlayTracks.ToList();
                    for (int j = 0; j < overlayTrackItems.Count; j++)
                    {
                        Track eachOverlayTrack = overlayTrackItems[j];
                        eachOverlayTrack.ShiftRemove(item.StartTime, item.Duration);
                    }
                }
            }

            // The insertion point is the end of the clip just before the adjusted newIndex, read
            // after all removals.
            long newStartTime = 0;
            if (newIndex > 0)
            {
                newStartTime = this.VideoTrackItems[newIndex - 1].StartTime + this.VideoTrackItems[newIndex - 1].Duration;
            }

            // Reversed to ascending order so the moved clips keep their relative order;
            // newStartTime advances by each clip's duration.
            movedItems.Reverse();
            foreach (VisualItem item in movedItems)
            {
                Dictionary<Track, List<VisualItem>> overlayTrackItemPair = null;
                if (oldOverlayTracks.TryGetValue(item, out overlayTrackItemPair))
                {
                    // Room equal to the clip length is opened on every overlay track first, then
                    // the stored clones are reinserted in Overwrite mode relative to the clip's
                    // new start.
                    foreach (Track eachOverlayTrack in this.OverlayTracks.ToList())
                    {
                        eachOverlayTrack.Shift(newStartTime, item.Duration);
                    }

                    foreach (KeyValuePair<Track, List<VisualItem>> pair in overlayTrackItemPair)
                    {
                        foreach (VisualItem eachOverlayItem in pair.Value)
                        {
                            //Case 1: Video item > overlay item
                            if (item.StartTime + item.Duration - (eachOverlayItem.StartTime + eachOverlayItem.Duration) < 0)
                            {
                                eachOverlayItem.Trim(false, item.StartTime + item.Duration - (eachOverlayItem.StartTime + eachOverlayItem.Duration));
                            }

                            //Case 2: overlay > Video item on LeftTrim
                            if ((item.StartTime - eachOverlayItem.StartTime) > 0)
                            {
                                eachOverlayItem.Trim(true, item.StartTime - eachOverlayItem.StartTime);
                            }

                            if (eachOverlayItem.StartTime <= item.StartTime)
                            {
                                eachOverlayItem.StartTime = newStartTime;
                            }
                            else
                            {
                                // An overlay that began inside the clip keeps its distance from
                                // the clip start. Example: an overlay 500 after the clip start
                                // lands at newStartTime + 500.
                                long startOffset = eachOverlayItem.StartTime - item.StartTime;
                                eachOverlayItem.StartTime = newStartTime + startOffset;
                            }

                            pair.Key.Insert(eachOverlayItem, TrackOperateMode.Overwrite);
                        }
                    }
                }
                else
                {
                    // Clips without overlays still open room on every overlay track so later
                    // overlays stay aligned.
                    var overlayTrackItems = this.OverlayTracks.ToList();
                    for (int j = 0; j < overlayTrackItems.Count; j++)
                    {
                        Track eachOverlayTrack = overlayTrackItems[j];
                        eachOverlayTrack.Shift(newStartTime, item.Duration);
                    }
                }

                item.StartTime = newStartTime;

                this.VideoTrack.Insert(item, TrackOperateMode.Overlap);
                SourceItem videoItem = item as SourceItem;
                if (videoItem != null)
                {
                    // Audio follows the same priority as on insertion: linked item, else a
                    // composite's first audio item, else the audio track is shifted to leave a
                    // gap.
                    if (videoItem.LinkedItem != null)
                    {
                        videoItem.LinkedItem.StartTime = newStartTime;
                        this.AudioTrack.Insert(videoItem.LinkedItem, TrackOperateMode.Overlap);
                    }
                    else if (item is CompositeItem && (item as CompositeItem).AudioItems != null && (item as CompositeItem).AudioItems.Count > 0)
                    {
                        VisualItem newAudioItem = (item as CompositeItem).AudioItems[0];
                        newAudioItem.StartTime = newStartTime;
                        this.VideoTrack.AudioTrack.Insert(newAudioItem, TrackOperateMode.Overlap);
                    }
                    else
                    {
                        this.AudioTrack.Shift(newStartTime, item.Duration);
                    }
                }

                newStartTime += item.Duration;
            }

            // Clips that shared one text overlay get a single text again: the first kept clone is
            // extended by the durations of the others' clones, and those are removed from their
            // track. Example: clones of 3000 and 2000 give the first one Trim(false, 2000).
            foreach (KeyValuePair<long, List<VisualItem>> each in mergedTextItems)
            {
                if (each.Value.Count > 1)
                {
                    for (int mergeIndex = 0; mergeIndex < each.Value.Count; mergeIndex++)
                    {
                        if (mergeIndex == 0)
                        {
                            long offset = 0;
                            for (int j = 1; j < each.Value.Count; j++)
                            {
                                offset += deletedTextItems[each.Value[j]].Duration;
                            }

                            deletedTextItems[each.Value[0]].Trim(false, offset);
                        }
                        else
                        {
                            Track track = deletedTextItems[each.Value[mergeIndex]].FindParent<Track>();
                            VisualItem deletedTextItem = deletedTextItems[each.Value[mergeIndex]];

                            if (track != null)
                            {
                                track.Remove(deletedTextItem, TrackOperateMode.Overwrite, true);
                            }
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Only a clip that strictly contains cutTime is cut, so cutting exactly on a clip edge
        /// does nothing. SingleOrDefault throws if more than one clip matches. Linked audio is cut
        /// at the same time; overlays are left as they are.
        /// </summary>
        public void Cut(long cutTime)
        {
            SourceItem item = this.VideoTrackItems.Where(delegate(VisualItem searchItem)
            {
                return searchItem.StartTime < cutTime && searchItem.StartTime + searchItem.Duration > cutTime;
            }).SingleOrDefault() as SourceItem;

            if (item != null)
            {
                this.VideoTrack.Cut(item, cutTime);

                if (item.LinkedItem != null)
                {
                    this.AudioTrack.Cut(item.LinkedItem, cutTime);
                }
            }
        }

        /// <summary>
        /// Sets a fade-in, cross or fade-out on a clip, sizing it from the clip lengths, and then
        /// copies it onto matching overlay items. A fade-in or cross first removes the previous
        /// clip's fade-out.
        /// </summary>
        public void AddTransition(SourceItem item, TransitionItem transitionItem, TransitionType type)
        {
            if (item == null || transitionItem == null)
            {
                throw new ArgumentNullException("item", "item and transition can't be null!");
            }

            long transitionDuration = transitionItem.Duration;
            SourceItem prevItem = this.VideoTrack.GetPreviousItem(item) as SourceItem;

            if (type == TransitionType.FadeIn || type == TransitionType.Cross)
            {
                if (prevItem != null && prevItem.FadeOutTransition != null)
                {
                    RemoveTransition(prevItem, TransitionType.FadeOut);
                }

                TransitionItem tmpTransitionItem = item.FadeInTransition;
                // With an existing fade-in and no previous clip, the new transition copies its
                // type, start and duration.
                if (tmpTransitionItem != null && prevItem == null)
                {
                    transitionItem.TransitionType = tmpTransitionItem.TransitionType;
                    transitionItem.StartTime = tmpTransitionItem.StartTime;
                    transitionItem.Duration = tmpTransitionItem.Duration;

                    if (transitionItem.TransitionType == TransitionType.Cross && prevItem != null)
                    {
                        transitionItem.CrossItem = prevItem;
                    }
                }
                else if (prevItem != null && prevItem.StartTime + prevItem.Duration == item.StartTime)
                {
                    transitionItem.TransitionType = TransitionType.Cross;
                    transitionItem.CrossItem = prevItem;

                    //get the limited time
                    long prevStartTime = 0;
                    long prevEndTime = 0;
                    TransitionItem.QueryLimitedTime(ref prevStartTime, ref prevEndTime, item, transitionItem.TransitionType, true, false);

                    long prevLimitedDuraion = prevEndTime - prevStartTime;
                    prevLimitedDuraion = Math.Min(prevLimitedDuraion, prevItem.Duration / 2);

                    long itemStartTime = 0;
                    long itemEndTime = 0;
                    TransitionItem.QueryLimitedTime(ref itemStartTime, ref itemEndTime, item, transitionItem.TransitionType, false, false);

                    long itemLimitedDuration = itemEndTime - itemStartTime;
                    itemLimitedDuration = Math.Min(itemLimitedDuration, item.Duration / 2);

                    long suitableDuration = Math.Min(prevItem.Duration / 2, item.Duration / 2);
                    suitableDuration = Math.Min(suitableDuration, transitionDuration);

                    long limitedDuration = Math.Min(2 * Math.Min(prevLimitedDuraion, itemLimitedDuration), suitableDuration);

                    transitionItem.Duration = limitedDuration;
                    transitionItem.StartTime = Math.Max(prevStartTime, item.StartTime - transitionItem.Duration / 2);
                }
                else
                {
                    // Otherwise a plain fade-in starts at the clip start and lasts the requested
                    // time, capped at half the clip. Example: request 3000 on a 4000 clip gives
                    // 2000.
                    transitionItem.TransitionType = TransitionType.FadeIn;
                    transitionItem.StartTime = item.StartTime;

                    long limitDuration = Math.Min(transitionDuration, item.StartTime + item.Duration - transitionItem.StartTime);
                    limitDuration = Math.Min(limitDuration, item.Duration / 2);

                    transitionItem.Duration = limitDuration;
                }

                item.FadeInTransition = transitionItem;
            }
            else if (type == TransitionType.FadeOut)
            {
                transitionItem.TransitionType = TransitionType.FadeOut;
                TransitionItem tmpTransitionItem = item.FadeOutTransition;
                // A fade-out reuses an existing one's timing; otherwise it ends at the clip end
                // and lasts the request, capped at half the clip. Example: clip 0–8000, request
                // 5000 gives 4000–8000.
                if (tmpTransitionItem != null)
                {
                    transitionItem.StartTime = tmpTransitionItem.StartTime;
                    transitionItem.Duration = tmpTransitionItem.Duration;
                }
                else
                {

                    long limitDuration = Math.Min(transitionDuration, item.Duration / 2);
                    long startTime = Math.Max(item.StartTime, item.StartTime + item.Duration - limitDuration);

                    long limitEndTime = Math.Min(item.StartTime + item.Duration - startTime, limitDuration);

                    transitionItem.StartTime = startTime;
                    transitionItem.Duration = limitEndTime;
                }

                item.FadeOutTransition = transitionItem;
            }

            //Add overlay transition
            AddOverlayTrans(transitionItem, item, prevItem);

        }

        /// <summary>
        /// Clears the transition on the clip, then on overlay items that intersect the clip and,
        /// for fade-in or cross, the clip before it.
        /// </summary>
        public void RemoveTransition(SourceItem item, TransitionType type)
        {
            SourceItem prevItem = null;
            if (type == TransitionType.FadeIn || type == TransitionType.Cross)
            {
                item.FadeInTransition = null;
                prevItem = this.VideoTrack.GetPreviousItem(item) as SourceItem;
            }
            else if (type == TransitionType.FadeOut)
            {
                item.FadeOutTransition = null;
            }

            //for FadeIn or FadeOut overlay transition
            List<VisualItem> currentTransitionItems = new List<VisualItem>();
            currentTransitionItems.Add(item);
            if (prevItem != null)
            {
                currentTransitionItems.Add(prevItem);
            }

            foreach (Track eachTrack in this.OverlayTracks)
            {
                IList<VisualItem> overlayItems = eachTrack.Items.Intersect(currentTransitionItems, new VisualItemRangeCompare()).ToList();
                if (overlayItems.Count > 0)
                {
                    for (int i = 0; i < overlayItems.Count; i++)
                    {
                        SourceItem eachItem = overlayItems[i] as SourceItem;

                        if (eachItem != null)
                        {
                            // FadeIn clears fade-ins on overlays starting before the clip's end.
                            // FadeOut clears fade-outs on overlays ending after the clip's start
                            // and skips the else branch. For FadeIn and Cross the else branch also
                            // runs: overlays starting at or after the clip start lose their
                            // fade-in, and overlays ending at or before it lose their fade-out.
                            if (type == TransitionType.FadeIn && eachItem.StartTime < item.StartTime + item.Duration)
                            {
                                eachItem.FadeInTransition = null;
                            }

                            if (type == TransitionType.FadeOut && eachItem.StartTime + eachItem.Duration > item.StartTime)
                            {
                                eachItem.FadeOutTransition = null;
                            }
                            else
                            {
                                if (eachItem.StartTime >= item.StartTime)
                                {
                                    eachItem.FadeInTransition = null;
                                }

                                if (eachItem.StartTime + eachItem.Duration <= item.StartTime)
                                {
                                    eachItem.FadeOutTransition = null;
                                }
                            }

                        }
                    }

                }
            }
        }

        /// <summary>
        /// The track applies the transition itself first. For a video track, every clip's fade-in
        /// and fade-out are then copied onto overlays, with the clip before it passed as the
        /// previous clip.
        /// </summary>
        public void ApplyTransitions(Track track, ApplyTransitionType type, TransitionItem transitionItem)
        {
            if (track != null)
            {
                track.ApplyTransition(type, transitionItem);
                if (track is VideoTrack)
                {
                    SourceItem previousItem = null;
                    SourceItem currentItem = null;

                    for (int i = 0; i < track.Items.Count; i++)
                    {
                        currentItem = track.Items[i] as SourceItem;
                        if (currentItem != null && currentItem.FadeInTransition != null)
                        {
                            AddOverlayTrans(currentItem.FadeInTransition, currentItem, previousItem);
                        }

                        if (currentItem != null && currentItem.FadeOutTransition != null)
                        {
                            AddOverlayTrans(currentItem.FadeOutTransition, currentItem, previousItem);
                        }

                        previousItem = currentItem;
                    }

                }
            }
        }

        /// <summary>
        /// With forWarld true, the next clip's fade-in is copied onto overlays with item as its
        /// previous clip; otherwise item's own fade-in is copied with its previous clip.
        /// </summary>
        public void AddOverlayTransEx(VisualItem item, bool forWarld)
        {
            if (forWarld)
            {
                SourceItem nextItem = VideoTrack.GetNextItem(item) as SourceItem;
                if (nextItem != null)
                {
                    if (nextItem.FadeInTransition != null)
                    {
                        AddOverlayTrans(nextItem.FadeInTransition, nextItem, item);
                    }
                }
            }
            else
            {
                var fItem = item as SourceItem;
                if (fItem != null && fItem.FadeInTransition != null)
                {
                    AddOverlayTrans(fItem.FadeInTransition, item, VideoTrack.GetPreviousItem(item) as SourceItem);
                }
            }
        }

        /// <summary>
        /// It's likely defect when double-select one non-sequential track item to press cut button.
        /// It's likely defect when changing timeline scale, because while calculate the start time, end time.
        /// </summary>
        /// <param name="transitionItem"></param>
        /// <param name="item"></param>
        /// <param name="previousItem"></param>
        private void AddOverlayTrans(TransitionItem transitionItem, VisualItem item, VisualItem previousItem)
        {
            //get current tran-overlay range, previous item can be null
            List<VisualItem> currentTransitionItems = new List<VisualItem>();
            // Collects the clip and, if given, the previous clip, so overlay items intersecting
            // either one are found. Only tracks with exactly one or two intersecting overlays are
            // handled. Each match gets its own clone of the transition, retyped and sometimes
            // resized to fit that overlay.
            currentTransitionItems.Add(item);
            if (previousItem != null)
            {
                currentTransitionItems.Add(previousItem);
            }

            foreach (Track eachTrack in this.OverlayTracks)
            {
                //get track item which intersect with transition
                IList<VisualItem> overlayItems = eachTrack.Items.Intersect(currentTransitionItems, new VisualItemRangeCompare()).ToList();
                // One overlay: it gets a fade-out if it ends exactly where both the transition and
                // the clip end, or a fade-in if it starts exactly with both and covers the
                // transition's end. Either match stops the whole method.
                if (overlayItems.Count == 1)
                {
                    SourceItem overlayItem = overlayItems[0] as SourceItem;
                    TransitionItem oTransition = transitionItem.Clone() as TransitionItem;
                    //the overlay item comes from the current item, later part of the transition, it is not related to the previous item
                    if (overlayItem.StartTime + overlayItem.Duration == oTransition.StartTime + oTransition.Duration &&
                        overlayItem.StartTime + overlayItem.Duration == item.StartTime + item.Duration && overlayItem.StartTime <= oTransition.StartTime)
                    {
                        oTransition.TransitionType = TransitionType.FadeOut;
                        overlayItem.FadeOutTransition = oTransition;
                        return;
                    }

                    if (oTransition.StartTime == overlayItem.StartTime && overlayItem.StartTime == item.StartTime && overlayItem.StartTime + overlayItem.Duration >= oTransition.StartTime + oTransition.Duration)
                    {
                        oTransition.TransitionType = TransitionType.FadeIn;
                        overlayItem.FadeInTransition = oTransition;
                        return;
                    }

                    //the overlay item comes from the previous item, earlier part of the transition, it is not related to the current item
                    if (previousItem != null)
                    {
                        // An overlay ending with the previous clip, while the transition starts
                        // before the clip, gets a fade-out cut at its own end. Example: overlay
                        // 5000–10000 with a transition from 9000 gives duration 1000.
                        if (overlayItem.StartTime + overlayItem.Duration == previousItem.StartTime + previousItem.Duration &&
                                oTransition.StartTime < item.StartTime && overlayItem.StartTime + overlayItem.Duration != oTransition.StartTime + oTransition.Duration && overlayItem.StartTime <= oTransition.StartTime)
                        {
                            oTransition.TransitionType = TransitionType.FadeOut;
                            oTransition.Duration = overlayItem.StartTime + overlayItem.Duration - oTransition.StartTime;
                            overlayItem.FadeOutTransition = oTransition;
                        }
                        else if (overlayItem.StartTime != oTransition.StartTime && oTransition.StartTime < item.StartTime && overlayItem.StartTime == item.StartTime && overlayItem.StartTime + overlayItem.Duration >= oTransition.StartTime + oTransition.Duration)
                        {
                            // An overlay starting with the clip, while the transition began
                            // earlier, gets a fade-in moved to the overlay start. Example:
                            // transition 9000–11000 and overlay from 10000 give 10000–11000.
                            oTransition.TransitionType = TransitionType.FadeIn;
                            long endTime = oTransition.StartTime + oTransition.Duration;
                            oTransition.StartTime = overlayItem.StartTime;
                            oTransition.Duration = endTime - oTransition.StartTime;
                            overlayItem.FadeInTransition = oTransition;
                        }
                    }
                }
                else if (overlayItems.Count == 2)
                {
                    TransitionItem oTransition = transitionItem.Clone() as TransitionItem;
                    SourceItem overlayItem1 = overlayItems[0] as SourceItem;
                    SourceItem overlayItem2 = overlayItems[1] as SourceItem;
                    // Two overlays that meet at the clip start, with the transition spanning that
                    // join inside both, become a cross on the second overlay blending from the
                    // first; the method then returns.
                    if (overlayItem2.StartTime == overlayItem1.StartTime + overlayItem1.Duration && overlayItem2.StartTime == item.StartTime && oTransition.StartTime < overlayItem2.StartTime && oTransition.StartTime + oTransition.Duration > overlayItem2.StartTime
                        && overlayItem1.StartTime <= oTransition.StartTime && overlayItem2.StartTime + overlayItem2.Duration >= oTransition.StartTime + oTransition.Duration)
                    {
                        oTransition.TransitionType = TransitionType.Cross;
                        oTransition.CrossItem = overlayItem1;
                        overlayItem2.FadeInTransition = oTransition;
                        return;
                    }

                    // Otherwise the second overlay gets a fade-out when it ends exactly with both
                    // the transition and the clip.
                    if (overlayItem2.StartTime + overlayItem2.Duration == oTransition.StartTime + oTransition.Duration &&
                        overlayItem2.StartTime + overlayItem2.Duration == item.StartTime + item.Duration && overlayItem2.StartTime <= oTransition.StartTime)
                    {
                        oTransition.TransitionType = TransitionType.FadeOut;
                        overlayItem2.FadeOutTransition = oTransition;
                        return;
                    }

                    if (previousItem != null)
                    {
                        // With a previous clip and a gap between the two overlays, the first gets
                        // a fade-out cut at its end if it ends with the previous clip; failing
                        // that, the second gets a fade-in clipped to its start when it starts with
                        // the clip.
                        if (overlayItem1.StartTime + overlayItem1.Duration == previousItem.StartTime + previousItem.Duration &&
                            oTransition.StartTime < item.StartTime && overlayItem2.StartTime != overlayItem1.StartTime + overlayItem1.Duration && overlayItem1.StartTime <= oTransition.StartTime)
                        {
                            oTransition.TransitionType = TransitionType.FadeOut;
                            oTransition.Duration = overlayItem1.StartTime + overlayItem1.Duration - oTransition.StartTime;
                            overlayItem1.FadeOutTransition = oTransition;
                        }
                        else if (overlayItem1.StartTime + overlayItem1.Duration != overlayItem2.StartTime && overlayItem2.StartTime == item.StartTime && overlayItem2.StartTime + overlayItem2.Duration >= oTransition.StartTime + oTransition.Duration)
                        {
                            oTransition.TransitionType = TransitionType.FadeIn;
                            long endTime = oTransition.StartTime + oTransition.Duration;
                            oTransition.StartTime = overlayItem2.StartTime;
                            oTransition.Duration = endTime - oTransition.StartTime;
                            overlayItem2.FadeInTransition = oTransition;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Scales an overlay in proportion to a clip's length change; callers pass a nonzero clip
        /// duration. Example: clip 0–10000 gaining 2000, overlay 5000–15000 gives a trim of 2000 ×
        /// 5000 / 10000 = 1000 and a new start of 5000 × 12000 / 10000 = 6000. Integer division
        /// truncates each result.
        /// </summary>
        private void AutoAdjustOverlay(VisualItem item, VisualItem overlayItem, bool isLeftTrim, long offset)
        {
            if (overlayItem.StartTime + overlayItem.Duration > item.StartTime + item.Duration)
            {
                if (overlayItem.StartTime >= item.StartTime)
                {
                    //overlayItem is after item
                    overlayItem.Trim(isLeftTrim, offset * (item.StartTime + item.Duration - overlayItem.StartTime) / item.Duration);
                    //Modify start time
                    overlayItem.StartTime = (overlayItem.StartTime - item.StartTime) * (item.Duration + offset) / item.Duration + item.StartTime;
                }
                else
                {
                    //overlayItem contains item
                    overlayItem.Trim(isLeftTrim, offset);
                }
            }
            else
            {
                // An overlay that ends inside the clip and starts inside it is trimmed at its
                // right by its share of the offset and moved like the overlay above. One that
                // starts before the clip is trimmed only by the share that lies inside the clip.
                if (overlayItem.StartTime >= item.StartTime)
                {
                    //overlayItem in the item
                    overlayItem.Trim(false, offset * overlayItem.Duration / item.Duration);

                    //Modify start time
                    overlayItem.StartTime = (overlayItem.StartTime - item.StartTime) * (item.Duration + offset) / item.Duration + item.StartTime;
                }
                else
                {
                    //item is after overlay item
                    overlayItem.Trim(isLeftTrim, offset * (overlayItem.StartTime + overlayItem.Duration - item.StartTime) / item.Duration);                    
                }
            }

        }

        /// <summary>
        /// It's very likely to have defect when trim some item with overlays.
        /// It's very likely to have defect when trim some item with transition.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="offset"></param>
        /// <param name="isLeftTrim"></param>
        /// <param name="autoAdjustOverlay"></param>
        public void Trim(VisualItem item, long offset, bool isLeftTrim, bool autoAdjustOverlay = false)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Changes a clip's length by offset at its left or right edge and moves the video,
            // audio and overlay tracks to match. Nothing happens when offset is zero or the item
            // is on neither the video nor the audio track. Track notifications are batched between
            // BeginUpdate and EndUpdate.
            var containsInTracks = VideoTrackItems.Contains(item) || AudioTrackItems.Contains(item);

            if (offset != 0 && containsInTracks)
            {
                this.VideoTrack.BeginUpdate();
                this.AudioTrack.BeginUpdate();

                // Shrinking: a positive left offset or a negative right one. The removed range
                // starts at the clip start (left) or the new end (right). Example: right trim of
                // clip 0–10000 by -2000 gives ShiftRemove(8000, 2000). This branch does not call
                // item.Trim; the clip and its audio are shortened only through ShiftRemove on both
                // tracks.
                if ((isLeftTrim && offset > 0) || (!isLeftTrim && offset < 0))
                {
                    // The clone keeps the clip's range as it was before the change, for finding
                    // overlays that lay over it.
                    VisualItem oldItem = item.Clone() as VisualItem;

                    long cutTime = isLeftTrim ? item.StartTime : item.StartTime + item.Duration + offset;

                    this.VideoTrack.ShiftRemove(cutTime, Math.Abs(offset));
                    this.AudioTrack.ShiftRemove(cutTime, Math.Abs(offset));

                    foreach (Track eachOverlayTrack in this.OverlayTracks)
                    {
                        long overlayOffsetStartTime = cutTime;
                        IList<VisualItem> currentOverlayItems = new List<VisualItem>(1);
                        currentOverlayItems.Add(oldItem);

                        var overlayItems = eachOverlayTrack.Items.Intersect(currentOverlayItems, new VisualItemRangeCompare()).ToList();

                        //rightTrim
                        if (!isLeftTrim)
                        {
                            currentOverlayItems.Clear();
                            currentOverlayItems.Add(item);

                            var afterItems = eachOverlayTrack.Items.Intersect(currentOverlayItems, new VisualItemRangeCompare()).ToList();
                            // For a right trim, overlay counts over the old and new ranges are
                            // compared. If they differ and no auto adjust is asked for, the first
                            // overlay is cut at the old end when it runs past it, moved to the
                            // clip start and resized by the clip length minus its own.
                            if (!autoAdjustOverlay && overlayItems.Count != afterItems.Count)
                            {
                                var firstOverlay = overlayItems.FirstOrDefault();
                                if (firstOverlay != null)
                                {
                                    if (firstOverlay.StartTime + firstOverlay.Duration > oldItem.StartTime + oldItem.Duration)
                                    {
                                        eachOverlayTrack.Cut(firstOverlay, oldItem.StartTime + oldItem.Duration);
                                    }
                                    firstOverlay.StartTime = item.StartTime;
                                    var tailDuration = item.Duration - firstOverlay.Duration;
                                    firstOverlay.Trim(false, tailDuration);
                                }
                            }
                            else
                            {
                                var firstOverlay = overlayItems.FirstOrDefault();
                                if (firstOverlay != null)
                                {
                                    // Otherwise the first overlay is scaled, or trimmed by offset
                                    // when it runs past the old end; in both cases the overlay
                                    // range is then closed from its new end.
                                    if (autoAdjustOverlay && oldItem.Duration != 0)
                                    {
                                        AutoAdjustOverlay(oldItem, firstOverlay, isLeftTrim, offset);
                                        overlayOffsetStartTime = firstOverlay.StartTime + firstOverlay.Duration;
                                    }
                                    else if (firstOverlay.StartTime + firstOverlay.Duration > oldItem.StartTime + oldItem.Duration)
                                    {
                                        firstOverlay.Trim(false, offset);
                                        overlayOffsetStartTime = firstOverlay.StartTime + firstOverlay.Duration;
                                    }
                                }
                            }
                        }
                        else
                        {
                            var firstOverlay = overlayItems.FirstOrDefault();

                            // For a left trim, an overlay ending before the old start plus offset
                            // is moved to the clip start plus offset and resized; one starting
                            // before the clip is trimmed at its right by -offset and the range is
                            // closed from its new end.
                            if (firstOverlay != null && firstOverlay.StartTime + firstOverlay.Duration <= oldItem.StartTime + offset)
                            {
                                firstOverlay.StartTime = item.StartTime + offset;
                                var tailDuration = item.Duration - firstOverlay.Duration;
                                firstOverlay.Trim(false, tailDuration);
                            }
                            else if (firstOverlay != null && firstOverlay.StartTime < oldItem.StartTime)
                            {
                                firstOverlay.Trim(false, -offset);
                                overlayOffsetStartTime = firstOverlay.StartTime + firstOverlay.Duration;
                            }
                        }

                        //Adjust the overlay track
                        eachOverlayTrack.ShiftRemove(overlayOffsetStartTime, Math.Abs(offset));
                    }
                }
                else
                {
                    // Lengthening: a negative left offset or a positive right one. Each overlay
                    // track is shifted at the edge being extended: from the start or end of an
                    // overlay covering that edge, otherwise from the clip's own edge.
                    long shiftTime = isLeftTrim ? item.StartTime : item.StartTime + item.Duration;
                    IList<VisualItem> currentItemContainer = new List<VisualItem>(1);
                    currentItemContainer.Add(item);

                    foreach (Track eachOverlayTrack in this.OverlayTracks)
                    {
                        var overlayItems = eachOverlayTrack.Items.Intersect(currentItemContainer, new VisualItemRangeCompare()).ToList();
                        if (overlayItems.Count > 0)
                        {
                            VisualItem firstOverlay = null;
                            if (autoAdjustOverlay)
                            {
                                firstOverlay = overlayItems.FirstOrDefault();
                            }
                            else
                            {
                                // Without auto adjust, only an overlay that reaches the edge being
                                // extended is picked: for a left trim one starting at or before
                                // the new start, for a right trim one ending at or after the clip
                                // end.
                                firstOverlay = overlayItems.FirstOrDefault(i => isLeftTrim ? i.StartTime + offset <= item.StartTime : i.StartTime + i.Duration >= item.StartTime + item.Duration);
                            }
                            //Case 1: Overlay item contains item
                            if (firstOverlay != null)
                            {
                                //Case 1.1
                                if (isLeftTrim)
                                    eachOverlayTrack.Shift(firstOverlay.StartTime, Math.Abs(offset));
                                else
                                    eachOverlayTrack.Shift(firstOverlay.StartTime + firstOverlay.Duration, Math.Abs(offset));

                                if (autoAdjustOverlay && item.Duration != 0)
                                {
                                    AutoAdjustOverlay(item, firstOverlay, isLeftTrim, offset);
                                }
                                else
                                {
                                    firstOverlay.Trim(isLeftTrim, offset);
                                }
                            }

                            else
                            //Case 2: item contains overlay item
                            {
                                eachOverlayTrack.Shift(shiftTime, Math.Abs(offset));
                            }
                        }
                        else
                        {
                            eachOverlayTrack.Shift(shiftTime, Math.Abs(offset));
                        }

                    }

                    // Video and audio are shifted by the same amount before the clip and its
                    // linked audio grow, so neither overlaps what follows.
                    this.VideoTrack.Shift(shiftTime, Math.Abs(offset));
                    this.AudioTrack.Shift(shiftTime, Math.Abs(offset));
                    item.Trim(isLeftTrim, offset);

                    SourceItem videoItem = item as SourceItem;
                    if (videoItem != null && videoItem.LinkedItem != null)
                    {
                        videoItem.LinkedItem.Trim(isLeftTrim, offset);
                    }
                }

                if (item.GroupType != ItemGroupType.MovieWizard && this.Timeline.HasMovieThemeItem)
                {
                    // A left trim shrinks the clip for a positive offset, so the sign is flipped.
                    // Example: a left trim of -2000 extends the clip and the middle theme music by
                    // 2000.
                    UpdateMiddleMovieThemeDuration(isLeftTrim ? -offset : offset);
                    this.UpdateMovieThemeMusic();
                }

                this.VideoTrack.EndUpdate();
                this.AudioTrack.EndUpdate();
            }
        }

        /// <summary>
        /// Right-trims every image clip outside the theme group to the given length. Example: a
        /// 3000 image set to 5000 is trimmed by +2000, which lengthens it.
        /// </summary>
        public void SetDurationForAllImage(long duration)
        {
            var items = VideoTrackItems;
            foreach (var item in items)
            {
                if (item.Duration != duration && item is ImageItem && item.GroupType != ItemGroupType.MovieWizard)
                {
                    Trim(item, duration - item.Duration, false);
                }
            }
        }

        public void Clear()
        {
            // Empties the video, audio and registered overlay tracks; music, narration and text
            // tracks are left unchanged.
            this.VideoTrack.RemoveAll();
            this.AudioTrack.RemoveAll();

            foreach (Track eachOverlayTrack in this.OverlayTracks)
            {
                eachOverlayTrack.RemoveAll();
            }
        }

        public void AddOverlayTrack(Track track)
        {
            // Null is ignored; the same track can be added more than once.
            if (track != null)
            {
                OverlayTracks.Add(track);
            }
        }

        public void RemoveOverlayTrack(Track track)
        {
            // Removes the first matching entry; a track that is not in the list leaves it
            // unchanged.
            OverlayTracks.Remove(track);
        }

        public void FastSlowTextItem(VisualItem videoItem, double newRatio, double oldRatio)
        {
            // Retimes the text item related to a clip after its speed ratio changes, shifts the
            // later text, and resizes theme music by the clip's length change. A null clip or a
            // negative ratio returns without changes.
            if (videoItem == null || newRatio < 0 || oldRatio < 0)
            {
                return;
            }

            long markIn = -1;
            long markOut = -1;
            var relatedTextItem = FindRelatedTextItem(videoItem, out markIn, out markOut);

             long originalDuration = videoItem.Duration;
            // The new length is the native length at the new ratio minus the left and right
            // offsets scaled and rounded up. Example: native 10000, ratio 0.5, left 1X offset
            // 1000, right 0 gives 5000 - 500 = 4500. The offset is measured against Duration as it
            // stands when this runs.
            long newDuration = (long)(videoItem.NativeMediaDuration * newRatio)
                                                          - (long)Math.Ceiling(videoItem.LeftOffset1X * newRatio)
                                                          - (long)Math.Ceiling(videoItem.RightOffset1X * newRatio);
            long offset = newDuration - originalDuration;
            long originalTextItemDuration = markOut - markIn;
            bool isTextItemPlayToEnd = false;
            if (relatedTextItem != null && relatedTextItem.StartTime + relatedTextItem.Duration == videoItem.StartTime + videoItem.Duration)
            {
                isTextItemPlayToEnd = true;
            }

            // A smaller ratio gives a shorter clip: the text is adjusted before later text is
            // pulled in. Otherwise later text is pushed out first and the text is adjusted after.
            if (newRatio < oldRatio)
            {
                if (relatedTextItem != null && markIn >= 0 && markOut > 0)
                {
                    if (markIn > videoItem.StartTime)
                    {
                        // A text starting inside the clip moves in proportion. Example: 2000 into
                        // the clip, ratio 1 to 0.5, moves it by 2000 / 1 × -0.5 = -1000.
                        relatedTextItem.StartTime += (long)((markIn - videoItem.StartTime) / oldRatio * (newRatio - oldRatio));
                    }

                    // Text covering a span equal to the clip length changes by the clip's exact
                    // offset; a shorter span changes by its proportional share.
                    if (originalTextItemDuration == videoItem.Duration)
                    {
                        relatedTextItem.Trim(false, offset);
                    }
                    else
                    {
                        relatedTextItem.Trim(false, (long)((originalTextItemDuration / oldRatio) * (newRatio - oldRatio)));
                    }
                }

                this.Timeline.TextTrack.OverwriteShift(videoItem.StartTime + videoItem.Duration, offset);

            }
            else
            {
                this.Timeline.TextTrack.OverwriteShift(videoItem.StartTime + videoItem.Duration, offset);

                if (relatedTextItem != null && markIn >= 0 && markOut > 0)
                {
                    if (markIn > videoItem.StartTime)
                    {
                        relatedTextItem.StartTime += (long)((markIn - videoItem.StartTime) / oldRatio * (newRatio - oldRatio));
                    }

                    if (originalTextItemDuration == videoItem.Duration)
                    {
                        relatedTextItem.Trim(false, offset);
                    }
                    else
                    {
                        relatedTextItem.Trim(false, (long)((originalTextItemDuration / oldRatio) * (newRatio - oldRatio)));
                    }
                }
            }

            // Text that ended with the clip is re-aligned to end at the clip's new end, whatever
            // the adjustments above did.
            if (isTextItemPlayToEnd)
            {
                long trimOffset = videoItem.StartTime + newDuration - (relatedTextItem.StartTime + relatedTextItem.Duration);
                relatedTextItem.Trim(false, trimOffset);
            }

            UpdateMiddleMovieThemeDuration(offset);
            this.UpdateMovieThemeMusic(offset);
        }

        /// <summary>
        /// Returns the first text item in track order that overlaps the clip, with markIn and
        /// markOut set to the overlapping span. Example: clip 5000–10000, text 3000–7000 gives 5000
        /// and 7000. With no overlap it returns null and both marks stay -1.
        /// </summary>
        private TextItem FindRelatedTextItem(VisualItem videoItem, out long markIn, out long markOut)
        {
            TextItem firstItem = null;
            markIn = -1;
            markOut = -1;

            foreach (TextItem eachItem in this.Timeline.TextTrack.ReadOnlyItems)
            {
                if (eachItem.StartTime < videoItem.StartTime + videoItem.Duration && eachItem.StartTime + eachItem.Duration > videoItem.StartTime)
                {
                    if (eachItem.StartTime <= videoItem.StartTime && eachItem.StartTime + eachItem.Duration <= videoItem.StartTime + videoItem.Duration)
                    {
                        firstItem = eachItem;
                        markIn = videoItem.StartTime;
                        markOut = eachItem.StartTime + eachItem.Duration;
                        break;
                    }
                    else if (eachItem.StartTime <= videoItem.StartTime && eachItem.StartTime + eachItem.Duration > videoItem.StartTime + videoItem.Duration)
                    {
                        firstItem = eachItem;
                        markIn = videoItem.StartTime;
                        markOut = videoItem.StartTime + videoItem.Duration;
                        break;
                    }
                    else if (eachItem.StartTime > videoItem.StartTime && eachItem.StartTime + eachItem.Duration <= videoItem.StartTime + videoItem.Duration)
                    {
                        firstItem = eachItem;
                        markIn = eachItem.StartTime;
                        markOut = eachItem.StartTime + eachItem.Duration;
                        break;
                    }
                    else if (eachItem.StartTime > videoItem.StartTime && eachItem.StartTime + eachItem.Duration > videoItem.StartTime + videoItem.Duration)
                    {
                        firstItem = eachItem;
                        markIn = eachItem.StartTime;
                        markOut = videoItem.StartTime + videoItem.Duration;
                        break;
                    }
                }
            }

            return firstItem;
        }

        /// <summary>
        /// Theme music items get their native duration set to their length plus offset. Every music
        /// item after the first theme music item moves by offset. A single effect item is resized
        /// the same way. A zero offset does nothing.
        /// </summary>
        private void UpdateMiddleMovieThemeDuration(long offset)
        {
            if (offset != 0)
            {
                //adjust the middle movie wizard music item.
                bool isForExtending = false;
                foreach (VisualItem item in this.Timeline.MusicTrack.Items)
                {
                    if (item.GroupType == ItemGroupType.MovieWizard && item.AssetType == AssetType.Music)
                    {
                        AudioItem audioItem = item as AudioItem;
                        if (audioItem != null)
                        {
                            AudioItemOperation.UpdateNativeDuration(audioItem, offset + audioItem.Duration);
                        }

                        isForExtending = true;
                    }
                    else if (isForExtending)
                    {
                        item.StartTime += offset;
                    }
                }

                if (this.EffecTrack.Items.Count == 1)
                {
                    VisualItem effectItem = this.EffecTrack.Items[0];
                    effectItem.NativeMediaDuration = effectItem.Duration + offset;
                }
            }
        }

        /// <summary>
        /// Delegates to the static overload with this operation's timeline, so callers need only
        /// the offset.
        /// </summary>
        public void UpdateMovieThemeMusic(long offset = 0)
        {
            UpdateMovieThemeMusic(this.Timeline, offset);
        }

        #region Add transition effect support

        private void VideoTrack_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove actions change subscriptions, and only for items that implement
            // IStretchableItem.
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    if (e.NewItems.Count > 0)
                    {
                        SubscribeZoomRatioPreviewChangedEvent(e.NewItems.OfType<IStretchableItem>());
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    if (e.OldItems.Count > 0)
                    {
                        UnsubscribeZoomRatioPreviewChangedEvent(e.OldItems.OfType<IStretchableItem>());
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// While the edit history is in undo or redo, text items are not retimed.
        /// </summary>
        private void VideoItem_ZoomRatioPreviewChanged(object sender, ZoomRatioChangedEventArgs e)
        {
            //while redo/undo, do not trigger
            if (EditingSolution.Manager.CurrentTitle.EasyMovie.History.IsInUndoRedo == false)
                FastSlowTextItem((VisualItem)sender, e.NewZoomRatio, e.OldZoomRatio);
        }

        private void SubscribeZoomRatioPreviewChangedEvent(IEnumerable<IStretchableItem> stretchableItems)
        {
            foreach (IStretchableItem eachItem in stretchableItems)
            {
                eachItem.ZoomRatioPreviewChanged += VideoItem_ZoomRatioPreviewChanged;
            }
        }

        private void UnsubscribeZoomRatioPreviewChangedEvent(IEnumerable<IStretchableItem> stretchableItems)
        {
            foreach (IStretchableItem eachItem in stretchableItems)
            {
                eachItem.ZoomRatioPreviewChanged -= VideoItem_ZoomRatioPreviewChanged;
            }
        }

        #endregion

        #region Implement IDisposable interface

        /// <summary>
        /// Detaches from every current clip and from the collection, then clears the track; after
        /// this VideoTrack throws, and a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_videoTrack != null)
            {
                UnsubscribeZoomRatioPreviewChangedEvent(_videoTrack.ReadOnlyItems.OfType<IStretchableItem>());
                ((INotifyCollectionChanged)_videoTrack.ReadOnlyItems).CollectionChanged -= VideoTrack_CollectionChanged;
                _videoTrack = null;
            }
        }

        #endregion
    }
}
