/*
 * Converts a deserialized project XML document into a `SelleVan.Editing.Title.Timeline`.
 * `LoadWlmmProject` reads the file into a `Project`. `ParseTimeline` then sends each bound
 * placeholder to `ParseTrack`, which lays clips end to end and builds each one with `ParseClip`.
 * `ParseClip` sends effects and transitions through an `ExtentsMapper` to get gadget GUIDs and
 * property configs, and these become Title effects, transitions and keyframes. Transitions that
 * cannot sit on their own item are queued in `_FooItems`, and `ParseTrack` places them on the
 * audio track. This queue persists across calls on one instance. The fast/slow motion table is a
 * static cache shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using SelleVan.AssetsManager;
using SelleVan.Common;
using SelleVan.Editing.Title;
using SelleVan.Editing.WlmmConv;
using SelleVan.Movie.Interface;
using NFX;

namespace SelleVan.Editing.WlmmConv
{
    /// <summary>
    /// Stateful converter: `ParseTimeline` uses `_FooItems` across its placeholder passes, so one
    /// instance should convert one project at a time.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// Gadget GUIDs are compared with this value in two places: `AddEffectTrans` drops it for
        /// audio items, and `CreateTransition` places it at the config's own offset and rejects it
        /// when its duration is not positive.
        /// </summary>
        public static readonly Guid CrossfadeEffect = new Guid("{df44aaa0-0736-494a-861d-a7037b14aa8f}");
        /// <summary>
        /// Template id given to every `Text` item built for a title clip.
        /// </summary>
        private const string TextGuidString = "{481C4A28-9147-4BBD-BCE9-472B2BD4714D}";
        /// <summary>
        /// Together with `AudioLevelGuidString`, effect gadgets with this GUID go to
        /// `CreateBasicEffect`, which splits their properties into per-type `BasicEffect`s instead
        /// of creating one custom effect.
        /// </summary>
        private const string BasicEffectGuidString = "{52F11589-C16B-4465-A33A-930F55F9C8B4}";
        /// <summary>
        /// Effect gadgets with this GUID are skipped for audio media items; on other items they are
        /// handled like the basic-effect GUID.
        /// </summary>
        private const string AudioLevelGuidString = "{0152F9EF-CD33-48a4-8650-F9B41826A444}";
        /// <summary>
        /// Static speed-to-effect table filled lazily by `CreateFastSlowMotionEffect` and shared by
        /// all `Parser` instances; an empty table is reloaded on the next call.
        /// </summary>
        private static Dictionary<double, Guid> s_allMotionEffectsTable = null;
        /// <summary>
        /// Decides both the `ExtentsMapper` mode and the way `CreateFastSlowMotionEffect` picks its
        /// effect GUID.
        /// </summary>
        private MovieMode _projectType = MovieMode.AdvancedMode;

        /// <summary>
        /// Queue of placeholder items that each carry one transition which could not be attached to
        /// its own item; `AddEffectTrans` appends and `ParseTrack` reads, retimes and removes
        /// entries from the front.
        /// </summary>
        private List<FooItem> _FooItems = new List<FooItem>();

        /// <summary>
        /// The mode is fixed for the life of the instance and is passed to every `ExtentsMapper`
        /// this parser creates.
        /// </summary>
        public Parser(MovieMode projectType)
        {
            _projectType = projectType;
        }

        /// <summary>
        /// Returns `null` instead of throwing when the file cannot be opened or its XML does not
        /// deserialize as `Project`, so callers must check the result before passing it to
        /// `ParseTimeline`.
        /// </summary>
        public Project LoadWlmmProject(string filePath)
        {
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    fs.Seek(0, SeekOrigin.Begin);
                    // The serializer is built for the root type `Project`, so the element names in
                    // the file must match the XML serialization attributes of the `Project` type
                    // graph.
                    XmlSerializer serializer = new XmlSerializer(typeof(Project));
                    Project result = serializer.Deserialize(fs) as Project;
                    fs.Close();
                    return result;
                }
            }
            catch (Exception ex)
            {
                // All failures, including a missing file, denied access and malformed XML, end
                // here and are only traced; the method then falls through to return `null`.
                Trace.TraceError(ex.ToString());
            }

            return null;
        }

        /// <summary>
        /// Builds six tracks, fills them from the project's placeholders, applies the soundtrack
        /// mix to the clip audio and the background music, then adds the tracks in a fixed order;
        /// `_FooItems` must be empty or irrelevant when this starts, because `ParseTrack` consumes
        /// entries from its front.
        /// </summary>
        public SelleVan.Editing.Title.Timeline ParseTimeline(Project p)
        {
            // The timeline gets a default setting and `MakeTimeline` before any tracks are added;
            // `ParseSetting` ignores the project.
            Timeline timeline = new Timeline(null);
            timeline.TimelineSetting = ParseSetting(p);
            timeline.MakeTimeline();
            Track videoTrack = new Track(TrackType.Video);
            Track audioTrack = new Track(TrackType.Audio);
            // Titles go on a video-type track of their own, separate from the main video track.
            Track textTrack = new Track(TrackType.Video);
            Track masterTrack = new Track(TrackType.Audio);
            Track backgroundTrack = new Track(TrackType.Audio);
            Track narrationTrack = new Track(TrackType.Audio);

            // Only the four placeholder ids tested below are converted; any other placeholder is
            // ignored. A second placeholder with the same id appends more clips to the same
            // tracks.
            foreach (BoundPlaceholder bph in p.BoundPlaceholders)
            {
                if (bph.placeholderID == "Main")
                {
                    // Main is the only placeholder that gets both a video and an audio track, so
                    // video clips can get companion audio items and queued transitions have a
                    // target track.
                    ParseTrack(p, bph.extentID, videoTrack, audioTrack);
                }
                else if (bph.placeholderID == "Text")
                {
                    // Passing a null audio track makes `ParseTrack` put title items directly on
                    // the text track instead of swapping them for a background image.
                    ParseTrack(p, bph.extentID, textTrack, null);
                }
                else if (bph.placeholderID == "SoundTrack")
                {
                    ParseTrack(p, bph.extentID, null, backgroundTrack);
                }
                else if (bph.placeholderID == "Narration")
                {
                    ParseTrack(p, bph.extentID, null, narrationTrack);
                }
            }

            // The mix is clamped to 0..1 and defaults to 0.5. The two offsets are opposite: a mix
            // of 0.75 gives clip audio -0.5 and background +0.5, a mix of 0.25 gives +0.5 and
            // -0.5, and 0.5 gives zero for both, which `ProcessAudioMix` skips.
            double audioRatio = GetAudioMix(p);
            ProcessAudioMix(audioTrack, 1.0 - audioRatio / 0.5);
            ProcessAudioMix(backgroundTrack, audioRatio / 0.5 - 1.0);
            // Tracks are added in this order after all parsing, so track order does not depend on
            // placeholder order in the file.
            timeline.Add(videoTrack);
            timeline.Add(audioTrack);
            timeline.Add(textTrack);
            timeline.Add(masterTrack);
            timeline.Add(backgroundTrack);
            timeline.Add(narrationTrack);

            return timeline;
        }

        /// <summary>
        /// Shifts the level at keyframe position 0 of each media item's audio-level effect by
        /// `audioRatio`. If the item has no audio-level effect yet, `FindBasicEffect` makes one and
        /// it is attached here.
        /// </summary>
        private void ProcessAudioMix(Track track, double audioRatio)
        {
            // A zero offset, which comes from the default mix of 0.5, leaves the track untouched
            // and avoids adding empty audio-level effects.
            if (audioRatio == 0) return;

            foreach (VisualItem item in track.Items)
            {
                SelleVan.Editing.Title.MediaItem mediaItem = item as SelleVan.Editing.Title.MediaItem;
                if (mediaItem != null)
                {
                    // `FindBasicEffect` may return a new effect that is not yet on the item, which
                    // is why the `Contains` check must come before adding.
                    BasicEffect effect = FindBasicEffect(mediaItem.Effects, BasicEffectType.AudioLevel, mediaItem.TimelineTime);
                    if (!mediaItem.Effects.Contains(effect))
                    {
                        mediaItem.Add(effect);
                    }

                    KeyFrame kf = null;
                    // The last keyframe at position 0 wins if several exist; a new one is created
                    // at 0 when none does.
                    foreach (KeyFrame k in effect.KeyFrames)
                    {
                        if (k.Position == 0.0)
                        {
                            kf = k;
                        }
                    }

                    if (kf == null)
                    {
                        kf = new KeyFrame();
                        kf.Position = 0.0;
                        effect.Add(kf);
                    }

                    // A level of exactly 0 is treated as muted and kept; a new keyframe whose
                    // first property is not a `PropertyDouble` is also left alone.
                    if (kf.Properties.Count > 0)
                    {
                        PropertyDouble pd = kf.Properties[0] as PropertyDouble;
                        if (pd != null && pd.Value != 0.0)
                        {
                            // Adds the offset and clamps the result to 0..2; for example a level
                            // of 1.0 with offset -0.5 becomes 0.5, and 1.8 with +0.5 becomes 2.0.
                            pd.Value = Math.Min(Math.Max(pd.Value + audioRatio, 0.0), 2.0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The project argument is unused; every converted timeline starts from the default
        /// setting.
        /// </summary>
        private Setting ParseSetting(Project p)
        {
            return Setting.CreateDefaultSetting();
        }

        /// <summary>
        /// Walks the selector extents whose `extentID` equals `trackId`. Each referenced clip is
        /// timed against the previous item, converted by `ParseClip` and routed to a track by clip
        /// type. A null `audioTrack` marks the text placeholder, and a null `videoTrack` marks the
        /// soundtrack and narration placeholders.
        /// </summary>
        private void ParseTrack(Project p, int trackId, Track videoTrack, Track audioTrack)
        {
            // Last item placed on `videoTrack` or `audioTrack` by this call; it sets the next
            // clip's start time and is trimmed when the next clip starts with a transition.
            VisualItem preVisualItem = null;
            // Companion audio of the last video clip; only video clips set it, so it stays aligned
            // with `preVisualItem` when a transition trims both.
            VisualItem preAudioItem = null;
            // Extent's type:  
            //  VideoClip
            //  AudioClip
            //  TitleClip
            //  ImageClip
            //  ExtentSelector
            foreach (Extent extent in p.Extents)
            {
                ExtentSelector extentSelector = extent as ExtentSelector;
                // Selectors with no references are skipped; a clip listed in several matching
                // selectors is converted once per reference.
                if (extentSelector != null && extentSelector.extentID == trackId && extentSelector.ExtentRefs != null)
                {
                    foreach (ExtentRef extentRef in extentSelector.ExtentRefs)
                    {
                        // Linear search over all extents for each reference; every extent with a
                        // matching id is converted, so duplicate ids produce duplicate items.
                        foreach (Extent clip in p.Extents)
                        {
                            if (clip.extentID == extentRef.id)
                            {
                                ExtentInfo info = new ExtentInfo();
                                info.Type = ExtentType.None;
                                // The project aspect ratio is read again for every clip;
                                // `CreateBackgroundItem` and the mapper use it.
                                info.ProjectAspectRatio = GetAspectRatio(p);
                                SelleVan.Editing.Title.TimeSpan timelineTime = new SelleVan.Editing.Title.TimeSpan();
                                // Only the clip's first transition counts, which matches
                                // `ParseClip` applying only the first transition.
                                long transitionLength = GetExtentTransitionLength(clip);
                                if (preVisualItem != null)
                                {
                                    // An overlap happens only when there is a transition and no
                                    // gap. The previous item loses half the transition length from
                                    // its end, and the new clip loses half from its length, so the
                                    // two meet at the midpoint of the transition.
                                    if (transitionLength > 0 && clip.gapBefore == 0)
                                    {
                                        SelleVan.Editing.Title.TimeSpan preItemTimelineTime = preVisualItem.TimelineTime;
                                        preItemTimelineTime.StopTime -= (transitionLength)/2;
                                        // Companion audio that ended together with the previous
                                        // video gets the same trimmed span, and so does the front
                                        // queued transition item, so the audio and the deferred
                                        // transition end together with the video.
                                        if (preAudioItem != null && preAudioItem.TimelineTime.StopTime == preVisualItem.TimelineTime.StopTime)
                                        {
                                            preAudioItem.TimelineTime = preItemTimelineTime;
                                            if (_FooItems.Count > 0)
                                                _FooItems[0].TimelineTime = preItemTimelineTime;
                                        }
                                        preVisualItem.TimelineTime = preItemTimelineTime;

                                        // The previous clip's media stop time is pulled back by
                                        // the same half length, so media length still equals
                                        // timeline length.
                                        SelleVan.Editing.Title.MediaItem preMediaItem = preVisualItem as SelleVan.Editing.Title.MediaItem;
                                        if (preMediaItem != null)
                                        {
                                            SelleVan.Editing.Title.TimeSpan preMedisTime = preMediaItem.MediaTime;
                                            preMedisTime.StopTime -= (transitionLength)/2;
                                            // The companion audio's media range is trimmed only
                                            // when its timeline span equals the previous visual
                                            // item's span, which is true when the audio was
                                            // retimed above.
                                            if (preAudioItem != null && preAudioItem is SelleVan.Editing.Title.MediaItem)
                                            {
                                                SelleVan.Editing.Title.TimeSpan preAudioTime = preAudioItem.TimelineTime;
                                                if (preAudioTime.Equals(preVisualItem.TimelineTime))
                                                {
                                                    (preAudioItem as SelleVan.Editing.Title.MediaItem).MediaTime = preMedisTime;
                                                }
                                            }
                                            preMediaItem.MediaTime = preMedisTime;
                                        }

                                        // Effects carry their own timeline spans, so each is reset
                                        // to the trimmed span of its item; otherwise keyframes
                                        // would extend past the shortened item.
                                        if (preVisualItem is IEffectable)
                                        {
                                            foreach (Effect e in (preVisualItem as IEffectable).Effects)
                                            {
                                                e.TimelineTime = preVisualItem.TimelineTime;
                                            }
                                        }
                                        if (preAudioItem is IEffectable)
                                        {
                                            foreach (Effect e in (preAudioItem as IEffectable).Effects)
                                            {
                                                e.TimelineTime = preAudioItem.TimelineTime;
                                            }
                                        }

                                        // Example: previous item 0..50,000,000, transition
                                        // 10,000,000, new clip length 30,000,000. The previous
                                        // item becomes 0..45,000,000 and the new clip becomes
                                        // 45,000,000..70,000,000 with a length of 25,000,000.
                                        info.PreviousSourceLength = preItemTimelineTime.StopTime - preItemTimelineTime.StartTime;
                                        info.CurrentSourceLength = GetExtentLength(clip, p.MediaItems) - (transitionLength)/2;
                                        timelineTime.StartTime = preItemTimelineTime.StopTime + ConvertTime(clip.gapBefore);
                                        timelineTime.StopTime = timelineTime.StartTime + (long)info.CurrentSourceLength;
                                    }
                                    else
                                    {
                                        // Without an overlap the clip starts at the previous
                                        // item's stop plus its own `gapBefore`; a gap of 1.5 adds
                                        // 15,000,000.
                                        info.PreviousSourceLength = preVisualItem.TimelineTime.StopTime - preVisualItem.TimelineTime.StartTime;
                                        info.CurrentSourceLength = GetExtentLength(clip, p.MediaItems);
                                        timelineTime.StartTime = preVisualItem.TimelineTime.StopTime + ConvertTime(clip.gapBefore);
                                        timelineTime.StopTime = timelineTime.StartTime + (long)info.CurrentSourceLength;
                                    }
                                }
                                else
                                {
                                    // The first clip on the track starts at its own gap from zero,
                                    // and no previous length is reported to the mapper.
                                    info.PreviousSourceLength = 0;
                                    info.CurrentSourceLength = GetExtentLength(clip, p.MediaItems);
                                    timelineTime.StartTime = ConvertTime(clip.gapBefore);
                                    timelineTime.StopTime = timelineTime.StartTime + (long)info.CurrentSourceLength;
                                }

                                // The front queued item belongs to the previous clip. It was
                                // placed on the audio track, and it was retimed above if needed,
                                // so it is dropped before this clip's own transitions may queue
                                // new ones.
                                if (_FooItems.Count > 0)
                                    _FooItems.RemoveAt(0);

                                VisualItem visualItem = ParseClip(clip, p.MediaItems, info, timelineTime);
                                // A clip that fails to convert or has no length is not added and
                                // does not become `preVisualItem`, so the next clip is timed
                                // against the last one placed.
                                if (visualItem != null && info.CurrentSourceLength>0)
                                {
                                    if (clip is VideoClip)
                                    {
                                        videoTrack.Add(visualItem);
                                        // A companion audio item exists only for normal-speed
                                        // video; a transition queued while parsing this clip goes
                                        // onto the audio track next to it and stays queued until
                                        // the next clip, so the code above can retime it.
                                        VisualItem audioItem = CreateAudioItem(visualItem as SelleVan.Editing.Title.MediaItem, clip as VideoClip);
                                        if (audioItem != null)
                                        {
                                            audioTrack.Add(audioItem);
                                            if (_FooItems.Count > 0)
                                                audioTrack.Add(_FooItems[0]);
                                            // Only set when a companion exists, so after a
                                            // speed-changed video the stale companion of an
                                            // earlier clip stays in this variable.
                                            preAudioItem = audioItem;
                                        }
                                    }
                                    else if (clip is AudioClip)
                                    {
                                        audioTrack.Add(visualItem);
                                        // A transition queued for an audio clip is placed and
                                        // removed at once, because no later clip needs to retime
                                        // it.
                                        if (_FooItems.Count > 0)
                                        {
                                            audioTrack.Add(_FooItems[0]);
                                            _FooItems.RemoveAt(0);
                                        }
                                    }
                                    else if (clip is TitleClip)
                                    {
                                        // A null `audioTrack` means the text placeholder, where
                                        // the `Text` item is placed as it is.
                                        if (audioTrack == null)
                                        {
                                            videoTrack.Add(visualItem);
                                        }
                                        else
                                        {
                                            // Add a background item to the video-based title track.
                                            SelleVan.Editing.Title.MediaItem background = CreateBackgroundItem(visualItem.TimelineTime, info.ProjectAspectRatio);
                                            if (background != null)
                                            {
                                                // The title's effects and transitions are moved onto
                                                // the background image, and that image item takes
                                                // the title's place on the video track.
                                                if (visualItem is IEffectable) //single-frame effect
                                                {
                                                    foreach (Effect e in (visualItem as IEffectable).Effects)
                                                        background.Add(e);
                                                }
                                                if (visualItem is ITransable)//two-frame effect
                                                {
                                                    foreach (Transition t in (visualItem as ITransable).Transitions)
                                                        background.Add(t);
                                                }
                                                // If no background image could be fetched, nothing
                                                // is added to the track, but the `Text` item still
                                                // becomes `preVisualItem` for timing.
                                                visualItem = background;
                                                videoTrack.Add(visualItem);
                                            }
                                        }
                                    }
                                    else if (clip is ImageClip)
                                    {
                                        videoTrack.Add(visualItem);
                                    }  

                                    // The previous item is the one actually placed, which for a
                                    // main-track title is the background image.
                                    preVisualItem = visualItem;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks `AcmeAdapter` for a background image that fits the aspect ratio, with the call run
        /// through `AssetHelper.AssetDispathcer.Invoke`, and wraps the image in an image item
        /// spanning `timelineTime`. It returns `null` when no image path comes back.
        /// </summary>
        private SelleVan.Editing.Title.MediaItem CreateBackgroundItem(SelleVan.Editing.Title.TimeSpan timelineTime, double projectAspectRatio)
        {
            BackgroundImageFetcher fetcher = new BackgroundImageFetcher(projectAspectRatio);
            AssetHelper.AssetDispathcer.Invoke(new Action(() =>
                AcmeAdapter.OpenAcme(fetcher)
                ));
            if (string.IsNullOrEmpty(fetcher.ImagePath))
            {
                return null;
            }

            // The media range runs from 0 to the timeline length, so the still image covers the
            // whole title duration.
            return new SelleVan.Editing.Title.MediaItem()
                {
                    MediaType = MediaType.Image,
                    FilePath = fetcher.ImagePath,
                    MediaTime = new SelleVan.Editing.Title.TimeSpan
                        {
                            StartTime = 0,
                            StopTime = (timelineTime.StopTime - timelineTime.StartTime)
                        },
                    TimelineTime = timelineTime
                };
        }

        /// <summary>
        /// Builds the Title item for one extent by type, sets its timeline span, then applies the
        /// clip's effects, its first transition and its bound properties in that order. Exceptions
        /// are logged and whatever `visualItem` holds at that point is returned.
        /// </summary>
        private VisualItem ParseClip(Extent clip, MediaItem[] mediaItems, ExtentInfo info, SelleVan.Editing.Title.TimeSpan timelineTime)
        {
            // Non-positive lengths, which include a missing media item in `GetExtentLength`,
            // produce no item at all.
            if (info.CurrentSourceLength <= 0)
                return null;

            VisualItem visualItem = null;
            try
            {
                if (clip is VideoClip)
                {
                    SelleVan.Editing.Title.MediaItem mediaItem = new SelleVan.Editing.Title.MediaItem();
                    mediaItem.MediaType = MediaType.Video;

                    // Media ids that do not resolve give `null`, which `ParseTrack` treats as a
                    // skipped clip.
                    MediaItem srcMedia = GetMediaItem(mediaItems, (clip as VideoClip).mediaItemID);
                    if (srcMedia == null)
                        return null;

                    mediaItem.FilePath = srcMedia.filePath;
                    SelleVan.Editing.Title.TimeSpan mediaTime = new SelleVan.Editing.Title.TimeSpan();
                    mediaTime.StartTime = ConvertTime((clip as VideoClip).inTime);
                    // Media length equals timeline length at normal speed; it is computed before
                    // the speed change, so a sped-up clip still covers the same source range.
                    mediaTime.StopTime = mediaTime.StartTime + timelineTime.StopTime - timelineTime.StartTime;
                    mediaItem.MediaTime = mediaTime;

                    double speed = (clip as VideoClip).speed;
                    if (!DoubleUtilities.AreClose(speed, 1.0))
                    {
                        //Clamp speed within [0.1x, 10x]
                        if (speed > 10.0)
                        {
                            speed = 10.0;
                        }
                        else if (speed < 0.1)
                        {
                            speed = 0.1;
                        }

                        // Timeline length is divided by the clamped speed: 20,000,000 at speed 2
                        // becomes 10,000,000, and a speed of 0.05 is clamped to 0.1, giving
                        // 200,000,000.
                        timelineTime.StopTime = timelineTime.StartTime + (long)((timelineTime.StopTime - timelineTime.StartTime) / speed);
                        Effect speedEffect = CreateFastSlowMotionEffect(speed, timelineTime);
                        if (speedEffect != null)
                        {
                            mediaItem.Add(speedEffect);
                        }
                    }

                    visualItem = mediaItem;
                }
                else if (clip is AudioClip)
                {
                    SelleVan.Editing.Title.MediaItem mediaItem = new SelleVan.Editing.Title.MediaItem();
                    mediaItem.MediaType = MediaType.Audio;
                    // Standalone audio clips read stream 0, while `CreateAudioItem` sets stream 1
                    // for audio taken from a video file.
                    mediaItem.StreamIndex = 0;

                    MediaItem srcMedia = GetMediaItem(mediaItems, (clip as AudioClip).mediaItemID);
                    if (srcMedia == null)
                        return null;

                    mediaItem.FilePath = srcMedia.filePath;
                    SelleVan.Editing.Title.TimeSpan mediaTime = new SelleVan.Editing.Title.TimeSpan();
                    mediaTime.StartTime = ConvertTime((clip as AudioClip).inTime);
                    mediaTime.StopTime = mediaTime.StartTime + timelineTime.StopTime - timelineTime.StartTime;
                    mediaItem.MediaTime = mediaTime;

                    visualItem = mediaItem;
                }
                else if (clip is TitleClip)
                {
                    // Titles get no media; their text, font and color are filled in later by
                    // `ParseText` through the clip's `TextEffect`.
                    visualItem = new Text(new Guid(TextGuidString));
                }
                else if (clip is ImageClip)
                {
                    SelleVan.Editing.Title.MediaItem mediaItem = new SelleVan.Editing.Title.MediaItem();
                    mediaItem.MediaType = MediaType.Image;

                    MediaItem srcMedia = GetMediaItem(mediaItems, (clip as ImageClip).mediaItemID);
                    if (srcMedia == null)
                        return null;

                    mediaItem.FilePath = srcMedia.filePath;
                    SelleVan.Editing.Title.TimeSpan mediaTime = new SelleVan.Editing.Title.TimeSpan();
                    mediaTime.StartTime = 0;
                    mediaTime.StopTime = timelineTime.StopTime - timelineTime.StartTime;
                    mediaItem.MediaTime = mediaTime;

                    visualItem = mediaItem;
                }

                // The span is set before effects and transitions are parsed, because
                // `AddEffectTrans` and the `Create` helpers derive keyframe positions and
                // transition spans from it.
                visualItem.TimelineTime = timelineTime;

                // One `ExtentInfo` is shared by every effect and transition of the clip, so
                // `Type`, `Name` and `BoundPropertySet` values from an earlier one are still set
                // when a later one is mapped.
                foreach (EffectBase effect in clip.Effects)
                {
                    ParseEffect(visualItem, effect, info);
                }

                foreach (TransitionBase transition in clip.Transitions)
                {
                    ParseTransition(visualItem, transition, info);
                    // Only the first transition is applied; this matches
                    // `GetExtentTransitionLength`, which times the overlap from that same
                    // transition.
                    break;
                }

                foreach (BoundPropertyBase property in clip.BoundProperties)
                {
                    ParseProperty(visualItem, property, info);
                }
            }
            catch (Exception ex)
            {
                NVTrace.ExceptionOutput(ex);
            }

            return visualItem;
        }

        /// <summary>
        /// Fills `info` with the effect kind and template id, and fills text items in place, before
        /// `AddEffectTrans` turns the mapper's gadgets into Title effects.
        /// </summary>
        private void ParseEffect(VisualItem visualItem, EffectBase effect, ExtentInfo info)
        {
            // Only a `TextEffect` on a `Text` item counts as text; any other pairing, including a
            // `TextEffect` on a media item, is mapped as a general effect.
            if ((effect is TextEffect) && (visualItem is Text))
            {
                info.Type = ExtentType.Text;
                info.Name = (effect as TextEffect).effectTemplateID;
                ParseText(visualItem as Text, effect as TextEffect, info);
            }
            else
            {
                info.Type = ExtentType.Effect;
                // These checks are independent, so if an effect matches more than one type, the
                // template id of the last match is the one kept.
                if (effect is ShaderEffect)
                {
                    info.Name = (effect as ShaderEffect).effectTemplateID;
                }
                if (effect is ShapeEffect)
                {
                    info.Name = (effect as ShapeEffect).effectTemplateID;
                }
                if (effect is PanAndZoomShapeEffect)
                {
                    info.Name = (effect as PanAndZoomShapeEffect).effectTemplateID;
                }
                if (effect is AudioEffect)
                {
                    info.Name = (effect as AudioEffect).effectTemplateID;
                }
            }
            info.BoundPropertySet = effect.BoundProperties;
            AddEffectTrans(visualItem, effect, info);
        }

        /// <summary>
        /// Reads font, size, style, text, color, position and transparency from the effect's bound
        /// properties. The last three go into `info` for the mapper; the rest is written to every
        /// `PropertyText` of the item, with shadows switched off.
        /// </summary>
        private void ParseText(Text textItem, TextEffect textEffect, ExtentInfo info)
        {
            string fontType = "";
            // Defaults used when a property is absent: size 10, normal style, empty text and color
            // 0xFFFFFF.
            uint fontSize = 10;
            FXFontStyle fontStyle = FXFontStyle.Normal;
            string content = "";
            uint color = 0xFFFFFF;

            foreach (BoundPropertyBase property in textEffect.BoundProperties)
            {
                if (property.Name == BoundPropertyName.family.ToString())
                {
                    BoundPropertyStringSet bpss = property as BoundPropertyStringSet;
                    if (bpss != null && bpss.Value != null && bpss.Value.Length > 0)
                    {
                        //font family
                        fontType = bpss.Value[0].Value;
                    }
                }
                else if (property.Name == BoundPropertyName.size.ToString())
                {
                    BoundPropertyFloat bpd = property as BoundPropertyFloat;
                    if (bpd != null)
                    {
                        // The stored size is scaled by 60 and truncated: 0.5 gives 30 and 0.333
                        // gives 19.
                        fontSize = (uint)(bpd.Value * 60);
                    }
                }
                else if (property.Name == BoundPropertyName.style.ToString())
                {
                    BoundPropertyString bps = property as BoundPropertyString;
                    if (bps != null)
                    {
                        //font style
                        if (bps.Value.Equals("Italic"))
                        {
                            fontStyle = FXFontStyle.Italic;
                        }
                        else if (bps.Value.Equals("Bold"))
                        {
                            fontStyle = FXFontStyle.Bold;
                        }
                        else if (bps.Value.Equals("BoldItalic"))
                        {
                            fontStyle = FXFontStyle.Bold | FXFontStyle.Italic;
                        }
                    }
                }
                else if (property.Name == "string")
                {
                    BoundPropertyStringSet bpss = property as BoundPropertyStringSet;
                    if (bpss != null && bpss.Value != null && bpss.Value.Length > 0)
                    {
                        foreach (BoundPropertyStringElement bpsElement in bpss.Value)
                        {
                            // Elements are joined with newlines; empty elements before the first
                            // non-empty one add no line break because `content` is still empty.
                            if (content != "")
                            {
                                content += "\n";
                            }
                            content += bpsElement.Value;
                        }
                    }
                }
                else if (property.Name == BoundPropertyName.position.ToString())
                {
                    BoundPropertyFloatSet bpfs = property as BoundPropertyFloatSet;
                    if (bpfs != null)
                    {
                        // Fewer than two coordinates leave `TextPosition` unset.
                        if (bpfs.Value.Length > 1)
                        {
                            double x = bpfs.Value[0].Value;
                            double y = bpfs.Value[1].Value;
                            info.TextPosition = new ExtentPosition(x, y);
                        }
                    }
                }
                else if (property.Name == BoundPropertyName.transparency.ToString())
                {
                    BoundPropertyFloat bpd = property as BoundPropertyFloat;
                    if (bpd != null)
                    {
                        info.SourceOpacity = bpd.Value;
                    }
                }
                else if (property.Name == BoundPropertyName.color.ToString())
                {
                    BoundPropertyFloatSet bpfs = property as BoundPropertyFloatSet;
                    if (bpfs != null)
                    {
                        if (bpfs.Value.Length > 2)
                        {
                            double r = bpfs.Value[0].Value;
                            double g = bpfs.Value[1].Value;
                            double b = bpfs.Value[2].Value;
                            // Channels in 0..1 are scaled to bytes and packed with red in the low
                            // byte and blue in the third: r=1, g=0.5, b=0 gives 255 | 127<<8 =
                            // 0x7FFF.
                            color = (uint)(r * 255) | ((uint)(g * 255) << 8) | ((uint)(b * 255) << 16);
                        }
                    }
                }
            }

            FXFontInfo info1 = new FXFontInfo
            {
                fontName = string.IsNullOrEmpty(fontType) ? "Arial" : fontType,
                fontStyle = (uint)fontStyle,
                fontSize = fontSize
            };

            foreach (SelleVan.Editing.Title.Property property in textItem.Properties)
            {
                PropertyText pt = property as PropertyText;
                if (pt != null)
                {
                    pt.ShadowAngle = 0;
                    pt.ShadowDistance = 0;
                    pt.ShadowOpacity = 0;
                    pt.FontInfo = info1;
                    pt.Color = color;
                    pt.Value = content;
                }
            }
        }

        /// <summary>
        /// Records the transition kind, template id and duration in `info` for the mapper; the
        /// duration is converted with `ConvertTime`, so 1.0 becomes 10,000,000.
        /// </summary>
        private void ParseTransition(VisualItem visualItem, TransitionBase transition, ExtentInfo info)
        {
            info.Type = ExtentType.Transition;
            if (transition is ShaderTransition)
            {
                info.Name = (transition as ShaderTransition).effectTemplateID;
            }
            // When a transition matches both checks, the `ShapeTransition` template id is the one
            // kept.
            if (transition is ShapeTransition)
            {
                info.Name = (transition as ShapeTransition).effectTemplateID;
            }
            info.ExtentDuration = ConvertTime(transition.duration);

            info.BoundPropertySet = transition.BoundProperties;
            AddEffectTrans(visualItem, transition, info);
        }

        /// <summary>
        /// Add bound properties to the visual item. (Rotate90 and Volume)
        /// </summary>
        private void ParseProperty(VisualItem visualItem, BoundPropertyBase property, ExtentInfo info)
        {
            // Non-media items such as `Text` ignore bound properties; rotation applies to any
            // media type, while volume applies only to audio items.
            if (visualItem is SelleVan.Editing.Title.MediaItem)
            {
                SelleVan.Editing.Title.MediaItem mediaItem = visualItem as SelleVan.Editing.Title.MediaItem;

                if (property.Name == BoundPropertyName.rotateStepNinety.ToString())
                {
                    AddRotateNinetyProperty(mediaItem, property as BoundPropertyInteger);
                }

                if (mediaItem.MediaType == MediaType.Audio)
                {
                    if (property.Name == BoundPropertyName.Volume.ToString())
                    {
                        AddVolumeProperty(mediaItem, property as BoundPropertyFloat);
                    }
                }
            }
        }

        /// <summary>
        /// Converts a quarter-turn count (1, 2 or 3) into degrees and subtracts the file's own
        /// orientation. The result is stored as the first property of the rotation effect's
        /// keyframe at position 0, and nothing is added when the net angle is 0.
        /// </summary>
        private void AddRotateNinetyProperty(SelleVan.Editing.Title.MediaItem mediaItem, BoundPropertyInteger property)
        {
            if (property != null)
            {
                int degPrj = 0;
                // Any value other than 1, 2 or 3 means 0 degrees.
                switch (property.Value)
                {
                    case 1: degPrj = 90; break;
                    case 2: degPrj = 180; break;
                    case 3: degPrj = 270; break;
                }

                // Returns 0 when the file is not a picture asset or cannot be read, so the project
                // angle is then used as it is.
                int degCur = GetImageOrientation(mediaItem.FilePath);
                
                // If the large degCur causes the small degPrj - 360 -> degCur becomes the large degPrj
                // So must abs() the computation result to make sure the computation result is always positive.
                // Even the small degCur plus the 360 - degCur still equals or larger than the large degCur
                int deg = Math.Abs(degPrj + (360 - degCur));
                
                // Avoid the equalization of 360 - 360 = 0
                if (deg >= 360)
                {
                    // Examples: project 90 with file 180 gives 270; project 270 with file 90 gives
                    // 540, which becomes 180; project 0 with file 0 gives 360, which becomes 0.
                    deg -= 360;
                }

                if (deg != 0)
                {
                    // The rotation effect spans the item's timeline, and it is attached only if it
                    // is new.
                    BasicEffect rotation = FindBasicEffect(mediaItem.Effects, BasicEffectType.Rotation, mediaItem.TimelineTime);
                    if (!mediaItem.Effects.Contains(rotation))
                    {
                        mediaItem.Add(rotation);
                    }

                    KeyFrame kf = null;
                    foreach (KeyFrame k in rotation.KeyFrames)
                    {
                        if (k.Position == 0.0)
                        {
                            kf = k;
                        }
                    }

                    if (kf == null)
                    {
                        kf = new KeyFrame();
                        kf.Position = 0.0;
                        rotation.Add(kf);
                    }

                    if (kf.Properties.Count > 0)
                    {
                        PropertyDouble pd = kf.Properties[0] as PropertyDouble;
                        if (pd != null)
                        {
                            pd.Value = deg;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the clip volume, clamped to 0..2, into the audio-level keyframe at position 0;
        /// unlike `ProcessAudioMix`, it overwrites the value even when the value is 0.
        /// </summary>
        private void AddVolumeProperty(SelleVan.Editing.Title.MediaItem mediaItem, BoundPropertyFloat property)
        {
            if (mediaItem != null && property != null)
            {
                // A volume of exactly 1.0 adds no effect, so normal-level clips carry no
                // audio-level effect.
                if (property.Value != 1.0)
                {
                    BasicEffect effect = FindBasicEffect(mediaItem.Effects, BasicEffectType.AudioLevel, mediaItem.TimelineTime);
                    if (!mediaItem.Effects.Contains(effect))
                    {
                        mediaItem.Add(effect);
                    }

                    KeyFrame kf = null;
                    foreach (KeyFrame k in effect.KeyFrames)
                    {
                        if (k.Position == 0.0)
                        {
                            kf = k;
                        }
                    }

                    if (kf == null)
                    {
                        kf = new KeyFrame();
                        kf.Position = 0.0;
                        effect.Add(kf);
                    }

                    if (kf.Properties.Count > 0)
                    {
                        PropertyDouble pd = kf.Properties[0] as PropertyDouble;
                        if (pd != null)
                        {
                            pd.Value = Math.Min(Math.Max(property.Value, 0.0), 2.0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks an `ExtentsMapper` for the gadgets matching `info`. Transition gadgets become Title
        /// transitions that are either attached to the item or queued in `_FooItems`; effect
        /// gadgets become basic effects or one custom effect on the item.
        /// </summary>
        private void AddEffectTrans(VisualItem visualItem, EffectBase effectTrans, ExtentInfo info)
        {
            ExtentsMapper em = new ExtentsMapper(_projectType);
            NeeGadgetSet needGadgets = em.GetNeeGadgets(info);
            // A null gadget set means the mapper has no match, and the effect or transition is
            // dropped silently.
            if (needGadgets != null)
            {
                foreach (NeeGadget ng in needGadgets)
                {
                    if (ng.Type == "Transition")
                    {
                        SelleVan.Editing.Title.MediaItem mediaItem = visualItem as SelleVan.Editing.Title.MediaItem;
                        if (mediaItem != null && mediaItem.MediaType == MediaType.Audio)
                        {
                            if (ng.Guid.Equals(CrossfadeEffect))
                            {
                                continue;  // Skip the crossfade transition of audio clips. 
                            }
                        }
                        // Transitions without `PropConfig` entries keep whatever span the new
                        // `Transition` has by default, because `CreateTransition` sets the span
                        // only inside its loop.
                        SelleVan.Editing.Title.Transition trans = CreateTransition(ng.Guid, ng.PropConfigSet, visualItem.TimelineTime);
                        ITransable transable = visualItem as ITransable;
                        if (transable != null && trans != null)
                        {
                            // `&&` binds tighter than `||`: a transition is queued if the item
                            // already has one, or if it starts inside the item and ends exactly at
                            // the item's stop. An end-aligned crossfade is therefore queued for
                            // the audio track; a centred one that starts before the item is
                            // attached.
                            if (transable.Transitions.Count >= 1
                                || trans.TimelineTime.StartTime > visualItem.TimelineTime.StartTime
                                && trans.TimelineTime.StopTime == visualItem.TimelineTime.StopTime)
                            {
                                FooItem tmpItem = new FooItem();
                                // The queued item takes the owner's span; `ParseTrack` may later
                                // trim it when the next clip overlaps.
                                tmpItem.TimelineTime = visualItem.TimelineTime;
                                tmpItem.Add(trans);
                                _FooItems.Add(tmpItem);
                            }
                            else
                            {
                                transable.Add(trans);
                            }
                        }
                    }
                    else if (ng.Type == "Effect")
                    {
                        SelleVan.Editing.Title.MediaItem mediaItem = visualItem as SelleVan.Editing.Title.MediaItem;
                        if (mediaItem != null && mediaItem.MediaType == MediaType.Audio)
                        {
                            // Audio clips take their level from the Volume property in
                            // `AddVolumeProperty`, so the mapper's audio-level effect is not
                            // applied to them.
                            if (ng.Guid.Equals(new Guid(AudioLevelGuidString)))
                            {
                                continue;  // Skip the audio level effect of audio clips. 
                            }
                        }

                        if (ng.Guid.Equals(new Guid(BasicEffectGuidString)) || ng.Guid.Equals(new Guid(AudioLevelGuidString)))
                        {
                            // A basic gadget can produce several effects, one for each property
                            // type it touches; every one is added to the item.
                            List<Effect> effects = CreateBasicEffect(ng.PropConfigSet, visualItem.TimelineTime);
                            IEffectable effectable = visualItem as IEffectable;
                            if (effectable != null && effects != null)
                            {
                                foreach (Effect e in effects)
                                    effectable.Add(e);
                                continue;
                            }
                        }
                        else
                        {
                            Effect effect = CreateCustomEffect(ng.Guid, ng.PropConfigSet, visualItem.TimelineTime);
                            IEffectable effectable = visualItem as IEffectable;
                            if (effectable != null && effect != null)
                            {
                                effectable.Add(effect);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns each property config into keyframes, grouped by property id into one `BasicEffect`
        /// per type; configs at the same normalized position share a keyframe. Configs whose
        /// normalized position falls outside 0..1 are skipped.
        /// </summary>
        private List<Effect> CreateBasicEffect(PropConfigSet propConfigSet, SelleVan.Editing.Title.TimeSpan timelineTime)
        {
            List<Effect> effectSets = new List<Effect>();
            foreach (SelleVan.Editing.WlmmConv.PropConfig pc in propConfigSet)
            {
                // Normalizes the config position against the item's span so keyframes run from 0
                // to 1; values within 1e-6 of 1 are snapped to exactly 1 so that an end keyframe
                // is not dropped by the range check.
                double position = pc.Position / (timelineTime.StopTime - timelineTime.StartTime);
                if (position > (0.999999) && position < (1.000001))
                {
                    position = 1.0;
                }
                if (position < 0 || position > 1) continue;

                if (pc.PropertySet != null)
                {
                    foreach (SelleVan.Editing.WlmmConv.Property prop in pc.PropertySet)
                    {
                        Effect effect = null;
                        if (prop.NameId == 439)  // gcdPropertyIdPosition
                        {
                            effect = FindBasicEffect(effectSets, BasicEffectType.Position, timelineTime);
                        }
                        else if (prop.NameId == 953 || prop.NameId == 954) //gcdPropertyIdScaleX //gcdPropertyIdScaleY
                        {
                            effect = FindBasicEffect(effectSets, BasicEffectType.Scale, timelineTime);
                        }
                        else if (prop.NameId == 975)  // gcdPropertyIdAnchorPoint
                        {
                            effect = FindBasicEffect(effectSets, BasicEffectType.AnchorPoint, timelineTime);
                        }
                        else if (prop.NameId == 447)  // gcdPropertyIdOpacity
                        {
                            effect = FindBasicEffect(effectSets, BasicEffectType.Opacity, timelineTime);
                        }
                        else if (prop.NameId == 951)  // gcdPropertyIdRotationZ
                        {
                            effect = FindBasicEffect(effectSets, BasicEffectType.Rotation, timelineTime);
                        }
                        else if (prop.NameId == 0)
                        {
                            // Property id 0 is treated as the audio level; ids not listed here
                            // produce no effect and are ignored.
                            effect = FindBasicEffect(effectSets, BasicEffectType.AudioLevel, timelineTime);
                        }

                        if (effect != null)
                        {
                            // `FindBasicEffect` searches only this local list, so each type gets
                            // one effect per gadget and new ones are added once.
                            if (!effectSets.Contains(effect))
                            {
                                effectSets.Add(effect);
                            }

                            KeyFrame kf = null;
                            foreach (KeyFrame k in effect.KeyFrames)
                            {
                                // Keyframes are matched by exact position, so two configs at the
                                // same normalized position add to one keyframe instead of creating
                                // duplicates.
                                if (k.Position == position)
                                {
                                    kf = k;
                                    break;
                                }
                            }

                            if (kf == null)
                            {
                                kf = new KeyFrame();
                            }

                            kf.Position = position;
                            if (!effect.KeyFrames.Contains(kf))
                            {
                                effect.Add(kf);
                            }


                            // Only properties whose `NameId` matches this keyframe's built-in
                            // properties are written; others are ignored by `SetProperties`.
                            SetProperties(kf.Properties, prop);
                        }
                    }
                }
            }
            return effectSets;
        }

        /// <summary>
        /// Builds one effect with the gadget GUID spanning the item, and adds a new keyframe for
        /// every in-range config that has properties; keyframes at equal positions are not merged
        /// here.
        /// </summary>
        private Effect CreateCustomEffect(Guid guid, PropConfigSet propConfigSet, SelleVan.Editing.Title.TimeSpan timelineTime)
        {
            // The effect is returned even with no keyframes, so a custom gadget always adds an
            // effect to an effectable item.
            Effect effect = new Effect(guid);
            effect.TimelineTime = timelineTime;
            if (propConfigSet != null)
            {
                foreach (SelleVan.Editing.WlmmConv.PropConfig pc in propConfigSet)
                {
                    double position = pc.Position / (timelineTime.StopTime - timelineTime.StartTime);
                    if (position > (0.999999) && position < (1.000001))
                    {
                        position = 1.0;
                    }
                    if (position < 0 || position > 1) continue;

                    if (pc.PropertySet != null)
                    {
                        KeyFrame kf = new KeyFrame();
                        kf.Position = position;
                        effect.Add(kf);

                        if (pc.PropertySet != null)
                        {
                            foreach (SelleVan.Editing.WlmmConv.Property prop in pc.PropertySet)
                            {
                                SetProperties(kf.Properties, prop);
                            }
                        }
                    }
                }
            }
            return effect;
        }

        /// <summary>
        /// Chooses a speed-effect GUID from the cached table and builds an effect with one keyframe
        /// at position 0; its bool properties record whether the clip is slowed and its double
        /// properties hold the clamped speed.
        /// </summary>
        private Effect CreateFastSlowMotionEffect(double speed, SelleVan.Editing.Title.TimeSpan timelineTime)
        {
            if (DoubleUtilities.AreClose(speed, 1.0)) return null;

            // The table is loaded on first use and reused afterwards; an empty table is loaded
            // again on the next call.
            if (s_allMotionEffectsTable == null || s_allMotionEffectsTable.Count == 0)
            {
                s_allMotionEffectsTable = EffectGuids.GetFastSlowMotionEffectTable();
            }

            double minSpeed = 10;
            Guid bestFitSpeedGuid = Guid.Empty;
            foreach (var speedinfo in s_allMotionEffectsTable)
            {
                // In advanced mode the entry with key 0 is picked whatever the requested speed is,
                // and no other entry is ever used.
                if (_projectType == MovieMode.AdvancedMode)
                {
                    if (!DoubleUtilities.AreClose(speedinfo.Key, 0))
                    {
                        continue;//in advanced mode, we only process speed 0x Freeze Frame Speed
                    }

                    bestFitSpeedGuid = speedinfo.Value;                    
                    break;
                }
                else if (!DoubleUtilities.AreClose(speedinfo.Key, 0))
                {                    
                    // Otherwise the nearest non-zero key wins, and on a tie the first one met is
                    // kept. For example, with keys 0.25 and 0.5, a speed of 0.3 picks 0.25.
                    // Because the starting distance is 10, keys 10 or more away are never chosen.
                    if (Math.Abs(speed - speedinfo.Key) < minSpeed)
                    {
                        minSpeed = Math.Abs(speed - speedinfo.Key);
                        bestFitSpeedGuid = speedinfo.Value;
                    }
                }
            }

            // No matching entry, such as a table with no key-0 entry in advanced mode, gives
            // `null`, and the clip is only retimed.
            if (bestFitSpeedGuid != Guid.Empty)
            {
                Effect effect = new Effect(bestFitSpeedGuid);
                effect.TimelineTime = timelineTime;
                KeyFrame kf = new KeyFrame();
                kf.Position = 0.0;
                effect.Add(kf);
                foreach (SelleVan.Editing.Title.Property prop in kf.Properties)
                {
                    if (prop is PropertyBool)
                    {
                        (prop as PropertyBool).Value = (speed < 1 ? true : false);
                    }
                    else if (prop is PropertyDouble)
                    {
                        (prop as PropertyDouble).Value = Math.Min(10.0, Math.Max(0.1, speed));
                    }
                }
                return effect;
            }
            return null;
        }

        /// <summary>
        /// Creates a transition whose span depends on its kind: a crossfade starts at the item
        /// start plus the config's offset, and other transitions straddle the item's start. When
        /// there are several configs, the last one sets the span, and all of them write their
        /// properties.
        /// </summary>
        private SelleVan.Editing.Title.Transition CreateTransition(Guid guid, PropConfigSet propConfigSet, SelleVan.Editing.Title.TimeSpan timelineTime)
        {
            SelleVan.Editing.Title.Transition trans = new SelleVan.Editing.Title.Transition(guid);
            foreach (SelleVan.Editing.WlmmConv.PropConfig pc in propConfigSet)
            {
                long duration = (long)pc.Duration;
                SelleVan.Editing.Title.TimeSpan singelFrameTimelineTime = new SelleVan.Editing.Title.TimeSpan();
                if (guid.Equals(CrossfadeEffect))
                {
                    // A crossfade with a non-positive duration gives `null`, and the transition is
                    // dropped in `AddEffectTrans`.
                    if (duration <= 0)
                        return null;  // Skip crossfade transition with zero length (it's caused by inconformity between WL and ellemexFX) 
                    singelFrameTimelineTime.StartTime = timelineTime.StartTime + (long)pc.Position;
                    singelFrameTimelineTime.StopTime = singelFrameTimelineTime.StartTime + duration;
                }
                else if (timelineTime.StartTime < (duration / 2))
                {
                    singelFrameTimelineTime.StartTime = timelineTime.StartTime;
                    singelFrameTimelineTime.StopTime = timelineTime.StartTime + duration;
                }
                else
                {
                    // Otherwise it is centred on the item start: a start of 45,000,000 with
                    // duration 10,000,000 gives 40,000,000..50,000,000, which matches the overlap
                    // made in `ParseTrack`.
                    singelFrameTimelineTime.StartTime = timelineTime.StartTime - (duration / 2);
                    singelFrameTimelineTime.StopTime = timelineTime.StartTime + (duration / 2);
                }

                trans.TimelineTime = singelFrameTimelineTime;
                if (pc.PropertySet != null)
                {
                    foreach (SelleVan.Editing.WlmmConv.Property prop in pc.PropertySet)
                    {
                        SetProperties(trans.Properties, prop);
                    }
                }
            }
            return trans;
        }

        /// <summary>
        /// For each target property with the same `NameId`, sets the interpolation and converts the
        /// computed result according to the source type name; unknown type names change only the
        /// interpolation.
        /// </summary>
        private void SetProperties(ReadOnlyCollection<SelleVan.Editing.Title.Property> properties, SelleVan.Editing.WlmmConv.Property property)
        {
            foreach (SelleVan.Editing.Title.Property p in properties)
            {
                if (p.NameId == property.NameId)
                {
                    // Unknown interpolation names fall back to linear in
                    // `ConvertInterpolateMethod`.
                    p.InterpolateMethod = ConvertInterpolateMethod(property.Interpret);
                    switch (property.PropertyType)
                    {
                        case "Long": (p as PropertyLong).Value = Convert.ToInt32(property.Calculation.Result); break;
                        // The double and frame conversions use the invariant culture, so the
                        // result does not depend on the machine's decimal separator.
                        case "Double": (p as PropertyDouble).Value = Convert.ToDouble(property.Calculation.Result, CultureInfo.InvariantCulture); break;
                        case "Position": 
                            {
                            PropertyPosition pp = p as PropertyPosition;
                            // The result must already be an `ExtentPosition`; its X and Y are
                            // copied into an `FxPosition`.
                            ExtentPosition value = (ExtentPosition)property.Calculation.Result;
                            FxPosition position = new FxPosition();
                            position.X = value.X;
                            position.Y = value.Y;
                            pp.Value = position;
                                break;
                            }
                        case "Enum": (p as PropertyEnum).Value = Convert.ToInt32(property.Calculation.Result); break;
                        case "Color": (p as PropertyColor).Value = Convert.ToUInt32(property.Calculation.Result); break;
                        case "Bool": (p as PropertyBool).Value = Convert.ToBoolean(property.Calculation.Result); break;
                        case "Frame": (p as PropertyFrame).Value = Convert.ToString(property.Calculation.Result, CultureInfo.InvariantCulture); break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first `BasicEffect` of the given type in `effects`; if there is none, it
        /// returns a new one spanning `timelineTime` that is not added to the collection, so
        /// callers add it themselves after checking `Contains`.
        /// </summary>
        private BasicEffect FindBasicEffect(IEnumerable<Effect> effects, BasicEffectType effectType, SelleVan.Editing.Title.TimeSpan timelineTime)
        {
            BasicEffect foundEffect = null;
            foreach (Effect e in effects)
            {
                BasicEffect c = e as BasicEffect;
                if (c != null && c.Type == effectType)
                {
                    foundEffect = c;
                    break;
                }
            }
            if (foundEffect == null)
            {
                foundEffect = new BasicEffect(effectType);
                foundEffect.TimelineTime = timelineTime;
            }
            return foundEffect;
        }

        /// <summary>
        /// Gives a clip's length in converted units. Titles and images use their stored duration.
        /// Video and audio use out minus in if an out point is set, otherwise the media duration
        /// minus the in point, otherwise the full duration. Anything unresolved gives 0.
        /// </summary>
        private long GetExtentLength(Extent clip, MediaItem[] mediaItems)
        {
            TitleClip imageClip = clip as TitleClip;
            if (imageClip != null)
            {
                return ConvertTime(imageClip.duration);
            }

            ImageClip titleClip = clip as ImageClip;
            if (titleClip != null)
            {
                return ConvertTime(titleClip.duration);
            }

            VideoClip videoClip = clip as VideoClip;
            if (videoClip != null)
            {
                MediaItem item = GetMediaItem(mediaItems, videoClip.mediaItemID);
                if (item != null)
                {
                    // The media duration is read from the asset when the stored value is missing,
                    // and always for speed-changed video; the refreshed value is written back into
                    // the project's media item.
                    if (item.duration <= 0 || !DoubleUtilities.AreClose(videoClip.speed, 1.0))
                    {
                        item.duration = GetMediaDuration(item.filePath);
                    }

                    if (videoClip.outTime > 0)
                    {
                        // Example: in 2.0 and out 5.0 give 30,000,000, whatever the media duration
                        // is.
                        return ConvertTime(videoClip.outTime - videoClip.inTime);
                    }

                    if (videoClip.inTime > 0)
                    {
                        // With only an in point, the clip runs to the end of the media: duration
                        // 10.0 with in 4.0 gives 60,000,000.
                        return ConvertTime(item.duration - videoClip.inTime);
                    }

                    return ConvertTime(item.duration);
                }
            }

            AudioClip audioClip = clip as AudioClip;
            if (audioClip != null)
            {
                MediaItem item = GetMediaItem(mediaItems, audioClip.mediaItemID);
                if (item != null)
                {
                    if (item.duration <= 0)
                    {
                        item.duration = GetMediaDuration(item.filePath);
                    }

                    if (audioClip.outTime > 0)
                    {
                        return ConvertTime(audioClip.outTime - audioClip.inTime);
                    }

                    if (audioClip.inTime > 0)
                    {
                        return ConvertTime(item.duration - audioClip.inTime);
                    }

                    return ConvertTime(item.duration);
                }
            }
            // Unknown clip types and missing media give 0, which makes `ParseClip` and
            // `ParseTrack` skip the clip.
            return 0;
        }

        /// <summary>
        /// Only the first transition is measured; a clip without transitions gives 0, so
        /// `ParseTrack` places it without overlap.
        /// </summary>
        private long GetExtentTransitionLength(Extent clip)
        {
            foreach (TransitionBase transition in clip.Transitions)
            {
                long result = ConvertTime(transition.duration);
                return result;
            }
            return 0;
        }

        /// <summary>
        /// Scales by 10,000,000 and truncates toward zero: 2.5 gives 25,000,000. `GetMediaDuration`
        /// divides by 1e7 to go back.
        /// </summary>
        private long ConvertTime(double time)
        {
            return (long)(time * 10000000);
        }

        /// <summary>
        /// Any interpolation name other than the three listed, including null, gives linear.
        /// </summary>
        private FXInterpolateMethod ConvertInterpolateMethod(string interp) 
        {
            switch (interp)
            {
                case "Linear": return FXInterpolateMethod.Linear;
                case "Jump": return FXInterpolateMethod.Jump;
                case "Bezier": return FXInterpolateMethod.Bezier;
            }
            return FXInterpolateMethod.Linear;
        }

        /// <summary>
        /// Makes the audio counterpart of a normal-speed video item, with the same file, media
        /// range and timeline span. It applies the clip's volume and audio effects; a speed-changed
        /// clip gets no audio item.
        /// </summary>
        private VisualItem CreateAudioItem(SelleVan.Editing.Title.MediaItem videoItem, VideoClip clip)
        {
            if (!DoubleUtilities.AreClose(clip.speed, 1.0))
            {
                return null;
            }

            SelleVan.Editing.Title.MediaItem audioItem = new SelleVan.Editing.Title.MediaItem();
            audioItem.MediaType = MediaType.Audio;
            // Stream 1 of the video file is used as its audio, unlike standalone audio clips,
            // which use stream 0.
            audioItem.StreamIndex = 1;
            audioItem.FilePath = videoItem.FilePath;
            audioItem.MediaTime = videoItem.MediaTime;
            audioItem.TimelineTime = videoItem.TimelineTime;
            double volumeLevel = 1.0;
            foreach (BoundPropertyBase boundProperty in clip.BoundProperties)
            {
                // If several Volume properties are present, each one rewrites the level keyframe
                // and the last one's value is passed to the audio effects.
                if (boundProperty.Name == BoundPropertyName.Volume.ToString())
                {
                    AddVolumeProperty(audioItem, boundProperty as BoundPropertyFloat);
                    volumeLevel = (boundProperty as BoundPropertyFloat).Value;
                }
            }

            foreach (EffectBase effect in clip.Effects)
            {
                // Only audio effects are mapped, each with a fresh `ExtentInfo` that carries this
                // item's length and the volume; visual effects remain on the video item alone.
                if (effect is AudioEffect)
                {
                    ExtentInfo info = new ExtentInfo();
                    info.CurrentSourceLength = audioItem.TimelineTime.StopTime - audioItem.TimelineTime.StartTime;
                    info.AudioLevel = volumeLevel;
                    ParseEffect(audioItem, effect, info);
                }
            }
            return audioItem;
        }

        /// <summary>
        /// Linear search that returns the first media item with the id, or `null` if there is none.
        /// </summary>
        private MediaItem GetMediaItem(MediaItem[] mediaItems, int id)
        {
            foreach (MediaItem item in mediaItems)
            {
                if (item.id == id)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the first value of the project's `AspectRatio` float set, and falls back to 4/3
        /// when the property is missing or empty.
        /// </summary>
        public double GetAspectRatio(Project p)
        {
            foreach (BoundPropertyBase property in p.BoundProperties)
            {
                if (property.Name == BoundPropertyName.AspectRatio.ToString())
                {
                    BoundPropertyFloatSet bpfs = property as BoundPropertyFloatSet;
                    if (bpfs != null && bpfs.Value.Length > 0)
                    {
                        return bpfs.Value[0].Value;
                    }
                }
            }
            //default aspect ratio is 4:3
            return 4.0/3;
        }

        /// <summary>
        /// Soundtrack mix clamped to 0..1; when it is missing it defaults to 0.5, which
        /// `ParseTimeline` turns into no level change on either track.
        /// </summary>
        private double GetAudioMix(Project p)
        {
            foreach (BoundPropertyBase property in p.BoundProperties)
            {
                if (property.Name == BoundPropertyName.SoundTrackMix.ToString())
                {
                    BoundPropertyFloat bpd = property as BoundPropertyFloat;
                    if (bpd != null)
                    {
                        return Math.Min(Math.Max(bpd.Value, 0.0), 1.0);
                    }
                }
            }
            return 0.5;
        }

        /// <summary>
        /// Reads the duration of the media asset and scales it by 1e-7 into the units that
        /// `ConvertTime` expects; it gives 0 when the file is not an `AVFile` asset.
        /// </summary>
        private double GetMediaDuration(string filePath)
        {
            AVFile item = MediaAssetManager.Instant.TryGetMediaAsset(filePath, false) as AVFile;
            if (item != null)
            {
                return item.Duration / 1e7;
            }
            else
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Any failure to load the picture asset is swallowed, and it returns 0, which means no
        /// existing rotation.
        /// </summary>
        private int GetImageOrientation(string filePath)
        {
            try
            {
                PictureFile item = MediaAssetManager.Instant.TryGetMediaAsset(filePath, false) as PictureFile;
                if (item != null)
                {
                    return item.ImageFormat.Orientation;
                }
            }
            catch
            {
            }
            return 0;
        }
    }
}
