/*
 * Converts the in-memory editing timeline into a tree of plain serialization objects, and rebuilds
 * a timeline from such a tree. Both directions walk timeline, then tracks, then items, then
 * effects, transitions and markers, through paired SerializeTo/DeserializeFrom extension overloads
 * that pick a branch by the runtime item type. When loading, subclass readers do their asset
 * lookups and set the zoom ratio before they call the shared base readers, so values derived from
 * those fields are ready when the base code needs them. Linked items on different tracks are
 * paired through a static pending list: item readers fill it, and the timeline reader resolves it
 * once every track is loaded. When saving as the user leaves the editing page, effect usage is
 * reported to an analytics helper through a queue that the dispatcher drains in small batches at
 * idle time, and effect names are cached under a lock.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

using SelleVan.AssetsManager;
using SelleVan.Assets.Interface;

using SelleVan.Movie.Interface;

using SelleVan.Common;
using SelleVan.Editing;
using SelleVan.Editing.Extensions;
using SelleVan.Editing.Serialization;
using SelleVan.Editing.Internal;
using SelleVan.Assets;

using NFX;

namespace SelleVan.Editing
{
    /// <summary>
    /// Serialization <see cref="IMovie"/>.
    /// </summary>
    public static class SerializationExtensions
    {
        #region Private fields

        // Cache FX interface instances.
        private static NFX.IEffectManager s_gaEffectManager;
        /// <summary>
        /// Guards both the lazily created effect manager and the name cache, so a lookup and the
        /// manager's creation happen as one step.
        /// </summary>
        private static readonly object s_gaEffectNameLock = new object();
        /// <summary>
        /// Maps an effect GUID to the name the effect manager returned for it. A null name is
        /// stored as well, so a failed lookup is not retried.
        /// </summary>
        private static readonly Dictionary<System.Guid, string> s_gaEffectNameCache = new Dictionary<System.Guid, string>();
        /// <summary>
        /// Protects the deferred analytics queue and the pump-scheduled flag, which are read and
        /// written together.
        /// </summary>
        private static readonly object s_deferredGALock = new object();
        /// <summary>
        /// Analytics events wait here until a dispatcher idle callback sends them.
        /// </summary>
        private static readonly Queue<DeferredGAEvent> s_deferredGAQueue = new Queue<DeferredGAEvent>();
        /// <summary>
        /// The largest number of queued events one idle callback sends before it yields and
        /// schedules the next callback.
        /// </summary>
        private const int DeferredGABatchSize = 8;
        /// <summary>
        /// True while a pump callback is queued or running with work left. It makes sure only one
        /// pump chain is active at a time.
        /// </summary>
        private static bool s_deferredGAPumpScheduled;

        #endregion

        /// <summary>
        /// Serialize the <see cref="IMovie"/> to <see cref="SelleVan.Editing.Serialization.Timeline"/> object.
        /// </summary>
        /// <param name="timeline"><see cref="SelleVan.Editing.Serialization.Timeline"/> object.</param>
        public static void SerializeTo(this IMovie movie, out SelleVan.Editing.Serialization.Timeline timeline, bool includeSubtitles = true)
        {
            // The `as` cast yields null for any IMovie that is not a Timeline. The Timeline
            // overload then returns an empty serial timeline instead of throwing.
            SerializeTo(movie as SelleVan.Editing.Timeline, out timeline, includeSubtitles);
        }

        /// <summary>
        /// Deserialize the <see cref="SelleVan.Editing.Serialization.Timeline"/> object to instance of <see cref="IMovie"/>.
        /// </summary>
        /// <param name="timeline"><see cref="SelleVan.Editing.Serialization.Timeline"/> object.</param>
        public static void DeserializeFrom(this IMovie movie, SelleVan.Editing.Serialization.Timeline timeline)
        {
            // A movie that is not a Timeline becomes null here, which makes the Timeline overload
            // do nothing.
            DeserializeFrom(movie as SelleVan.Editing.Timeline, timeline);
        }

        /// <summary>
        /// Serialize the <see cref="Timeline"/> to <see cref="SelleVan.Editing.Serialization.Timeline"/> object.
        /// </summary>
        /// <param name="timeline"><see cref="SelleVan.Editing.Serialization.Timeline"/> object.</param>
        public static void SerializeTo(this Timeline @this, out SelleVan.Editing.Serialization.Timeline timeline, bool includeSubtitles = true)
        {
            // The out value is assigned before the try, so the caller always receives a non-null
            // object. On a null source it is empty; after a swallowed exception, the fields
            // written before the failure stay filled and the rest keep their defaults.
            timeline = new SelleVan.Editing.Serialization.Timeline();

            try
            {
                if (@this != null)
                {
                    // The movie id is turned into text and parsed back, so its string form must be
                    // a valid GUID. If it is not, Parse throws, and the catch below handles the
                    // failure.
                    timeline.TimelineId = System.Guid.Parse(@this.Id.ToString());
                    // Express mode is stored as the storyboard view and every other mode as the
                    // timeline view. The reader reverses this by testing for the timeline view.
                    timeline.EditingViewMode = @this.MovieMode == MovieMode.ExpressMode ? EditingViewMode.Storyboard : EditingViewMode.Timeline;
                    timeline.ZoomRatio = @this.ZoomRatio;
                    timeline.Height = @this.Height;
                    timeline.IsWorkspaceEnabled = @this.IsWorkspaceEnabled;
                    timeline.MarkIn = @this.MarkIn;
                    timeline.MarkOut = @this.MarkOut;
                    timeline.AssociatedAuthoringMenu = @this.AssociatedAuthoringMenu;
                    timeline.AppliedMovieThemeID = @this.AppliedMovieThemeID;
                    timeline.AppliedMovieThemeMusicEnabled = @this.AppliedMovieThemeMusicEnabled;
                    timeline.AppliedMovieThemePanZoomEnabled = @this.AppliedMovieThemePanZoomEnabled;
                    timeline.AppliedMovieThemeSceneDetection = @this.AppliedSceneDetection;
                    timeline.AppliedMovieThemeMusicBalance = @this.AppliedMovieThemeMusicBalance;

                    // The capacity is only a hint. The list can end up shorter than Tracks because
                    // unknown track types and empty or excluded subtitle tracks add nothing.
                    List<Serialization.Track> tracks = new List<Serialization.Track>(@this.Tracks.Count);
                    for (int i = 0; i < @this.Tracks.Count; i++)
                    {
                        // Each track is matched to a serial counterpart by its runtime type,
                        // tested in this order. A track that matches none of the four checks is
                        // skipped without any trace.
                        if (@this.Tracks[i] is EffectTrack)
                        {
                            Serialization.EffectTrack effectTrack = new Serialization.EffectTrack();
                            ((EffectTrack)@this.Tracks[i]).SerializeTo(effectTrack);
                            tracks.Add(effectTrack);
                        }
                        else if (@this.Tracks[i] is VideoTrack)
                        {
                            Serialization.VideoTrack videoTrack = new Serialization.VideoTrack();
                            ((VideoTrack)@this.Tracks[i]).SerializeTo(videoTrack);
                            tracks.Add(videoTrack);
                        }
                        else if (@this.Tracks[i] is AudioTrack)
                        {
                            Serialization.AudioTrack audioTrack = new Serialization.AudioTrack();
                            ((AudioTrack)@this.Tracks[i]).SerializeTo(audioTrack);
                            tracks.Add(audioTrack);
                        }
                        else if (@this.Tracks[i] is SubtitleTrack)
                        {
                            // A subtitle track is written only when subtitles are requested and
                            // the track actually holds subtitles. Otherwise it leaves no entry at
                            // all, not even an empty one.
                            if (includeSubtitles)
                            {
                                if (((SubtitleTrack)@this.Tracks[i]).HasSubtitles())
                                {
                                    Serialization.SubtitleTrack subtitleTrack = new Serialization.SubtitleTrack();
                                    ((SubtitleTrack)@this.Tracks[i]).SerializeTo(subtitleTrack);
                                    tracks.Add(subtitleTrack);
                                }
                            }
                        }
                    }
                    // The position of each track in this array matters on load: the reader takes
                    // index 0 as the effect track and the last one or two audio entries as
                    // narration and music.
                    timeline.Tracks = tracks.ToArray();

                    // Chapters and guide lines are copied into arrays of exactly their collection
                    // sizes, each element produced by the element's own Serialize method.
                    ChapterCollection chapters = @this.ChapterManager.Chapters;
                    timeline.Chapters = new Serialization.Chapter[chapters.Count];
                    for (int i = 0; i < chapters.Count; i++)
                    {
                        timeline.Chapters[i] = chapters[i].Serialize();
                    }

                    // GuideLine
                    timeline.GuideLines = new Serialization.GuideLine[@this.GuideLines.Count];
                    for (int i = 0; i < @this.GuideLines.Count; i++)
                    {
                        timeline.GuideLines[i] = @this.GuideLines[i].Serialize();
                    }
                    timeline.LinkTimelineId = @this.LinkTimelineId;
                }
            }
            catch (Exception exp)
            {
                // Any exception is traced. It is rethrown only when editing debug is turned on in
                // the configuration; otherwise saving goes on with a partly filled timeline.
                NVTrace.ExceptionOutput(exp);
                if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                {
                    throw exp;
                }
            }
        }

        /// <summary>
        /// Deserialize the <see cref="SelleVan.Editing.Serialization.Timeline"/> object to  the instance of <see cref="Timeline"/>.
        /// </summary>
        /// <param name="timeline"><see cref="SelleVan.Editing.Serialization.Timeline"/> object.</param>
        public static void DeserializeFrom(this Timeline @this, SelleVan.Editing.Serialization.Timeline timeline)
        {
            // A null target or a null serial timeline makes the whole call a no-op: nothing is
            // validated and no events are raised.
            if (@this != null && timeline != null)
            {
                // validate timeline data.
                if (!TimelineHelper.IsSerialTimelineValid(timeline))
                {
                    // This validation sits outside the try below, so an invalid timeline always
                    // reaches the caller as an exception, whatever the debug setting.
                    throw new NVInvalidTimelineException();
                }

                // An empty GUID in the file keeps the id the movie already has, instead of
                // replacing it with an empty id.
                if (timeline.TimelineId != System.Guid.Empty)
                {
                    @this.Id = MovieId.NewID(timeline.TimelineId);
                }

                // This reverses the save mapping: only the timeline view becomes advanced mode,
                // and every other view value loads as express mode.
                @this.MovieMode = timeline.EditingViewMode == EditingViewMode.Timeline ? MovieMode.AdvancedMode : MovieMode.ExpressMode;
                @this.ZoomRatio = timeline.ZoomRatio;
                @this.Height = timeline.Height;
                @this.IsWorkspaceEnabled = timeline.IsWorkspaceEnabled;
                @this.MarkIn = timeline.MarkIn;
                @this.MarkOut = timeline.MarkOut;
                @this.AssociatedAuthoringMenu = timeline.AssociatedAuthoringMenu;
                // Theme settings and the link id exist only from format version 2 onward. Older
                // files leave whatever values the movie already holds.
                if (timeline.Version >= 2)
                {
                    @this.AppliedMovieThemeID = timeline.AppliedMovieThemeID;
                    @this.LinkTimelineId = timeline.LinkTimelineId;
                    @this.AppliedMovieThemeMusicEnabled = timeline.AppliedMovieThemeMusicEnabled;
                    @this.AppliedMovieThemePanZoomEnabled = timeline.AppliedMovieThemePanZoomEnabled;
                    @this.AppliedSceneDetection = timeline.AppliedMovieThemeSceneDetection;
                    @this.AppliedMovieThemeMusicBalance = timeline.AppliedMovieThemeMusicBalance;
                }

                // A failure inside this block stops loading the rest of the tracks, chapters and
                // guide lines, but the duration and mark notifications after the catch still run.
                try
                {
                    // Deserialize effect track
                    Serialization.EffectTrack effectTrack = timeline.Tracks[0] as Serialization.EffectTrack;
                    // Index 0 is taken to be the effect track. If it holds any other track type,
                    // the effect track stays unchanged.
                    if (effectTrack != null)
                    {
                        @this.EffectTrack.DeserializeFrom(effectTrack);
                    }

                    // Deserialize video track
                    int count = 0;

                    // Video tracks are read from the end toward index 1, skipping the effect track
                    // at index 0. The first video entry met from the end fills empty video track
                    // 0, the next fills track 1, and so on.
                    for (int i = timeline.Tracks.Length - 1; i > 0; --i)
                    {
                        Serialization.VideoTrack videoTrack = timeline.Tracks[i] as Serialization.VideoTrack;
                        if (videoTrack != null)
                        {
                            VideoTrack track = @this.GetEmptyVideoTrackByIndex(count++);
                            track.DeserializeFrom(videoTrack);

                            // make sure the duration of Audio item won't large than its mother video item
                            if (@this.MovieMode == MovieMode.ExpressMode && track.AudioTrack.Duration > track.Duration)
                            {
                                // Only the last audio item is tested, one at a time, and it is
                                // dropped while its midpoint lies past the video track's end. For
                                // example, with a track duration of 100, a last item starting at
                                // 80 with duration 50 has its midpoint at 105 and is removed. The
                                // next last item, starting at 40 with duration 40, has its
                                // midpoint at 60, so the loop stops there.
                                while (track.AudioTrack.Items.Count > 0)
                                {
                                    int lastItem = track.AudioTrack.Items.Count - 1;
                                    if (track.AudioTrack.Items[lastItem].StartTime + track.AudioTrack.Items[lastItem].Duration / 2 <= track.Duration)
                                        break;
                                    track.AudioTrack.Items.RemoveAt(lastItem);
                                }
                            }
                        }
                    }

                    // Deserialize audio track
                    for (int i = timeline.Tracks.Length - 1; i > 0; --i)
                    {
                        // Audio tracks are read from the end, and the loop stops at the first
                        // entry from the end that is not an audio track. Only the last two
                        // positions are used; any other audio track in that trailing run is
                        // skipped.
                        Serialization.AudioTrack audioTrack = timeline.Tracks[i] as Serialization.AudioTrack;
                        if (audioTrack == null)
                        {
                            break;
                        }

                        // music track is assigned after narration track, so narration track must be deserialized first.
                        if (i == (timeline.Tracks.Length - 1))
                        {
                            // The final track becomes narration.
                            @this.NarrationTrack.DeserializeFrom(audioTrack);
                        }
                        else if (i == (timeline.Tracks.Length - 2))
                        {
                            // The second-to-last track becomes music, and only when it is an audio
                            // track too, because the loop has already stopped at any non-audio
                            // entry.
                            @this.MusicTrack.DeserializeFrom(audioTrack);
                        }
                    }

                    // Only the subtitle track nearest the end is loaded, and nothing is loaded
                    // when the movie has no subtitle track to receive it.
                    for (int i = timeline.Tracks.Length - 1; i > 0; --i)
                    {
                        Serialization.SubtitleTrack subtitleTrack = timeline.Tracks[i] as Serialization.SubtitleTrack;
                        if (subtitleTrack != null && @this.SubtitleTrack != null)
                        {
                            @this.SubtitleTrack.DeserializeFrom(subtitleTrack);
                            break;
                        }
                    }

                    // This must run after every track is loaded, because the source item readers
                    // register the pending link records that it pairs up.
                    BuildLinkageInformation();

                    // Chapters and guide lines are appended to the existing collections, not put
                    // in place of them. Each new chapter shares the timeline's undo history.
                    for (int i = 0; i < timeline.Chapters.Length; i++)
                    {
                        Serialization.Chapter chapter = timeline.Chapters[i];
                        SelleVan.Editing.Chapter chap = new SelleVan.Editing.Chapter(chapter.Name, chapter.Position, @this.ChapterManager);
                        chap.UndoHistory = @this.UndoHistory;
                        @this.ChapterManager.Chapters.Add(chap);
                    }

                    for (int i = 0; i < timeline.GuideLines.Length; i++)
                    {
                        Serialization.GuideLine guideLine = timeline.GuideLines[i];
                        GuideLine line = new GuideLine(guideLine.Type, guideLine.Position);
                        @this.GuideLines.Add(line);
                    }
                }
                catch (Exception exp)
                {
                    // In the same way as when saving, a loading error is traced and rethrown only
                    // in editing debug mode.
                    NVTrace.ExceptionOutput(exp);
                    if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                    {
                        throw exp;
                    }
                }

                // A zero-length Add notification is raised so that listeners recompute the
                // timeline duration from the newly loaded tracks.
                @this.OnTrackDurationChanged(@this, new DurationChangedEventArgs(DurationChangedAction.Add, 0, 0));

                // Mark-change events are raised only for user-defined marks, after the mark values
                // were set earlier from the file.
                if (@this.IsMarkUserDefined)
                {
                    @this.NotifyMarkChanged(TimelineMarkChangeType.MarkIn, @this.MarkIn);
                    @this.NotifyMarkChanged(TimelineMarkChangeType.MarkOut, @this.MarkOut);
                }
                // Track indexes are refreshed last, after every track's contents and order are
                // final.
                @this.UpdateTracksIndex();
            }
        }

        /// <summary>
        /// Copies the layout and visibility fields shared by every track kind. The typed track
        /// serializers call it first and then override or add their own fields.
        /// </summary>
        static void SerializeTo(this Track @this, SelleVan.Editing.Serialization.Track track)
        {
            if (@this != null && track != null)
            {
                track.Name = @this.Name;
                track.Height = @this.Height;
                track.UserDefinedHeight = @this.UserDefinedHeight;
                track.IsVisible = @this.IsVisible;
                track.IsItemsVisible = @this.IsItemsVisible;
                track.IsItemsLocked = @this.IsItemsLocked;
            }
        }

        /// <summary>
        /// Restores the shared track fields. The effect track reader overrides height, user-defined
        /// height and visibility right after this call.
        /// </summary>
        static void DeserializeFrom(this Track @this, SelleVan.Editing.Serialization.Track track)
        {
            if (@this != null && track != null)
            {
                @this.Name = track.Name;
                @this.Height = track.Height;
                @this.UserDefinedHeight = track.UserDefinedHeight;
                @this.IsVisible = track.IsVisible;
                @this.IsItemsVisible = track.IsItemsVisible;
                @this.IsItemsLocked = track.IsItemsLocked;
            }
        }

        /// <summary>
        /// Writes the track's view mode, one serial item per live item at the same index, and the
        /// track's own audio track.
        /// </summary>
        static void SerializeTo(this VideoTrack @this, SelleVan.Editing.Serialization.VideoTrack videoTrack)
        {
            if (@this != null && videoTrack != null)
            {
                @this.SerializeTo((SelleVan.Editing.Serialization.Track)videoTrack);
                videoTrack.ViewMode = @this.ViewMode;

                // The array is sized to the live item count. An item that fails in non-debug mode
                // leaves a null entry at its index instead of shortening the array.
                videoTrack.Items = new SelleVan.Editing.Serialization.VisualItem[@this.Items.Count];
                for (int i = 0; i < @this.Items.Count; i++)
                {
                    try
                    {
                        if (@this.Items[i] is VideoItem)
                        {
                            SelleVan.Editing.Serialization.VideoItem serialVideoItem = new SelleVan.Editing.Serialization.VideoItem();
                            (@this.Items[i] as VideoItem).SerializeTo(serialVideoItem);
                            videoTrack.Items[i] = serialVideoItem;
                        }
                        else if (@this.Items[i] is ImageItem)
                        {
                            SelleVan.Editing.Serialization.ImageItem serialImageItem = new SelleVan.Editing.Serialization.ImageItem();
                            (@this.Items[i] as ImageItem).SerializeTo(serialImageItem);
                            videoTrack.Items[i] = serialImageItem;
                        }
                        else if (@this.Items[i] is TextItem)
                        {
                            SelleVan.Editing.Serialization.TextItem serialTextItem = new SelleVan.Editing.Serialization.TextItem();
                            (@this.Items[i] as TextItem).SerializeTo(serialTextItem);
                            videoTrack.Items[i] = serialTextItem;
                        }
                        else if (@this.Items[i] is SceneItem)
                        {
                            SelleVan.Editing.Serialization.SceneItem serialSceneItem = new SelleVan.Editing.Serialization.SceneItem();
                            (@this.Items[i] as SceneItem).SerializeTo(serialSceneItem);
                            videoTrack.Items[i] = serialSceneItem;
                        }
                        else if (@this.Items[i] is PlaceholderItem)
                        {
                            SelleVan.Editing.Serialization.PlaceholderItem serialPlaceholderItem = new SelleVan.Editing.Serialization.PlaceholderItem();
                            (@this.Items[i] as PlaceholderItem).SerializeTo(serialPlaceholderItem);
                            videoTrack.Items[i] = serialPlaceholderItem;
                        }
                        else if (@this.Items[i] is CompositeItem)
                        {
                            SelleVan.Editing.Serialization.CompositeItem serialCompositeItem = new SelleVan.Editing.Serialization.CompositeItem();
                            (@this.Items[i] as CompositeItem).SerializeTo(serialCompositeItem);
                            videoTrack.Items[i] = serialCompositeItem;
                        }
                        else
                        {
                            // An item type with no serializer throws here. The catch then traces
                            // it and leaves that slot null unless debug mode rethrows.
                            throw new NotImplementedException("this type does not implement to serialize!");
                        }
                    }
                    catch (Exception exp)
                    {
                        NVTrace.ExceptionOutput(exp);
                        if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                        {
                            throw exp;
                        }
                    }
                }

                // The audio track that belongs to this video track is nested inside the serial
                // video track instead of being listed as a separate timeline track.
                Serialization.AudioTrack audioTrack = new Serialization.AudioTrack();
                @this.AudioTrack.SerializeTo(audioTrack);
                videoTrack.AudioTrack = audioTrack;
            }
        }

        /// <summary>
        /// Finds an audio item on the track that has the same start time, duration and full name as
        /// the composite item's first audio item, and makes the composite use that track item
        /// instead.
        /// </summary>
        static void FindAndReplaceAudioItem(AudioTrack aTrack, CompositeItem compositeItem)
        {
            // Nothing happens when the composite has no audio items or the track has no item list.
            if (compositeItem.AudioItems.Count > 0 && aTrack.Items != null)
            {
                AudioItem ccItem = compositeItem.AudioItems[0] as AudioItem;
                foreach (VisualItem item in aTrack.Items)
                {
                    if (item is AudioItem)
                    {
                        // All three values must be equal, and the name is compared by plain
                        // Equals, so it is case-sensitive. Every matching item triggers a
                        // replacement, so with several matches the last one wins.
                        if ((item as AudioItem).StartTime == ccItem.StartTime &&
                            (item as AudioItem).Duration == ccItem.Duration &&
                            (item as AudioItem).FullName.Equals(ccItem.FullName))
                        {
                            compositeItem.ReplaceAudioItem(item as AudioItem);
                            // The flag is set only when a match was found; composites without a
                            // matching track audio item keep their loaded value.
                            compositeItem.IsRidBlackEdge = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the track's audio track first and then its items in file order, and finally
        /// refreshes effect durations for cross-faded pairs.
        /// </summary>
        static void DeserializeFrom(this VideoTrack @this, SelleVan.Editing.Serialization.VideoTrack videoTrack)
        {
            if (@this != null && videoTrack != null)
            {
                @this.DeserializeFrom((SelleVan.Editing.Serialization.Track)videoTrack);

                if (videoTrack != null)
                {
                    @this.ViewMode = videoTrack.ViewMode;

                    // The audio track is loaded before any visual item. This order lets the
                    // composite branch below find matching audio items already on the track.
                    @this.AudioTrack.DeserializeFrom(videoTrack.AudioTrack);

                    for (int i = 0; i < videoTrack.Items.Length; i++)
                    {
                        try
                        {
                            VisualItem newItem = null;
                            if (videoTrack.Items[i] is SelleVan.Editing.Serialization.TextItem)
                            {
                                // Every new item is built with this track as its parent and with
                                // the track's frame rate, and it shares the track's undo history
                                // before it reads its fields.
                                TextItem textItem = new TextItem(@this, @this.FrameRate);
                                textItem.UndoHistory = @this.UndoHistory;
                                textItem.DeserializeFrom(videoTrack.Items[i] as SelleVan.Editing.Serialization.TextItem);
                                newItem = textItem;
                            }
                            else if (videoTrack.Items[i] is SelleVan.Editing.Serialization.ImageItem)
                            {
                                ImageItem imageItem = new ImageItem(@this, @this.FrameRate);
                                imageItem.UndoHistory = @this.UndoHistory;
                                imageItem.DeserializeFrom(videoTrack.Items[i] as SelleVan.Editing.Serialization.ImageItem);
                                newItem = imageItem;
                            }
                            else if (videoTrack.Items[i] is SelleVan.Editing.Serialization.VideoItem)
                            {
                                VideoItem videoItem = new VideoItem(@this, @this.FrameRate);
                                videoItem.UndoHistory = @this.UndoHistory;
                                videoItem.DeserializeFrom(videoTrack.Items[i] as SelleVan.Editing.Serialization.VideoItem);
                                newItem = videoItem;
                            }
                            else if (videoTrack.Items[i] is SelleVan.Editing.Serialization.SceneItem)
                            {
                                SceneItem sceneItem = new SceneItem(@this, @this.FrameRate);
                                sceneItem.UndoHistory = @this.UndoHistory;
                                sceneItem.DeserializeFrom(videoTrack.Items[i] as SelleVan.Editing.Serialization.SceneItem);
                                newItem = sceneItem;
                            }
                            else if (videoTrack.Items[i] is SelleVan.Editing.Serialization.PlaceholderItem)
                            {
                                PlaceholderItem placeholderItem = new PlaceholderItem(@this, @this.FrameRate);
                                placeholderItem.UndoHistory = @this.UndoHistory;
                                placeholderItem.DeserializeFrom(videoTrack.Items[i] as SelleVan.Editing.Serialization.PlaceholderItem);
                                newItem = placeholderItem;
                            }
                            else if (videoTrack.Items[i] is SelleVan.Editing.Serialization.CompositeItem)
                            {
                                CompositeItem compositeItem = new CompositeItem(@this, @this.FrameRate);
                                compositeItem.UndoHistory = @this.UndoHistory;
                                compositeItem.DeserializeFrom(videoTrack.Items[i] as SelleVan.Editing.Serialization.CompositeItem);
                                newItem = compositeItem;
                                // This runs after the composite has loaded, so its own audio items
                                // exist for the comparison.
                                FindAndReplaceAudioItem(@this.AudioTrack, compositeItem);
                            }
                            else
                            {
                                throw new NotImplementedException("this type does not implement to deserialize!");
                            }

                            if (newItem != null)
                            {
                                // Items are appended in file order. The cross-transition reader
                                // relies on this, because it takes the track's current last item
                                // as the previous item.
                                @this.Items.Add(newItem);
                            }
                        }
                        catch (NVInvalidNodeException exp)
                        {
                            // An invalid node drops only this item and leaves a trace; loading
                            // continues with the next item.
                            NVTrace.TraceOutput("Video track exception: {0}", exp.Message);
                        }
                        catch (Exception exp)
                        {
                            // Any other failure is traced and skipped unless editing debug mode
                            // rethrows it.
                            NVTrace.ExceptionOutput(exp);
                            if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                            {
                                throw exp;
                            }
                        }
                    }

                    // if the index-th item is cross fade in, then update item effectsDuration
                    foreach (var item in @this.Items)
                    {
                        // The effect durations of a cross-faded pair depend on both items, so they
                        // are updated only after the whole track is loaded and both items exist.
                        var destItem = item as SourceItem;
                        if (destItem != null && destItem.FadeInTransition != null &&
                        destItem.FadeInTransition.TransitionType == TransitionType.Cross)
                        {
                            var srcItem = destItem.FadeInTransition.CrossItem;
                            if (srcItem != null)
                                srcItem.UpdateEffectsDuration();
                            destItem.UpdateEffectsDuration();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subtitle tracks hold text items only. Any other item type throws, and in non-debug mode
        /// it leaves a null entry.
        /// </summary>
        static void SerializeTo(this SubtitleTrack @this, SelleVan.Editing.Serialization.SubtitleTrack subtitleTrack)
        {
            if (@this != null && subtitleTrack != null)
            {
                @this.SerializeTo((SelleVan.Editing.Serialization.Track)subtitleTrack);

                subtitleTrack.Items = new SelleVan.Editing.Serialization.VisualItem[@this.Items.Count];
                for (int i = 0; i < @this.Items.Count; i++)
                {
                    try
                    {
                        if (@this.Items[i] is TextItem)
                        {
                            SelleVan.Editing.Serialization.TextItem serialTextItem = new SelleVan.Editing.Serialization.TextItem();
                            (@this.Items[i] as TextItem).SerializeTo(serialTextItem);
                            subtitleTrack.Items[i] = serialTextItem;
                        }
                        else
                        {
                            throw new NotImplementedException("this type does not implement to serialize!");
                        }
                    }
                    catch (Exception exp)
                    {
                        NVTrace.ExceptionOutput(exp);
                        if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                        {
                            throw exp;
                        }
                    }
                }
            }
        }

        static void DeserializeFrom(this SubtitleTrack @this, SelleVan.Editing.Serialization.SubtitleTrack subtitleTrack)
        {
            if (@this != null && subtitleTrack != null)
            {
                @this.DeserializeFrom((SelleVan.Editing.Serialization.Track)subtitleTrack);

                // The frame rate comes from the parent timeline before any item is built, because
                // each text item is created with the track's frame rate. Without a parent
                // timeline, the track keeps its current rate.
                Timeline timeline = @this.FindParent<Timeline>();
                if (timeline != null)
                    @this.FrameRate = timeline.FrameRate;

                for (int i = 0; i < subtitleTrack.Items.Length; i++)
                {
                    try
                    {
                        if (subtitleTrack.Items[i] is SelleVan.Editing.Serialization.TextItem)
                        {
                            TextItem textItem = new TextItem(@this, @this.FrameRate);
                            textItem.UndoHistory = @this.UndoHistory;
                            textItem.DeserializeFrom(subtitleTrack.Items[i] as SelleVan.Editing.Serialization.TextItem);

                            @this.Items.Add(textItem);
                        }
                        else
                        {
                            // Entries that are not text items are rejected one by one. Like
                            // invalid nodes, they are traced and skipped unless debug mode
                            // rethrows.
                            throw new NotImplementedException("this type does not implement to deserialize!");
                        }
                    }
                    catch (NVInvalidNodeException exp)
                    {
                        NVTrace.TraceOutput("Subtitle track exception: {0}", exp.Message);
                    }
                    catch (Exception exp)
                    {
                        NVTrace.ExceptionOutput(exp);
                        if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                        {
                            throw exp;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the shared track fields and view mode, one serial audio item per live item, and
        /// the audio level effect only when it has been modified.
        /// </summary>
        static void SerializeTo(this AudioTrack @this, SelleVan.Editing.Serialization.AudioTrack audioTrack)
        {
            if (@this != null && audioTrack != null)
            {
                @this.SerializeTo((SelleVan.Editing.Serialization.Track)audioTrack);
                audioTrack.ViewMode = @this.ViewMode;

                audioTrack.Items = new SelleVan.Editing.Serialization.VisualItem[@this.Items.Count];
                for (int i = 0; i < @this.Items.Count; i++)
                {
                    try
                    {
                        // Every item on an audio track is treated as an audio item. An item of
                        // another type fails inside the try and leaves a null entry.
                        SelleVan.Editing.Serialization.AudioItem serialAudioItem = new SelleVan.Editing.Serialization.AudioItem();
                        (@this.Items[i] as AudioItem).SerializeTo(serialAudioItem);
                        audioTrack.Items[i] = serialAudioItem;
                    }
                    catch (Exception exp)
                    {
                        NVTrace.ExceptionOutput(exp);
                        if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                        {
                            throw exp;
                        }
                    }
                }

                // An unmodified audio level is left out, so the file holds a null level and the
                // reader keeps its default.
                if (@this.AudioLevel.IsModified)
                {
                    audioTrack.AudioLevel = new Serialization.EffectItem();
                    @this.AudioLevel.SerializeTo(audioTrack.AudioLevel);
                }
            }
        }

        /// <summary>
        /// Rebuilds audio items in file order. Items that cannot be loaded are traced and skipped
        /// rather than failing the whole track.
        /// </summary>
        static void DeserializeFrom(this AudioTrack @this, SelleVan.Editing.Serialization.AudioTrack audioTrack)
        {
            if (@this != null && audioTrack != null)
            {
                @this.DeserializeFrom((SelleVan.Editing.Serialization.Track)audioTrack);

                if (audioTrack != null)
                {
                    @this.ViewMode = audioTrack.ViewMode;

                    for (int i = 0; i < audioTrack.Items.Length; i++)
                    {
                        try
                        {
                            AudioItem audioItem = new AudioItem(@this, @this.FrameRate);
                            audioItem.UndoHistory = @this.UndoHistory;
                            // This is a direct cast, so an entry that is not an audio item throws
                            // an invalid-cast exception, which goes to the general catch below.
                            audioItem.DeserializeFrom((Serialization.AudioItem)audioTrack.Items[i]);
                            @this.Items.Add(audioItem);
                        }
                        catch (NVInvalidNodeException exp)
                        {
                            NVTrace.TraceOutput("Audio track exception: {0}", exp.Message);
                        }
                        catch (Exception exp)
                        {
                            NVTrace.ExceptionOutput(exp);
                            if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                            {
                                throw exp;
                            }
                        }
                    }

                    // The audio level is read only from track definition version 2 onward and only
                    // when present, so older files keep the default level.
                    if (audioTrack.DefinitionVersion >= 2 && audioTrack.AudioLevel != null)
                    {
                        @this.AudioLevel.DeserializeFrom(audioTrack.AudioLevel);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the shared track fields and then fixes height, user-defined height and visibility
        /// to constant values, whatever the live track has.
        /// </summary>
        static void SerializeTo(this EffectTrack @this, SelleVan.Editing.Serialization.EffectTrack effectTrack)
        {
            if (@this != null && effectTrack != null)
            {
                @this.SerializeTo((Serialization.Track)effectTrack);

                // The effect track is always saved as small, with no user height, and visible.
                effectTrack.Height = TrackHeight.Small;
                effectTrack.UserDefinedHeight = 0;
                effectTrack.IsVisible = true;

                effectTrack.Items = new Serialization.VisualItem[@this.Items.Count];
                for (int i = 0; i < @this.Items.Count; i++)
                {
                    try
                    {
                        SelleVan.Editing.Serialization.EffectItem serialEffectItem = new SelleVan.Editing.Serialization.EffectItem();
                        (@this.Items[i] as EffectItem).SerializeTo(serialEffectItem);
                        effectTrack.Items[i] = serialEffectItem;
                    }
                    catch (Exception exp)
                    {
                        NVTrace.ExceptionOutput(exp);
                        if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                        {
                            throw exp;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores the effect track and forces the same fixed layout that the writer stores, so a
        /// hand-edited file cannot change it.
        /// </summary>
        static void DeserializeFrom(this EffectTrack @this, SelleVan.Editing.Serialization.EffectTrack effectTrack)
        {
            if (@this != null && effectTrack != null)
            {
                @this.DeserializeFrom((SelleVan.Editing.Serialization.Track)effectTrack);

                @this.Height = TrackHeight.Small;
                @this.UserDefinedHeight = 0;
                @this.IsVisible = true;

                for (int i = 0; i < effectTrack.Items.Length; i++)
                {
                    // Each effect item is created outside the try, but it is added to the track
                    // only if its fields load without an exception.
                    EffectItem effectItem = new EffectItem(@this, @this.FrameRate);
                    effectItem.UndoHistory = @this.UndoHistory;
                    try
                    {
                        // The effect reader turns any failure into an invalid-node exception. In
                        // practice, a bad or missing effect is traced and dropped here instead of
                        // failing the track.
                        effectItem.DeserializeFrom((Serialization.EffectItem)effectTrack.Items[i]);
                        @this.Items.Add(effectItem);
                    }
                    catch (NVInvalidNodeException exp)
                    {
                        NVTrace.TraceOutput("Effect track exception: {0}", exp.Message);
                    }
                    catch (Exception exp)
                    {
                        NVTrace.ExceptionOutput(exp);
                        if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                        {
                            throw exp;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies timing, offsets, grouping and clip markers shared by every item kind. All typed
        /// item serializers reach this through their base calls.
        /// </summary>
        static void SerializeTo(this VisualItem @this, SelleVan.Editing.Serialization.VisualItem visualItem)
        {
            if (@this != null && visualItem != null)
            {
                visualItem.Name = @this.Name;
                visualItem.StartTime = @this.StartTime;
                visualItem.Duration = @this.Duration;
                visualItem.Description = @this.Description;
                visualItem.OriginalAR = @this.OriginalAR;
                visualItem.LeftOffset = @this.LeftOffset;
                visualItem.RightOffset = @this.RightOffset;
                visualItem.GroupType = @this.GroupType;
                visualItem.GroupID = @this.GroupID;

                try
                {
                    // The marker array is created only when markers exist. With none, ClipMarkers
                    // stays null, and the reader accepts that.
                    if (@this.ClipMarkerManager.ReadOnlyMarkers.Count > 0)
                    {
                        visualItem.ClipMarkers = new Serialization.ClipMarker[@this.ClipMarkerManager.ReadOnlyMarkers.Count];
                        for (int i = 0; i < @this.ClipMarkerManager.ReadOnlyMarkers.Count; i++)
                        {
                            Serialization.ClipMarker item = new Serialization.ClipMarker();
                            item.Position = @this.ClipMarkerManager.ReadOnlyMarkers[i].Position;
                            item.MarkerType = @this.ClipMarkerManager.ReadOnlyMarkers[i].MarkerType;
                            visualItem.ClipMarkers[i] = item;
                        }
                    }
                }
                catch (Exception exp)
                {
                    NVTrace.ExceptionOutput(exp);
                    if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                    {
                        throw exp;
                    }
                }
            }
        }

        /// <summary>
        /// Restores the shared item fields and derives the total and native durations. Subclass
        /// readers set the zoom ratio before calling this, because the native duration divides by
        /// it.
        /// </summary>
        static void DeserializeFrom(this VisualItem @this, SelleVan.Editing.Serialization.VisualItem visualItem)
        {
            if (@this != null && visualItem != null)
            {
                @this.Name = visualItem.Name;
                @this.StartTime = visualItem.StartTime;
                // Duration is written straight into the private field by reflection instead of
                // through the Duration property.
                @this.SetPrivateInstanceFieldValue<VisualItem>("_duration", visualItem.Duration);
                @this.Description = visualItem.Description;
                @this.OriginalAR = visualItem.OriginalAR;
                @this.LeftOffset = visualItem.LeftOffset;
                @this.RightOffset = visualItem.RightOffset;
                @this.GroupType = visualItem.GroupType;
                @this.GroupID = visualItem.GroupID;
                // For example, Duration 300 with LeftOffset 50 and RightOffset 50 gives a
                // TotalFrameDuration of 400. With ZoomRatio 2, the next line gives a
                // NativeMediaDuration of 200.
                @this.TotalFrameDuration = visualItem.Duration + @this.LeftOffset + @this.RightOffset;
                @this.NativeMediaDuration = (long)(@this.TotalFrameDuration / @this.ZoomRatio);

                try
                {
                    if (visualItem.ClipMarkers != null && visualItem.ClipMarkers.Length > 0)
                    {
                        for (int i = 0; i < visualItem.ClipMarkers.Length; i++)
                        {
                            Marker marker = null;
                            Serialization.ClipMarker clipMarker = visualItem.ClipMarkers[i];
                            // For version 1 markers, the position is a fraction of the item's
                            // duration. For example, a position of 0.25 on an item with duration
                            // 400 becomes the absolute position 100.
                            if (clipMarker.Version < 2) {
                                marker = new Marker(clipMarker.MarkerType, Convert.ToInt64(clipMarker.Position * @this.Duration));
                            }
                            else {
                                // Older project files store relative positions, newer ones absolute positions.
                                marker = new Marker(clipMarker.MarkerType, (long)(clipMarker.Position));
                            }

                            marker.UndoHistory = @this.UndoHistory;
                            @this.ClipMarkerManager.Add(marker);
                        }

                        // Remove clipmarkers that are outside the tracks range.
                        @this.ClipMarkerManager.TrimMarkers(false, 0, @this.Duration);
                    }
                }
                catch (Exception exp)
                {
                    NVTrace.ErrorOutput("Fail to load item. Exception {0}", exp.Message);
                    // Marker failures are raised as an invalid-timeline exception, not an
                    // invalid-node exception. Track loops therefore handle them in their general
                    // catch, where they are swallowed unless debug mode rethrows.
                    throw new NVInvalidTimelineException("Invalid visual item.", exp);
                }
            }
        }

        /// <summary>
        /// Adds label, aspect ratio, link ids, modified basic effects, custom effects and
        /// transitions to the visual fields. While leaving the editing page, it also reports the
        /// effects used.
        /// </summary>
        static void SerializeTo(this SourceItem @this, SelleVan.Editing.Serialization.SourceItem sourceItem)
        {
            // Analytics are sent only when the editing manager exists and reports that the editing
            // page is being left. Ordinary saves send nothing.
            bool leaveEditingPage = false;
            if (EditingSolution.Manager != null)
            {
                leaveEditingPage = EditingSolution.Manager.LeaveEditingPage;
            }

            if (@this != null && sourceItem != null)
            {
                @this.SerializeTo((SelleVan.Editing.Serialization.VisualItem)sourceItem);

                sourceItem.Label2 = @this.Label;
                sourceItem.AspectRatio = @this.AspectRatio;

                // The first item of a linked pair to be serialized keeps its own serial object.
                // When the partner is serialized later, it finds that object, writes each item's
                // Id into the other's LinkedItem, and clears the kept reference.
                if (@this.LinkedItem != null)
                {
                    if (@this.LinkedItem.SerialSourceItem != null)
                    {
                        @this.LinkedItem.SerialSourceItem.LinkedItem = sourceItem.Id;
                        sourceItem.LinkedItem = @this.LinkedItem.SerialSourceItem.Id;
                        @this.LinkedItem.SerialSourceItem = null;
                    }
                    else
                    {
                        @this.SerialSourceItem = sourceItem;
                    }
                }

                // Serialize only the modified basic effects
                if (@this.BasicEffects.Count > 0)
                {
                    // Unmodified basic effects are not written, and BasicEffects stays null when
                    // none were modified. The reader rebuilds defaults through LoadBasicEffects
                    // and overlays only the saved ones.
                    List<EffectItem> modifiedEffects = new List<EffectItem>();
                    for (int i = 0; i < @this.BasicEffects.Count; i++)
                    {
                        EffectItem basicEffect = @this.BasicEffects[i];
                        if (basicEffect.IsModified)
                        {
                            modifiedEffects.Add(basicEffect);
                        }
                    }

                    if (modifiedEffects.Count > 0)
                    {
                        sourceItem.BasicEffects = new SelleVan.Editing.Serialization.EffectItem[modifiedEffects.Count];
                        for (int i = 0; i < modifiedEffects.Count; i++)
                        {
                            SelleVan.Editing.Serialization.EffectItem serialEffectItem = new SelleVan.Editing.Serialization.EffectItem();
                            modifiedEffects[i].SerializeTo(serialEffectItem);
                            sourceItem.BasicEffects[i] = serialEffectItem;
                        }
                    }
                }

                // Serialize custom effects
                if (@this.CustomEffects.Count > 0)
                {
                    sourceItem.CustomEffects = new SelleVan.Editing.Serialization.EffectItem[@this.CustomEffects.Count];
                    for (int i = 0; i < @this.CustomEffects.Count; i++)
                    {
                        SelleVan.Editing.Serialization.EffectItem serialEffectItem = new SelleVan.Editing.Serialization.EffectItem();
                        @this.CustomEffects[i].SerializeTo(serialEffectItem);
                        sourceItem.CustomEffects[i] = serialEffectItem;

                        // The asset is looked up from the GUID just written, with sub-id -1. An
                        // effect with no matching library asset is saved but not reported.
                        AssetId effectAssetId = LibraryHelper.GetEffectAssetId(serialEffectItem.Guid, -1);
                        if (leaveEditingPage && effectAssetId != null)
                        {
                            SendEffectsGA(effectAssetId);
                        }
                    }
                }

                // Serialize fade in transition effect
                if (@this.FadeInTransition != null)
                {
                    AssetId fadeInAssetId = @this.FadeInTransition.AssetID;
                    if (leaveEditingPage && fadeInAssetId != null)
                    {
                        SendEffectsGA(fadeInAssetId);
                    }

                    sourceItem.FadeInTransition = new SelleVan.Editing.Serialization.TransitionItem();
                    @this.FadeInTransition.SerializeTo(sourceItem.FadeInTransition);
                }

                // Serialize fade out transition effect
                if (@this.FadeOutTransition != null)
                {
                    AssetId fadeOutAssetId = @this.FadeOutTransition.AssetID;
                    if (leaveEditingPage && fadeOutAssetId != null)
                    {
                        SendEffectsGA(fadeOutAssetId);
                    }

                    sourceItem.FadeOutTransition = new SelleVan.Editing.Serialization.TransitionItem();
                    @this.FadeOutTransition.SerializeTo(sourceItem.FadeOutTransition);
                }

                // Text and image items report their own asset as well as any effects and
                // transitions they carry.
                if (leaveEditingPage)
                {
                    if (@this.ItemType == ItemType.TextItem || @this.ItemType == ItemType.ImageItem)
                    {
                        SendEffectsGA(@this.AssetID);
                    }
                }
            }
        }

        // Sends analytics events for an added effect.
        static void SendEffectsGA(AssetId assetID)
        {
            // Builds category names from either a graphics file path or the effect's original
            // name, and queues level 5, 4, 3 and 2 analytics events for them. Every exception is
            // swallowed, so reporting can never interrupt saving.
            string label = "";
            string action = "";

            try
            {
                String effectName = "";
                String topCategory = "";
                String subCategory = "";
                // Graphics assets take their categories from the folder structure of the asset
                // path. All other asset types go through the effect branch below.
                if (assetID.Type == AssetType.Graphics)
                {
                    // Below should match "backgroundtheme\data1\Blue Transparent\Circle Glass.bmp".
                    String fullName = (assetID.MediaAsset as MediaAssetHelper).FullName;
                    try
                    {
                        if (fullName.Length > 0)
                        {
                            // The path needs more than three segments. For example, with
                            // "a\b\c\d.bmp", the effect name is "d", the sub category is "c" and
                            // the top category is "b".
                            String[] parts = fullName.Split(new char[] { '\\' });
                            int count = parts.Length;
                            if (count > 3)
                            {
                                subCategory = parts[count - 2];
                                topCategory = parts[count - 3];
                                effectName = parts[count - 1];
                                // The extension is cut at the last dot only when that dot is not
                                // the first character, so a name such as ".bmp" stays as it is.
                                int pos = effectName.LastIndexOf('.');
                                if (pos > 0)
                                    effectName = effectName.Substring(0, pos);
                            }
                        }
                    }
                    catch (Exception) {}

                    // If our above splitting method didn't work due to file naming/folder structure then try a different method.
                    String type = ((assetID.MediaAsset as MediaAssetHelper).MediaAsset as GraphicsAsset).GraphicTypeName;
                    String group = ((assetID.MediaAsset as MediaAssetHelper).MediaAsset as GraphicsAsset).GroupName;
                    String name = ((assetID.MediaAsset as MediaAssetHelper).MediaAsset as GraphicsAsset).Name;
                    // Each value falls back on its own: a part parsed from the path is kept, and
                    // only the empty ones take the asset's type, group or name.
                    subCategory = subCategory.Length > 0 ? subCategory : type;
                    topCategory = topCategory.Length > 0 ? topCategory : group;
                    effectName = effectName.Length > 0 ? effectName : name;
                    // Equal sub and top categories select the clip art labels. Any difference,
                    // including a null sub category, selects the backgrounds labels.
                    if (subCategory != null && subCategory.Equals(topCategory))
                    {
                        label = "Add clip art effect:";
                        action = "Add clip art effects";
                    }
                    else
                    {
                        label = "Add backgrounds effect:";
                        action = "Add backgrounds effects";
                    }
                }
                else
                {
                    // Assets without an effect helper leave label, action and categories empty.
                    // With nothing to report, no event is queued further down.
                    EffectAssetHelper effectAssetHelper = (assetID.EffectAsset as EffectAssetHelper);
                    if (effectAssetHelper != null)
                    {
                        MediaTypes effectType = effectAssetHelper.EffectAsset.MediaType;

                        // Gets the original effect NAME
                        //  (Application Getting Full Name, non-localized) = Adjust / Brightness & Contrast.
                        try
                        {
                            // Load up FX manager, if not cached
                            string originalEffectName = GetOriginalEffectNameForGA(effectAssetHelper.EffectAsset.ID);

                            if (originalEffectName != null)
                            {
                                // Only the last two slash-separated parts are used. For example,
                                // "X/Y" gives the top category "X" and the effect name "Y", and a
                                // name without a slash changes neither.
                                string[] parts = originalEffectName.Split(new char[] { '/' });
                                int count = parts.Length;
                                if (count >= 2)
                                {
                                    topCategory = parts[count - 2];
                                    effectName = parts[count - 1];
                                }
                            }
                        }
                        catch (Exception) { }
                        // When the name lookup fails or returns null, the category and name come
                        // from the effect asset itself.
                        topCategory = topCategory.Length > 0 ? topCategory : effectAssetHelper.EffectAsset.TopCategoryName;
                        effectName = effectName.Length > 0 ? effectName : effectAssetHelper.EffectAsset.Name;

                        // Media types outside these five cases leave the label and action empty.
                        // The events then carry the bare category and effect names.
                        switch (effectType)
                        {
                            case MediaTypes.Text:
                                label = "Add text effect:";
                                action = "Add text effects";
                                break;
                            case MediaTypes.VideoEffect:
                                label = "Add video effect:";
                                action = "Add video effects";
                                break;
                            case MediaTypes.AudioEffect:
                                label = "Add audio effect:";
                                action = "Add audio effects";
                                break;
                            case MediaTypes.AudioTransition:
                                label = "Add audio transition:";
                                action = "Add audio transitions";
                                break;
                            case MediaTypes.VideoTransition:
                                label = "Add video transition:";
                                action = "Add video transitions";
                                break;
                        }
                    }
                }

                // Add Levels for this.
                subCategory = action;
                // The label is prefixed to both the top category and the effect name, and the
                // action becomes the sub category. Each level's text therefore says which kind of
                // effect was added.
                topCategory = label + topCategory;
                effectName = label + effectName;

                // Level 4 and 5 send top and sub-categories.
                if (topCategory.Length > 0)
                {
                    // Because both strings share the same label prefix, they are equal only when
                    // the category and the name match. In that case a single level 5 event is
                    // queued instead of a level 4 and level 5 pair.
                    if (topCategory.Equals(effectName))
                        EnqueueEffectsGA(@"Level 5", effectName, "Add effects", @"Editing screen");
                    else
                    {
                        EnqueueEffectsGA(@"Level 4", topCategory, "Add effects", @"Editing screen");
                        EnqueueEffectsGA(@"Level 5", effectName, "Add effects", @"Editing screen");
                    }
                }

                // Level 3.
                if (subCategory.Length > 0)
                {
                    // For example, with the label "Add video effect:", top "Adjust" and name
                    // "Sharpen", the events queued are level 4 "Add video effect:Adjust", level 5
                    // "Add video effect:Sharpen", then level 3 "Add video effects", then level 2.
                    EnqueueEffectsGA(@"Level 3", subCategory, "Add effects", @"Editing screen");
                }

                // Level 2
                // If any categories were encountered then send the total as Level 2 for this screen.
                if (subCategory.Length > 0 || topCategory.Length > 0)
                {
                    // Level 2 is a fixed total event, queued once for each reported asset whenever
                    // any category text exists.
                    EnqueueEffectsGA(@"Level 2", "Add effects", "Add effects", @"Editing screen");
                }
            }
            catch (Exception ) { }

        }

        /// <summary>
        /// Gets original/pre-localised FX NAME, based on an Effect ID.
        /// </summary>
        /// <param name="effectId">Pass COM Effect ID of the Effect to query.</param>
        /// <returns>English-US Effect Name, or NULL.</returns>
        private static string GetOriginalEffectNameForGA(System.Guid effectId)
        {
            // The whole lookup, including creating the effect manager the first time, runs inside
            // the lock, so concurrent callers wait instead of racing to create it.
            lock (s_gaEffectNameLock)
            {
                string cached;
                // Cached results are returned without calling the manager. This includes a null
                // name that was cached earlier.
                if (s_gaEffectNameCache.TryGetValue(effectId, out cached))
                    return cached;
                if (s_gaEffectManager == null)
                {
                    // The manager is created only on the first lookup that is not cached, and it
                    // is kept for every later lookup.
                    s_gaEffectManager = new NFX.EffectManagerClass();

                    // So that we get reliable output in English US always.
                    s_gaEffectManager.EffectLanguage = 1033;
                }
                // A local copy is needed because GetEffectName takes the GUID by reference. The
                // copy keeps the dictionary key unchanged.
                System.Guid id = effectId;
                var name = s_gaEffectManager.GetEffectName(ref id);
                // The result is cached even when it is null, so unknown effects cost only one
                // manager call.
                s_gaEffectNameCache[effectId] = name;
                return name;
            }
        }

        /// <summary>
        /// A value type holding the four strings needed for one event, queued as is until the pump
        /// sends it.
        /// </summary>
        private struct DeferredGAEvent
        {
            public string Category;
            public string Action;
            public string Label;
            public string Screen;
        }

        /// <summary>
        /// Queues one analytics event to be sent at dispatcher idle time, or sends it at once when
        /// the calling thread cannot run a deferred callback.
        /// </summary>
        private static void EnqueueEffectsGA(string category, string action, string label, string screen)
        {
            // Dispatcher.FromThread returns null for a thread that has no dispatcher. Such
            // threads, and dispatchers that are shutting down, send the event right away instead
            // of queueing it.
            var dispatcher = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
            if (dispatcher == null || dispatcher.HasShutdownStarted)
            {
                GAnalyticsHelper.Instance.TrackEvent(category, action, label, screen);
                return;
            }
            bool startPump;
            lock (s_deferredGALock)
            {
                s_deferredGAQueue.Enqueue(new DeferredGAEvent
                {
                    Category = category,
                    Action = action,
                    Label = label,
                    Screen = screen
                });
                // Only the enqueue that finds no pump scheduled starts one. Later enqueues just
                // add to the queue that the running pump chain drains.
                startPump = !s_deferredGAPumpScheduled;
                s_deferredGAPumpScheduled = true;
            }
            if (startPump)
            {
                // The pump is posted at ApplicationIdle priority, outside the lock, so sending
                // events waits until the UI has no more urgent work.
                dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                    new Action(PumpDeferredEffectsGA));
            }
        }

        /// <summary>
        /// Sends at most one batch per call and posts itself again at idle priority while events
        /// remain. This keeps each idle slice short.
        /// </summary>
        private static void PumpDeferredEffectsGA()
        {
            DeferredGAEvent[] batch;
            bool reschedule;
            lock (s_deferredGALock)
            {
                // For example, 20 queued events are sent as batches of 8, 8 and 4 over three idle
                // callbacks.
                int take = Math.Min(DeferredGABatchSize, s_deferredGAQueue.Count);
                batch = new DeferredGAEvent[take];
                for (int i = 0; i < take; i++)
                    batch[i] = s_deferredGAQueue.Dequeue();
                reschedule = s_deferredGAQueue.Count > 0;
                // The flag is cleared inside the lock when the queue is empty. An event queued
                // after this point therefore starts a new pump rather than being stranded.
                s_deferredGAPumpScheduled = reschedule;
            }
            foreach (var ev in batch)
            {
                // Events are sent outside the lock, and a failure on one event is traced without
                // stopping the rest of the batch.
                try
                {
                    GAnalyticsHelper.Instance.TrackEvent(ev.Category, ev.Action, ev.Label, ev.Screen);
                }
                catch (Exception exp)
                {
                    NVTrace.ExceptionOutput(exp);
                }
            }
            if (reschedule)
            {
                // The pump runs on the dispatcher that posted it, so CurrentDispatcher here is
                // that same dispatcher and the chain stays on one thread.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                    new Action(PumpDeferredEffectsGA));
            }
        }

        /// <summary>
        /// Restores the shared source fields, registers the item for linking, rebuilds basic
        /// effects and overlays the saved ones, then loads custom effects and transitions.
        /// </summary>
        static void DeserializeFrom(this SourceItem @this, SelleVan.Editing.Serialization.SourceItem sourceItem)
        {
            if (@this != null && sourceItem != null)
            {
                // The base visual fields are loaded first, because the basic effects below copy
                // StartTime, NativeMediaDuration and the offsets from the item.
                @this.DeserializeFrom((SelleVan.Editing.Serialization.VisualItem)sourceItem);

                if (sourceItem != null)
                {
                    // A negative stream index marks the whole node as invalid, and the containing
                    // track drops the item.
                    if (sourceItem.StreamIndex < 0)
                    {
                        throw new NVInvalidNodeException("Invalid stream index.");
                    }

                    @this.Label = sourceItem.Label2;
                    @this.AspectRatio = sourceItem.AspectRatio;
                    // Only positive link ids are registered; 0 or a negative id means the item has
                    // no partner. Pairing happens later in BuildLinkageInformation.
                    if (sourceItem.LinkedItem > 0)
                    {
                        AddPreLinkageInfo(new LinkageItemInfo(@this, sourceItem.Id, sourceItem.LinkedItem));
                    }

                    // Load basic effects. Make sure the load basic effects is called first.
                    @this.LoadBasicEffects();

                    // Deserialize basic effects
                    if (sourceItem.BasicEffects != null)
                    {
                        for (int i = 0; i < sourceItem.BasicEffects.Length; i++)
                        {
                            SelleVan.Editing.Serialization.EffectItem serialEffectItem = sourceItem.BasicEffects[i];
                            // A saved basic effect whose type has no default effect on this item
                            // is skipped without notice.
                            EffectItem basicEffect = @this.GetBasicEffectByType(serialEffectItem.EffectType);

                            if (basicEffect != null)
                            {
                                try
                                {
                                    basicEffect.UndoHistory = @this.UndoHistory;
                                    basicEffect.DeserializeFrom(serialEffectItem);
                                    // Initialize basic effects
                                    basicEffect.StartTime = @this.StartTime;
                                    // The saved timing of a basic effect is replaced by the owning
                                    // item's timing, and its priority is reset to 0.
                                    basicEffect.NativeMediaDuration = @this.NativeMediaDuration;
                                    basicEffect.LeftOffset = @this.LeftOffset;
                                    basicEffect.RightOffset = @this.RightOffset;
                                    basicEffect.Priority = 0;
                                }
                                catch (Exception exp)
                                {
                                    NVTrace.TraceOutput("Load basic effect exception: {0}, source name:{1}", exp.Message, @this.Name);
                                    if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                                    {
                                        throw exp;
                                    }
                                }
                            }
                        }
                    }

                    // Deserialize custom effects
                    if (sourceItem.CustomEffects != null)
                    {
                        for (int i = 0; i < sourceItem.CustomEffects.Length; i++)
                        {
                            try
                            {
                                SelleVan.Editing.Serialization.EffectItem serialEffectItem = sourceItem.CustomEffects[i];

                                // Custom effects are parented to the track that contains the item,
                                // not to the item, and are attached through AddCustomEffect.
                                EffectItem effectItem = new EffectItem(@this.FindParent<Track>(), @this.FrameRate);
                                effectItem.UndoHistory = @this.UndoHistory;
                                effectItem.DeserializeFrom(serialEffectItem);

                                @this.AddCustomEffect(effectItem);
                            }
                            catch (NVInvalidNodeException exp)
                            {
                                NVTrace.TraceOutput("Load custom effect exception: {0}, source name:{1}", exp.Message, @this.Name);
                            }
                            catch (Exception exp)
                            {
                                NVTrace.TraceOutput("Load custom effect exception: {0}, source name:{1}", exp.Message, @this.Name);
                                if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                                {
                                    throw exp;
                                }
                            }
                        }
                    }

                    // Deserialize fade in transition effect
                    if (sourceItem.FadeInTransition != null)
                    {
                        @this.FadeInTransition = new TransitionItem(@this, @this.FrameRate);
                        @this.FadeInTransition.UndoHistory = @this.UndoHistory;
                        @this.FadeInTransition.DeserializeFrom(sourceItem.FadeInTransition);
                        if (@this.FadeInTransition.TransitionType == TransitionType.Cross)
                        {
                            // The cross partner is the track's current last item. Because the
                            // track adds this item only after it has loaded, that is the item
                            // before it. If there is no such source item, the cross transition is
                            // dropped.
                            SourceItem srcItem = @this.FindParent<Track>().GetLastItem() as SourceItem;
                            if (srcItem == null)
                                @this.FadeInTransition = null;
                            else
                                @this.FadeInTransition.CrossItem = srcItem;
                        }
                    }

                    // Deserialize fade out transition effect
                    if (sourceItem.FadeOutTransition != null)
                    {
                        // Fade-out transitions need no partner, so they are loaded without any
                        // lookup.
                        @this.FadeOutTransition = new TransitionItem(@this, @this.FrameRate);
                        @this.FadeOutTransition.UndoHistory = @this.UndoHistory;
                        @this.FadeOutTransition.DeserializeFrom(sourceItem.FadeOutTransition);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the visual fields, the effect asset identity and type, display options and
        /// transition properties. Failures are traced and swallowed unless debug mode rethrows.
        /// </summary>
        static void SerializeTo(this TransitionItem @this, SelleVan.Editing.Serialization.TransitionItem transitionItem)
        {
            try
            {
                if (@this != null && transitionItem != null)
                {
                    @this.SerializeTo((SelleVan.Editing.Serialization.VisualItem)transitionItem);

                    IEffectAsset effect = @this.EffectAsset;
                    // The GUID and sub-id come from the effect asset. A transition without an
                    // asset fails here and, in non-debug mode, leaves the serial transition partly
                    // filled.
                    transitionItem.Guid = effect.NeeGuid;
                    transitionItem.SubId = effect.SubId;
                    transitionItem.Type = (MediaTypes)@this.AssetType;
                    transitionItem.IsVisible = @this.IsVisible;
                    transitionItem.TransitionType = @this.TransitionType;
                    transitionItem.IsPropertyExpanded = @this.IsPropertyExpanded;
                    transitionItem.CustomName = @this.CustomName;

                    transitionItem.TransitionProperty = new Serialization.EffectProperty();
                    @this.TransitionProperty.Serialize(transitionItem.TransitionProperty);
                }
            }
            catch (Exception exp)
            {
                NVTrace.ExceptionOutput(exp);
                if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                {
                    throw exp;
                }
            }
        }

        /// <summary>
        /// Restores a transition and puts a fixed built-in transition in place of a missing asset,
        /// so the item keeps its transition instead of losing it.
        /// </summary>
        static void DeserializeFrom(this TransitionItem @this, SelleVan.Editing.Serialization.TransitionItem transitionItem)
        {
            try
            {
                if (@this != null && transitionItem != null)
                {
                    // NeeGuid is set from the file first. It is overwritten below only when the
                    // saved asset cannot be found.
                    @this.NeeGuid = transitionItem.Guid;
                    @this.DeserializeFrom((Serialization.VisualItem)transitionItem);

                    @this.AssetID = LibraryHelper.GetEffectAssetId(transitionItem.Guid, transitionItem.SubId);

                    if (@this.AssetID == null)
                    {
                        NVTrace.TraceOutput("The transition {0} is missing, it will be replaced with Cross-fade.", transitionItem.Guid);
                        // The fallback asset and the NeeGuid on the next line use the same fixed
                        // GUID, so the asset and the GUID agree after the replacement.
                        @this.AssetID = LibraryHelper.GetEffectAssetId(new Guid("{D0599811-F6CA-4e9b-8D26-02A3C35C9559}"), -1);

                        @this.NeeGuid = new Guid("{D0599811-F6CA-4e9b-8D26-02A3C35C9559}");
                    }

                    @this.IsVisible = transitionItem.IsVisible;
                    @this.IsPropertyExpanded = transitionItem.IsPropertyExpanded;
                    // CustomName exists only from transition version 2 onward.
                    if (transitionItem.Version >= 2)
                    {
                        @this.CustomName = transitionItem.CustomName;
                    }

                    @this.TransitionType = transitionItem.TransitionType;
                    @this.TransitionProperty.Deserialize(transitionItem.TransitionProperty);
                }
            }
            catch (Exception exp)
            {
                NVTrace.ExceptionOutput(exp);
                if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                {
                    throw exp;
                }
            }
        }

        /// <summary>
        /// Writes visual fields, asset identity, flags and, for items with a positive duration, the
        /// property set from the first keyframe plus any enabled keyframes.
        /// </summary>
        static void SerializeTo(this EffectItem @this, SelleVan.Editing.Serialization.EffectItem effectItem)
        {
            try
            {
                if (@this != null && effectItem != null)
                {
                    @this.SerializeTo((SelleVan.Editing.Serialization.VisualItem)effectItem);

                    @this.FindParent<Timeline>();
                    IEffectAsset effect = @this.EffectAsset;

                    effectItem.Guid = @this.NeeGuid;
                    // An effect without an asset is saved with sub-id -1, the same value the
                    // lookups use for "no sub-id".
                    effectItem.SubId = effect != null ? effect.SubId : -1;
                    effectItem.Type = (MediaTypes)@this.AssetType;

                    effectItem.IsVisible = @this.IsVisible;
                    effectItem.IsApplyToAll = @this.IsApplyToAll;
                    effectItem.EffectType = @this.EffectType;
                    effectItem.IsKeyFrameEnable = @this.IsKeyFrameEnable;
                    effectItem.Priority = @this.Priority;
                    effectItem.IsPropertyExpanded = @this.IsPropertyExpanded;
                    effectItem.CustomName = @this.CustomName;
                    effectItem.InterpolateMethod = @this.InterpolateMethod;
                    effectItem.ZoomRatio = @this.ZoomRatio;

                    // The Duration tested here was just copied from the item by the base
                    // serializer. Zero-length effects and effects without a begin sticky keyframe
                    // are saved without properties.
                    if (effectItem.Duration > 0 && @this.KeyFrameSet.BeginStickyKeyFrame != null)
                    {
                        effectItem.EffectProperty = new Serialization.EffectProperty();
                        @this.KeyFrameSet.BeginStickyKeyFrame.PropertySet.Serialize(effectItem.EffectProperty);

                        // The keyframe array is sized to the number of enabled keyframes and is
                        // written only when keyframing is on and at least one keyframe is enabled.
                        int enableNum = @this.KeyFrameSet.GetEnableKeyFrameNum();
                        if (@this.IsKeyFrameEnable && enableNum > 0)
                        {
                            effectItem.KeyFrameProperties = new Serialization.KeyFrameProperty[enableNum];
                            @this.KeyFrameSet.Serialize(effectItem.KeyFrameProperties);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                NVTrace.ExceptionOutput(exp);
                if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                {
                    throw exp;
                }
            }
        }

        /// <summary>
        /// Restores an effect. Every failure reaches the caller as an invalid-node exception, so
        /// the callers that catch it drop the one effect and go on loading.
        /// </summary>
        static void DeserializeFrom(this EffectItem @this, SelleVan.Editing.Serialization.EffectItem effectItem)
        {
            try
            {
                if (@this != null && effectItem != null)
                {
                    @this.NeeGuid = effectItem.Guid;
                    if (effectItem.Version >= 2)
                    {
                        // From version 2 onward the saved zoom ratio goes into the private field
                        // before the base reader runs, because the base reader divides by
                        // ZoomRatio to get the native duration.
                        @this.SetPrivateInstanceFieldValue<VisualItem>("_zoomRatio", effectItem.ZoomRatio);
                    }
                    @this.DeserializeFrom((Serialization.VisualItem)effectItem);
                    // No need to set duration, because it has been set in the KeyFrameSet.

                    // Name is useless, clear it.
                    @this.Name = string.Empty;

                    // A negative priority rejects the effect as an invalid node.
                    if (effectItem.Priority < 0)
                    {
                        throw new NVInvalidNodeException(string.Format(@"Invalid effect priority value {0}.", effectItem.Priority));
                    }

                    // An effect whose GUID and sub-id match no library asset is rejected. Unlike a
                    // transition, it has no fallback.
                    @this.AssetID = LibraryHelper.GetEffectAssetId(effectItem.Guid, effectItem.SubId);
                    if (@this.AssetID == null)
                    {
                        throw new NVInvalidNodeException(@"The video/audio effect GUID " + effectItem.Guid + "is missing, it will be dropped.");
                    }

                    @this.IsVisible = effectItem.IsVisible;
                    @this.EffectType = effectItem.EffectType;
                    @this.IsApplyToAll = effectItem.IsApplyToAll;
                    @this.IsKeyFrameEnable = effectItem.IsKeyFrameEnable;
                    @this.Priority = effectItem.Priority;
                    @this.IsPropertyExpanded = effectItem.IsPropertyExpanded;

                    if (effectItem.Version >= 3)
                    {
                        // CustomName is read only from effect version 3 onward.
                        @this.CustomName = effectItem.CustomName;
                    }

                    // Properties must be assigned after KeyFrameSet, because the sendParamChanged checks
                    // KeyFrameSet.CurrentKeyFrame
                    @this.EffectProperty.Deserialize(effectItem.EffectProperty);

                    // The property set of the first keyframe and the keyframes themselves are read
                    // only for effects with a positive duration, matching the writer's condition.
                    if (effectItem.Duration > 0)
                    {
                        @this.KeyFrameSet.BeginStickyKeyFrame.PropertySet.Deserialize(effectItem.EffectProperty);
                        if (@this.IsKeyFrameEnable && effectItem.KeyFrameProperties != null && effectItem.KeyFrameProperties.Length > 0)
                        {
                            @this.KeyFrameSet.Deserialize(effectItem.KeyFrameProperties);
                        }

                        // Must add UndoHistory to KeyFrameSet to make undo type work for keyframe.
                        @this.KeyFrameSet.UndoHistory = @this.UndoHistory;
                        @this.InterpolateMethod = effectItem.InterpolateMethod;
                    }
                }
            }
            catch (NVInvalidNodeException exp)
            {
                NVTrace.ExceptionOutput(exp);
                throw exp;
            }
            catch (Exception exp)
            {
                NVTrace.ExceptionOutput(exp);
                // Any unexpected failure is wrapped in an invalid-node exception, so callers
                // handle it the same way as a missing asset.
                throw new NVInvalidNodeException(@"Unknown exception when load video/audio effect GUID " + effectItem.Guid, exp);
            }
        }

        /// <summary>
        /// Writes the source fields plus the image path and checksum. Both are left unset when the
        /// item has no media asset.
        /// </summary>
        static void SerializeTo(this ImageItem @this, SelleVan.Editing.Serialization.ImageItem imageItem)
        {
            if (@this != null && imageItem != null)
            {
                @this.SerializeTo((SelleVan.Editing.Serialization.SourceItem)imageItem);

                IMediaAsset mediaAsset = @this.MediaAsset;
                if (mediaAsset != null)
                {
                    // The path is passed through the package manager before saving. When that
                    // gives a different path, the checksum is recomputed from the file at the new
                    // path rather than taken from the asset.
                    imageItem.FullPath = SingletonObject<PackageManager>.Instance.GetPackageFullName(mediaAsset.FullName);
                    string checkSum = mediaAsset.CheckSum;
                    if (imageItem.FullPath != null && !imageItem.FullPath.Equals(mediaAsset.FullName)) {
                        checkSum = AssetHelper.GetFileAssetCheckSum(imageItem.FullPath, false);
                    }

                    imageItem.CheckSum = checkSum;
                }
            }
        }

        static void DeserializeFrom(this ImageItem @this, SelleVan.Editing.Serialization.ImageItem imageItem)
        {
            if (@this != null && imageItem != null)
            {
                // A checksum is required unless the aspect ratio is negative; an item with a
                // negative ratio may be saved without one.
                if (string.IsNullOrEmpty(imageItem.CheckSum) && imageItem.AspectRatio >= 0)
                {
                    throw new NVInvalidNodeException("Check sum is required.");
                }

                if (string.IsNullOrEmpty(imageItem.FullPath))
                {
                    throw new NVInvalidNodeException("Empty source item.");
                }

                // AutoFiller auto-generated items use a GUID with Unique key code for each item,
                // so don't try to update checksum for auto-filled items.
                if (!string.IsNullOrEmpty(imageItem.Description)
                    && string.Compare(imageItem.Description, IntroOutroAutoFillerHelper.AUTO_FILLER_TAG, StringComparison.OrdinalIgnoreCase) == 0 )
                {
                    // Items whose description matches the auto-filler tag, compared without regard
                    // to case, are looked up without adding a category. All other images go
                    // through the checksum-aware lookup.
                    @this.AssetID = GetAssetIdByFileNameWithoutAddCategory(@this, imageItem.FullPath);
                } 
                else
                {
                    @this.AssetID = GetAssetIdByFileName(@this, imageItem.FullPath, imageItem.CheckSum);
                }

                if (@this.AssetID == null)
                {
                    throw new NVInvalidNodeException("Load image file " + imageItem.FullPath + " failed!");
                }
                // The base source fields are read only after the asset is resolved, so an image
                // whose file cannot be loaded throws before any field is set.
                @this.DeserializeFrom((SelleVan.Editing.Serialization.SourceItem)imageItem);
            }
        }


        /// <summary>
        /// Writes source fields, the scene GUID, thumbnail file and zoom ratio, plus the embedded
        /// effect when there is one.
        /// </summary>
        static void SerializeTo(this SceneItem @this, SelleVan.Editing.Serialization.SceneItem sceneItem)
        {
            if (@this != null && sceneItem != null)
            {
                @this.SerializeTo((SelleVan.Editing.Serialization.SourceItem)sceneItem);

                sceneItem.Guid = @this.NeeGuid;
                sceneItem.Thumbnail = @this.ThumbnailFile;
                sceneItem.ZoomRatio = @this.ZoomRatio;

                if (@this.EmbedEffect != null)
                {
                    SelleVan.Editing.Serialization.EffectItem embedEffectItem = new SelleVan.Editing.Serialization.EffectItem();
                    @this.EmbedEffect.SerializeTo(embedEffectItem);
                    sceneItem.EmbedEffect = embedEffectItem;
                }
            }
        }

        static void DeserializeFrom(this SceneItem @this, SelleVan.Editing.Serialization.SceneItem sceneItem)
        {
            if (@this != null && sceneItem != null)
            {
                // Scenes are not looked up in a library. An effect asset is created from the saved
                // name and GUID.
                @this.AssetID = LibraryHelper.CreateEffectAsset(sceneItem.Name, AssetType.Scene, sceneItem.Guid);
                @this.NeeGuid = sceneItem.Guid;
                @this.ThumbnailFile = sceneItem.Thumbnail;

                // Embedded effects exist only from scene version 2 onward. They are parented to
                // the containing track, like custom effects.
                if (sceneItem.Version >= 2 && sceneItem.EmbedEffect != null)
                {
                    @this.EmbedEffect = new EffectItem(@this.FindParent<Track>(), @this.FrameRate);
                    @this.EmbedEffect.UndoHistory = @this.UndoHistory;
                    @this.EmbedEffect.DeserializeFrom(sceneItem.EmbedEffect);
                }

                // The zoom ratio must be in place before the base reader derives the native
                // duration from it.
                @this.SetPrivateInstanceFieldValue<VisualItem>("_zoomRatio", sceneItem.ZoomRatio);
                @this.DeserializeFrom((SelleVan.Editing.Serialization.SourceItem)sceneItem);
            }
        }

        /// <summary>
        /// Get AssetId by file name. If the file name doesn't exsit in the library, the new Category and asset will be created
        /// </summary>
        static AssetId GetAssetIdByFileName(SourceItem sourceItem, string fullName, string checkSum)
        {
            // Returns the library asset for the given path, or null when the item has no parent
            // timeline or the timeline has no library.
            AssetId result = null;
            Timeline timeline = sourceItem.FindParent<Timeline>();
            if (timeline != null && timeline.MyLibrary != null)
            {
                result = timeline.MyLibrary.GetMediaAsset(fullName);
                // The asset is chosen by path alone. A found asset whose stored name or checksum
                // differs, ignoring case, only marks the timeline as modified.
                if (result != null && (string.Compare(result.MediaAsset.FullName, fullName, true) != 0 || string.Compare(result.MediaAsset.CheckSum, checkSum, true) != 0))
                {
                    timeline.IsModified = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up the path in the timeline's library through the call that does not add a
        /// category, and returns null without a parent timeline or library.
        /// </summary>
        static AssetId GetAssetIdByFileNameWithoutAddCategory(SourceItem sourceItem, string fullName)
        {
            AssetId result = null;
            Timeline timeline = sourceItem.FindParent<Timeline>();
            if (timeline != null && timeline.MyLibrary != null)
            {
                result = timeline.MyLibrary.GetAssetWithoutAddCategory(fullName);
            }

            return result;
        }

        /// <summary>
        /// Writes source fields, the text effect GUID, visibility, custom name, subtitle times when
        /// the item has them, and the text properties.
        /// </summary>
        static void SerializeTo(this TextItem @this, SelleVan.Editing.Serialization.TextItem textItem)
        {
            if (@this != null && textItem != null)
            {
                @this.SerializeTo((SelleVan.Editing.Serialization.SourceItem)textItem);
                // The GUID comes from the item's effect asset, so a text item without an asset
                // fails here.
                textItem.Guid = @this.EffectAsset.NeeGuid;
                textItem.IsNeeVisible = @this.IsNeeVisible;
                textItem.CustomName = @this.CustomName;

                if (@this.HasSubtitleTimelineTime)
                {
                    textItem.SubtitleStartTime = @this.SubtitleStartTime;
                    textItem.SubtitleEndTime = @this.SubtitleEndTime;
                }

                textItem.TextProperty = new Serialization.EffectProperty();
                @this.TextEffectProperty.Serialize(textItem.TextProperty);
            }
        }

        /// <summary>
        /// Restores a text item. Base fields come first, then the asset, then version-gated fields,
        /// and the text properties last.
        /// </summary>
        static void DeserializeFrom(this TextItem @this, SelleVan.Editing.Serialization.TextItem textItem)
        {
            if (@this != null && textItem != null)
            {
                @this.DeserializeFrom((SelleVan.Editing.Serialization.SourceItem)textItem);

                // Name is useless, clear it.
                @this.Name = string.Empty;

                // The text effect is looked up with sub-id -1. A GUID with no asset leaves AssetID
                // null without any exception at this point.
                @this.AssetID = LibraryHelper.GetEffectAssetId(textItem.Guid, -1);
                @this.NeeGuid = textItem.Guid;

                if (textItem.Version >= 3)
                {
                    @this.IsNeeVisible = textItem.IsNeeVisible;
                }

                if (textItem.Version >= 4)
                {
                    @this.CustomName = textItem.CustomName;
                }
                if (textItem.Version >= 5)
                {
                    // Subtitle times are applied only when the start is not negative and the end
                    // is strictly later. For example, start 0 and end 0 are ignored.
                    if (textItem.SubtitleStartTime >= 0 && textItem.SubtitleEndTime > textItem.SubtitleStartTime)
                    {
                        @this.SetSubtitleTimelineTime(textItem.SubtitleStartTime, textItem.SubtitleEndTime);
                    }
                }

                // Active Effect and Properties must be assigned after NeeGuid, KeyFrameSet and IsNeeVisible.
                @this.TextEffectProperty.Deserialize(textItem.TextProperty);
            }
        }

        /// <summary>
        /// Adds the stream index to the shared source fields. The cast makes sure the SourceItem
        /// overload is the one called.
        /// </summary>
        static void SerializeTo(this MediaItem @this, SelleVan.Editing.Serialization.SourceItem sourceItem)
        {
            if (@this != null && sourceItem != null)
            {
                ((SourceItem)@this).SerializeTo(sourceItem);
                sourceItem.StreamIndex = @this.StreamIndex;
            }
        }

        static void DeserializeFrom(this MediaItem @this, SelleVan.Editing.Serialization.SourceItem sourceItem)
        {
            if (@this != null && sourceItem != null)
            {
                // The stream index is set before the base reader runs. The base reader itself
                // rejects a negative index, reading it from the serial object.
                @this.StreamIndex = sourceItem.StreamIndex;
                ((SourceItem)@this).DeserializeFrom(sourceItem);
            }
        }

        /// <summary>
        /// Writes source fields, the file path and checksum as in the image writer, and the zoom
        /// ratio, which is saved even when there is no media asset.
        /// </summary>
        static void SerializeTo(this AVFileItem @this, SelleVan.Editing.Serialization.AVFileItem avFileItem)
        {
            if (@this != null && avFileItem != null)
            {
                @this.SerializeTo((SelleVan.Editing.Serialization.SourceItem)avFileItem);

                IMediaAsset mediaAsset = @this.MediaAsset;
                if (mediaAsset != null)
                {
                    avFileItem.FullPath = SingletonObject<PackageManager>.Instance.GetPackageFullName(mediaAsset.FullName);
                    string checkSum = mediaAsset.CheckSum;
                    if (avFileItem.FullPath != null && !avFileItem.FullPath.Equals(mediaAsset.FullName)) {
                        checkSum = AssetHelper.GetFileAssetCheckSum(avFileItem.FullPath, false);
                    }

                    avFileItem.CheckSum = checkSum;
                }
                avFileItem.ZoomRatio = @this.ZoomRatio;
            }
        }

        static void DeserializeFrom(this AVFileItem @this, SelleVan.Editing.Serialization.AVFileItem avFileItem)
        {
            if (@this != null && avFileItem != null)
            {
                // A zoom ratio that is zero or negative is rejected before it can be stored and
                // used as a divisor for the native duration.
                if (avFileItem.ZoomRatio <= 0)
                {
                    throw new NVInvalidNodeException("Invalid zoom ratio.");
                }

                // The same rules as for images apply: a checksum is required unless the aspect
                // ratio is negative, and the path may not be empty.
                if (string.IsNullOrEmpty(avFileItem.CheckSum) && avFileItem.AspectRatio >= 0)
                {
                    throw new NVInvalidNodeException("Check sum is required.");
                }

                if (string.IsNullOrEmpty(avFileItem.FullPath))
                {
                    throw new NVInvalidNodeException("Empty source item.");
                }

                // The zoom ratio goes in before the base reader because the native duration
                // computed there divides by it.
                @this.SetPrivateInstanceFieldValue<VisualItem>("_zoomRatio", avFileItem.ZoomRatio);
                @this.DeserializeFrom((SelleVan.Editing.Serialization.SourceItem)avFileItem);
            }
        }

        /// <summary>
        /// Writes the file fields and, when any exist, the absolute positions of the beat markers.
        /// </summary>
        static void SerializeTo(this AudioItem @this, SelleVan.Editing.Serialization.AudioItem audioItem)
        {
            if (@this != null && audioItem != null)
            {
                @this.SerializeTo((SelleVan.Editing.Serialization.AVFileItem)audioItem);

                try
                {
                    if (@this.BeatMarkerManager.ReadOnlyMarkers.Count > 0)
                    {
                        audioItem.BeatMarkers = new Serialization.BeatMarker[@this.BeatMarkerManager.ReadOnlyMarkers.Count];
                        for (int i = 0; i < @this.BeatMarkerManager.ReadOnlyMarkers.Count; i++)
                        {
                            Serialization.BeatMarker item = new Serialization.BeatMarker();
                            item.Position = @this.BeatMarkerManager.ReadOnlyMarkers[i].Position;
                            audioItem.BeatMarkers[i] = item;
                        }
                    }
                }
                catch (Exception exp)
                {
                    NVTrace.ExceptionOutput(exp);
                    if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                    {
                        throw exp;
                    }
                }
            }
        }

        static void DeserializeFrom(this AudioItem @this, SelleVan.Editing.Serialization.AudioItem audioItem)
        {
            if (@this != null && audioItem != null)
            {
                @this.AssetID = GetAssetIdByFileName(@this, audioItem.FullPath, audioItem.CheckSum);

                // The asset must exist and contain an audio stream. Otherwise the item is rejected
                // before any field is read.
                if (@this.AssetID == null || !@this.AssetID.MediaAsset.HasAudioStream)
                {
                    throw new NVInvalidNodeException("Load audio file " + audioItem.FullPath + " failed!");
                }

                @this.DeserializeFrom((SelleVan.Editing.Serialization.AVFileItem)audioItem);

                try
                {
                    if (audioItem.BeatMarkers != null && audioItem.BeatMarkers.Length > 0)
                    {
                        for (int i = 0; i < audioItem.BeatMarkers.Length; i++)
                        {
                            Serialization.BeatMarker beatMarker = audioItem.BeatMarkers[i];
                            Marker marker = null;
                            if (beatMarker.Version < 2) {
                                // As with clip markers, a version 1 beat position is a fraction of
                                // the duration. For example, 0.5 on an item with duration 200
                                // becomes the absolute position 100.
                                marker = new Marker(Convert.ToInt64(beatMarker.Position * @this.Duration));
                            }
                            else {
                                // Older project files store relative positions, newer ones absolute positions.
                                marker = new Marker((long)(beatMarker.Position));
                            }
                            
                            marker.UndoHistory = @this.UndoHistory;
                            @this.BeatMarkerManager.Add(marker);
                        }

                        // Remove beat markers that are outside the tracks range.
                        @this.BeatMarkerManager.TrimMarkers(false, 0, @this.Duration);
                    }
                }
                catch (Exception exp)
                {
                    NVTrace.ErrorOutput("Fail to load item. Exception {0}", exp.Message);

                    // Beat-marker failures become invalid-timeline exceptions, so the audio track
                    // reader handles them in its general catch instead of its invalid-node catch.
                    throw new NVInvalidTimelineException("Invalid audio item.", exp);
                }
            }
        }

        /// <summary>
        /// Adds the thumbnail position to the shared file fields.
        /// </summary>
        static void SerializeTo(this VideoItem @this, SelleVan.Editing.Serialization.VideoItem videoItem)
        {
            if (@this != null && videoItem != null)
            {
                @this.SerializeTo((SelleVan.Editing.Serialization.AVFileItem)videoItem);
                videoItem.ThumbnailPos = @this.ThumbnailPos;
            }
        }

        static void DeserializeFrom(this VideoItem @this, SelleVan.Editing.Serialization.VideoItem videoItem)
        {
            if (@this != null && videoItem != null)
            {
                @this.AssetID = GetAssetIdByFileName(@this, videoItem.FullPath, videoItem.CheckSum);

                // The asset must exist and have a positive video stream duration. Otherwise the
                // item is rejected before any field is read.
                if (@this.AssetID == null || @this.AssetID.MediaAsset.VideoStreamDuration <= 0)
                {
                    throw new NVInvalidNodeException("Load video file " + videoItem.FullPath + " failed!");
                }

                @this.DeserializeFrom((SelleVan.Editing.Serialization.AVFileItem)videoItem);
                @this.ThumbnailPos = videoItem.ThumbnailPos;
            }
        }

        /// <summary>
        /// Writes source fields, the raw media path and checksum, zoom ratio, default file name,
        /// any proxy item, and the asset index.
        /// </summary>
        static void SerializeTo(this PlaceholderItem @this, SelleVan.Editing.Serialization.PlaceholderItem placeholderItem)
        {
            if (@this != null && placeholderItem != null)
            {
                @this.SerializeTo((SelleVan.Editing.Serialization.SourceItem)placeholderItem);
                IMediaAsset mediaAsset = @this.MediaAsset;
                if (mediaAsset != null)
                {
                    // Unlike images and A/V files, the placeholder path is saved as is, without
                    // passing through the package manager and without recomputing the checksum.
                    placeholderItem.FullPath = mediaAsset.FullName;
                    placeholderItem.CheckSum = mediaAsset.CheckSum;
                }
                placeholderItem.ZoomRatio = @this.ZoomRatio;
                placeholderItem.DefaultFullName = @this.DefaultFullName;
                try
                {
                    // The proxy is serialized with the same type dispatch as track items. A proxy
                    // that is an invalid node is traced, and the placeholder is still saved
                    // without it.
                    var proxyItem = @this.ProxyItem;
                    if (proxyItem != null)
                    {
                        if (proxyItem is VideoItem)
                        {
                            SelleVan.Editing.Serialization.VideoItem serialVideoItem = new SelleVan.Editing.Serialization.VideoItem();
                            (proxyItem as VideoItem).SerializeTo(serialVideoItem);
                            placeholderItem.ProxyItem = serialVideoItem;
                        }
                        else if (proxyItem is ImageItem)
                        {
                            SelleVan.Editing.Serialization.ImageItem serialImageItem = new SelleVan.Editing.Serialization.ImageItem();
                            (proxyItem as ImageItem).SerializeTo(serialImageItem);
                            placeholderItem.ProxyItem = serialImageItem;
                        }
                        else if (proxyItem is TextItem)
                        {
                            SelleVan.Editing.Serialization.TextItem serialTextItem = new SelleVan.Editing.Serialization.TextItem();
                            (proxyItem as TextItem).SerializeTo(serialTextItem);
                            placeholderItem.ProxyItem = serialTextItem;
                        }
                        else if (proxyItem is SceneItem)
                        {
                            SelleVan.Editing.Serialization.SceneItem serialSceneItem = new SelleVan.Editing.Serialization.SceneItem();
                            (proxyItem as SceneItem).SerializeTo(serialSceneItem);
                            placeholderItem.ProxyItem = serialSceneItem;
                        }
                        else if (proxyItem is PlaceholderItem)
                        {
                            SelleVan.Editing.Serialization.PlaceholderItem serialPlaceholderItem = new SelleVan.Editing.Serialization.PlaceholderItem();
                            (proxyItem as PlaceholderItem).SerializeTo(serialPlaceholderItem);
                            placeholderItem.ProxyItem = serialPlaceholderItem;
                        }
                        else if (proxyItem is CompositeItem)
                        {
                            SelleVan.Editing.Serialization.CompositeItem serialCompositeItem = new SelleVan.Editing.Serialization.CompositeItem();
                            (proxyItem as CompositeItem).SerializeTo(serialCompositeItem);
                            placeholderItem.ProxyItem = serialCompositeItem;
                        }
                        else
                        {
                            throw new NotImplementedException("this type does not implement to serialize!");
                        }
                    }
                }
                catch (NVInvalidNodeException exp)
                {
                    NVTrace.TraceOutput("ProxyItem of PlaceholderItem exception: {0}", exp.Message);
                }
                catch (Exception exp)
                {
                    NVTrace.ExceptionOutput(exp);
                    if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                    {
                        throw exp;
                    }
                }
                // The asset index is written after the proxy, so it is saved even when the proxy
                // fails.
                placeholderItem.AssetIndex = @this.AssetIndex;
            }
        }

        /// <summary>
        /// Loads the placeholder from a file path when one is saved, otherwise from its proxy item,
        /// and falls back to the default file when the proxy is an invalid node.
        /// </summary>
        static void DeserializeFrom(this PlaceholderItem @this, SelleVan.Editing.Serialization.PlaceholderItem placeholderItem)
        {
            if (@this != null && placeholderItem != null)
            {
                // The zoom ratio goes in first because the base reader called at the end divides
                // by it.
                @this.SetPrivateInstanceFieldValue<VisualItem>("_zoomRatio", placeholderItem.ZoomRatio);
                // A saved path takes precedence: its checksum is required, and the proxy is then
                // ignored completely.
                if (placeholderItem.FullPath != null)
                {
                    if (string.IsNullOrEmpty(placeholderItem.CheckSum))
                    {
                        throw new NVInvalidNodeException("Check sum is required.");
                    }
                    @this.AssetID = GetAssetIdByFileName(@this, placeholderItem.FullPath, placeholderItem.CheckSum);

                    if (@this.AssetID == null)
                    {
                        throw new NVInvalidNodeException("Load placeholder file " + placeholderItem.FullPath + " failed!");
                    }
                }
                else if (placeholderItem.ProxyItem != null)
                {
                    // Proxy items are built with the placeholder as parent and are subject to the
                    // same per-type rules as track items.
                    try
                    {
                        VisualItem newItem = null;
                        if (placeholderItem.ProxyItem is SelleVan.Editing.Serialization.TextItem)
                        {
                            TextItem textItem = new TextItem(@this, @this.FrameRate);
                            textItem.UndoHistory = @this.UndoHistory;
                            textItem.DeserializeFrom(placeholderItem.ProxyItem as SelleVan.Editing.Serialization.TextItem);
                            newItem = textItem;
                        }
                        else if (placeholderItem.ProxyItem is SelleVan.Editing.Serialization.ImageItem)
                        {
                            ImageItem imageItem = new ImageItem(@this, @this.FrameRate);
                            imageItem.UndoHistory = @this.UndoHistory;
                            imageItem.DeserializeFrom(placeholderItem.ProxyItem as SelleVan.Editing.Serialization.ImageItem);
                            newItem = imageItem;
                        }
                        else if (placeholderItem.ProxyItem is SelleVan.Editing.Serialization.VideoItem)
                        {
                            VideoItem videoItem = new VideoItem(@this, @this.FrameRate);
                            videoItem.UndoHistory = @this.UndoHistory;
                            videoItem.DeserializeFrom(placeholderItem.ProxyItem as SelleVan.Editing.Serialization.VideoItem);
                            newItem = videoItem;
                        }
                        else if (placeholderItem.ProxyItem is SelleVan.Editing.Serialization.SceneItem)
                        {
                            SceneItem sceneItem = new SceneItem(@this, @this.FrameRate);
                            sceneItem.UndoHistory = @this.UndoHistory;
                            sceneItem.DeserializeFrom(placeholderItem.ProxyItem as SelleVan.Editing.Serialization.SceneItem);
                            newItem = sceneItem;
                        }
                        else if (placeholderItem.ProxyItem is SelleVan.Editing.Serialization.PlaceholderItem)
                        {
                            PlaceholderItem item = new PlaceholderItem(@this, @this.FrameRate);
                            item.UndoHistory = @this.UndoHistory;
                            item.DeserializeFrom(placeholderItem.ProxyItem as SelleVan.Editing.Serialization.PlaceholderItem);
                            newItem = item;
                        }
                        else if (placeholderItem.ProxyItem is SelleVan.Editing.Serialization.CompositeItem)
                        {
                            CompositeItem compositeItem = new CompositeItem(@this, @this.FrameRate);
                            compositeItem.UndoHistory = @this.UndoHistory;
                            compositeItem.DeserializeFrom(placeholderItem.ProxyItem as SelleVan.Editing.Serialization.CompositeItem);
                            // An empty composite proxy counts as invalid only when a default file
                            // name exists to fall back on. Without one, the empty composite is
                            // kept.
                            if (compositeItem.NestedItems.Count == 0 && !string.IsNullOrEmpty(placeholderItem.DefaultFullName))
                            {
                                throw new NVInvalidNodeException("Empty source item.");
                            }
                            newItem = compositeItem;
                        }
                        else
                        {
                            throw new NotImplementedException("this type does not implement to deserialize!");
                        }

                        // The proxy is set only when its reader succeeded. A failure leaves the
                        // placeholder without a proxy.
                        @this.ProxyItem = newItem;
                    }
                    catch (NVInvalidNodeException exp)
                    {
                        NVTrace.TraceOutput("ProxyItem of PlaceholderItem exception: {0}", exp.Message);
                        // On an invalid proxy, the default file becomes the placeholder's source.
                        // If there is no default name, the placeholder stays without proxy or
                        // asset.
                        if (!string.IsNullOrEmpty(placeholderItem.DefaultFullName))
                        {
                            @this.FullName = placeholderItem.DefaultFullName;
                            @this.AssetID = GetAssetIdByFileName(@this, placeholderItem.DefaultFullName, placeholderItem.CheckSum);
                            if (@this.AssetID == null)
                            {
                                // The fallback lookup failing throws from inside this catch, so
                                // the exception reaches the caller and the whole placeholder is
                                // dropped.
                                throw new NVInvalidNodeException("Load placeholder file " + placeholderItem.FullPath + " failed!");
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        NVTrace.ExceptionOutput(exp);
                        if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                        {
                            throw exp;
                        }
                    }
                }
                // The asset index and the base fields are loaded whichever branch ran, including
                // when neither a path nor a proxy was saved.
                @this.AssetIndex = placeholderItem.AssetIndex;
                @this.DeserializeFrom((SelleVan.Editing.Serialization.SourceItem)placeholderItem);
            }
        }

        /// <summary>
        /// Writes source fields, thumbnail, zoom, alpha flag and the nested items grouped per map
        /// entry, each group as one row of a jagged array.
        /// </summary>
        static void SerializeTo(this CompositeItem @this, SelleVan.Editing.Serialization.CompositeItem compositeItem)
        {
            if (@this != null && compositeItem != null)
            {
                @this.SerializeTo((SelleVan.Editing.Serialization.SourceItem)compositeItem);

                compositeItem.Thumbnail = @this.ThumbnailFile;
                compositeItem.ZoomRatio = @this.ZoomRatio;
                compositeItem.ThumbnailPos = @this.ThumbnailPos;
                compositeItem.UseAlphaColorSpace = @this.UseAlphaColorSpace;

                if (@this.NestedItemsMap.Count > 0)
                {
                    // There is one row per map entry, and the map keys are not saved. On load,
                    // each row's position becomes its key.
                    compositeItem.NestedItems = new SelleVan.Editing.Serialization.VisualItem[@this.NestedItemsMap.Count][];
                    int i = 0;
                    foreach (KeyValuePair<int, System.Collections.Generic.List<VisualItem>> keyValue in @this.NestedItemsMap)
                    {
                        compositeItem.NestedItems[i] = new SelleVan.Editing.Serialization.VisualItem[keyValue.Value.Count];
                        for (int j = 0; j < keyValue.Value.Count; j++)
                        {
                            VisualItem visualItem = keyValue.Value[j];
                            if (visualItem is VideoItem)
                            {
                                SelleVan.Editing.Serialization.VideoItem serialVideoItem = new SelleVan.Editing.Serialization.VideoItem();
                                (visualItem as VideoItem).SerializeTo(serialVideoItem);
                                compositeItem.NestedItems[i][j] = serialVideoItem;
                            }
                            else if (visualItem is ImageItem)
                            {
                                SelleVan.Editing.Serialization.ImageItem serialImageItem = new SelleVan.Editing.Serialization.ImageItem();
                                (visualItem as ImageItem).SerializeTo(serialImageItem);
                                compositeItem.NestedItems[i][j] = serialImageItem;
                            }
                            else if (visualItem is TextItem)
                            {
                                SelleVan.Editing.Serialization.TextItem serialTextItem = new SelleVan.Editing.Serialization.TextItem();
                                (visualItem as TextItem).SerializeTo(serialTextItem);
                                compositeItem.NestedItems[i][j] = serialTextItem;
                            }
                            else if (visualItem is SceneItem)
                            {
                                SelleVan.Editing.Serialization.SceneItem serialSceneItem = new SelleVan.Editing.Serialization.SceneItem();
                                (visualItem as SceneItem).SerializeTo(serialSceneItem);
                                compositeItem.NestedItems[i][j] = serialSceneItem;
                            }
                            else if (visualItem is PlaceholderItem)
                            {
                                SelleVan.Editing.Serialization.PlaceholderItem serialPlaceholderItem = new SelleVan.Editing.Serialization.PlaceholderItem();
                                (visualItem as PlaceholderItem).SerializeTo(serialPlaceholderItem);
                                compositeItem.NestedItems[i][j] = serialPlaceholderItem;
                            }
                            else if (visualItem is CompositeItem)
                            {
                                SelleVan.Editing.Serialization.CompositeItem serialCompositeItem = new SelleVan.Editing.Serialization.CompositeItem();
                                (visualItem as CompositeItem).SerializeTo(serialCompositeItem);
                                compositeItem.NestedItems[i][j] = serialCompositeItem;
                            }
                            else if (visualItem is AudioItem)
                            {
                                SelleVan.Editing.Serialization.AudioItem serialAudioItem = new SelleVan.Editing.Serialization.AudioItem();
                                (visualItem as AudioItem).SerializeTo(serialAudioItem);
                                compositeItem.NestedItems[i][j] = serialAudioItem;
                            }
                            else
                            {
                                throw new NotImplementedException("this type does not implement to serialize!");
                            }
                        }
                        // The row index advances only after a row that is not empty, so an empty
                        // group is overwritten by the next one and trailing rows stay null. For
                        // example, groups {0:[a], 2:[], 5:[b,c]} give the rows [a], [b,c], null.
                        if (compositeItem.NestedItems[i].Length > 0)
                            i++;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds nested items row by row, using each row's position as the group key. Null rows
        /// and null entries are skipped.
        /// </summary>
        static void DeserializeFrom(this CompositeItem @this, SelleVan.Editing.Serialization.CompositeItem compositeItem)
        {
            if (@this != null && compositeItem != null)
            {
                // The zoom ratio is stored before the base reader, which divides by it when
                // deriving the native duration.
                @this.SetPrivateInstanceFieldValue<VisualItem>("_zoomRatio", compositeItem.ZoomRatio);
                @this.DeserializeFrom((SelleVan.Editing.Serialization.SourceItem)compositeItem);

                @this.ThumbnailFile = compositeItem.Thumbnail;
                @this.ThumbnailPos = compositeItem.ThumbnailPos;
                @this.UseAlphaColorSpace = compositeItem.UseAlphaColorSpace;

                if (compositeItem.NestedItems != null)
                {
                    for (int i = 0; i < compositeItem.NestedItems.Length; i++)
                    {
                        // A null row is skipped by the loop condition, so rows left null by the
                        // writer load as nothing.
                        for (int j = 0; compositeItem.NestedItems[i] != null && j < compositeItem.NestedItems[i].Length; j++)
                        {
                            try
                            {
                                VisualItem newItem = null;
                                SelleVan.Editing.Serialization.VisualItem visualItem = compositeItem.NestedItems[i][j];

                                if (visualItem == null)
                                    continue;

                                if (visualItem is SelleVan.Editing.Serialization.TextItem)
                                {
                                    TextItem textItem = new TextItem(@this, @this.FrameRate);
                                    textItem.UndoHistory = @this.UndoHistory;
                                    textItem.DeserializeFrom(visualItem as SelleVan.Editing.Serialization.TextItem);
                                    newItem = textItem;
                                }
                                else if (visualItem is SelleVan.Editing.Serialization.ImageItem)
                                {
                                    ImageItem imageItem = new ImageItem(@this, @this.FrameRate);
                                    imageItem.UndoHistory = @this.UndoHistory;
                                    imageItem.DeserializeFrom(visualItem as SelleVan.Editing.Serialization.ImageItem);
                                    newItem = imageItem;
                                }
                                else if (visualItem is SelleVan.Editing.Serialization.VideoItem)
                                {
                                    VideoItem videoItem = new VideoItem(@this, @this.FrameRate);
                                    videoItem.UndoHistory = @this.UndoHistory;
                                    videoItem.DeserializeFrom(visualItem as SelleVan.Editing.Serialization.VideoItem);
                                    newItem = videoItem;
                                }
                                else if (visualItem is SelleVan.Editing.Serialization.SceneItem)
                                {
                                    SceneItem sceneItem = new SceneItem(@this, @this.FrameRate);
                                    sceneItem.UndoHistory = @this.UndoHistory;
                                    sceneItem.DeserializeFrom(visualItem as SelleVan.Editing.Serialization.SceneItem);
                                    newItem = sceneItem;
                                }
                                else if (visualItem is SelleVan.Editing.Serialization.PlaceholderItem)
                                {
                                    PlaceholderItem placeholderItem = new PlaceholderItem(@this, @this.FrameRate);
                                    placeholderItem.UndoHistory = @this.UndoHistory;
                                    placeholderItem.DeserializeFrom(visualItem as SelleVan.Editing.Serialization.PlaceholderItem);
                                    newItem = placeholderItem;
                                }
                                else if (visualItem is SelleVan.Editing.Serialization.CompositeItem)
                                {
                                    CompositeItem item = new CompositeItem(@this, @this.FrameRate);
                                    item.UndoHistory = @this.UndoHistory;
                                    item.DeserializeFrom(visualItem as SelleVan.Editing.Serialization.CompositeItem);
                                    newItem = item;
                                }
                                else if (visualItem is SelleVan.Editing.Serialization.AudioItem)
                                {
                                    AudioItem item = new AudioItem(@this, @this.FrameRate);
                                    item.UndoHistory = @this.UndoHistory;
                                    item.DeserializeFrom(visualItem as SelleVan.Editing.Serialization.AudioItem);
                                    newItem = item;
                                }
                                else
                                {
                                    throw new NotImplementedException("this type does not implement to deserialize!");
                                }

                                if (newItem != null)
                                {
                                    // The row position becomes the group key, so groups saved
                                    // under other keys come back numbered from 0.
                                    @this.Add(i, newItem);
                                }

                            }
                            catch (NVInvalidNodeException exp)
                            {
                                // Only invalid-node exceptions are handled here. An invalid nested
                                // item is dropped, and any other exception goes up to the
                                // composite's caller.
                                NVTrace.TraceOutput("Composite item deserialize exception: {0}", exp.Message);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pending link records collected while items load. The list is static, so it is shared
        /// across loads until BuildLinkageInformation clears it.
        /// </summary>
        private static IList<LinkageItemInfo> _preLinkageItemsInfo = new List<LinkageItemInfo>();

        /// <summary>
        /// Holds one loaded item together with its own serial id and its partner's id until the
        /// partners are paired.
        /// </summary>
        private class LinkageItemInfo
        {
            internal LinkageItemInfo(SourceItem sourceItem, int myID, int linkageID)
            {
                // The item is held through a weak reference, so a pending record does not keep an
                // item alive.
                this.SourceItem = new WeakReference(sourceItem);
                ID = myID;
                LinkageID = linkageID;
            }

            internal SourceItem Item
            {
                get
                {
                    // Returns null once the item has been collected or when no reference was set.
                    if (this.SourceItem != null && this.SourceItem.IsAlive)
                    {
                        return this.SourceItem.Target as SourceItem;
                    }

                    return null;
                }
            }

            private WeakReference SourceItem
            {
                get;
                set;
            }

            internal int ID
            {
                get;
                set;
            }

            internal int LinkageID
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Called by the source item reader for every item with a positive link id.
        /// </summary>
        private static void AddPreLinkageInfo(LinkageItemInfo info)
        {
            _preLinkageItemsInfo.Add(info);
        }

        /// <summary>
        /// Build the linkage information
        /// </summary>
        private static void BuildLinkageInformation()
        {
            // For example, with pending records A(id 3, link 7), C(id 5, link 9) and B(id 7, link
            // 3): at i=0, A finds B, both are linked and removed, and i stays 0; C finds no id 9,
            // so i becomes 1 and the loop ends.
            int i = 0;
            while (i < _preLinkageItemsInfo.Count)
            {
                LinkageItemInfo info = _preLinkageItemsInfo[i];
                LinkageItemInfo linkageInfo = FindLinkageItem(info.LinkageID);
                if (linkageInfo != null)
                {
                    info.Item.LinkedItem = linkageInfo.Item;
                    linkageInfo.Item.LinkedItem = info.Item;
                    // Both records are removed once linked, and the index does not move, so the
                    // record that slides into position i is examined next.
                    _preLinkageItemsInfo.Remove(info);
                    _preLinkageItemsInfo.Remove(linkageInfo);
                }
                else
                {
                    ++i;
                }
            }

            // Records that found no partner are discarded, so they cannot pair with items from a
            // later load.
            _preLinkageItemsInfo.Clear();
        }

        /// <summary>
        /// Returns the first pending record whose own id equals the requested link id, or null when
        /// there is none.
        /// </summary>
        private static LinkageItemInfo FindLinkageItem(int linkageID)
        {
            foreach (LinkageItemInfo info in _preLinkageItemsInfo)
            {
                if (info.ID == linkageID)
                {
                    return info;
                }
            }

            return null;
        }
    }
}
