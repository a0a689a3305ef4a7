/*
 * Static helpers that edit timelines in place. They turn video clips into linked audio clips,
 * check a serialized track layout, import a file onto the main track, and copy an express timeline
 * into an empty advanced one. They also build crossfade transitions and run repair passes for
 * overlaps, gaps, theme text, theme music, paired audio fades, licence limits and overwrite
 * trimming. A second group walks NETL timelines, collecting media file names and stretching source
 * spans to the files' real stream lengths. No state is kept between calls; inside FixDuration the
 * video pass must run first, because it records per-clip shifts that the audio pass reads.
 */
using NEE;
using Ellemex.License;
using SelleVan.AssetsManager;
using SelleVan.Assets.Interface;
using SelleVan.Common;
using SelleVan.Editing.Extensions;
using SelleVan.Editing.Serialization;
using SelleVan.Movie.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using AssetConfiguration = SelleVan.Assets.AssetConfiguration;

namespace SelleVan.Editing
{
    public static class TimelineHelper
    {
        /// <summary>
        /// Frames at the given rate to 100-ns units (the previews' player positions), as RefTime.
        /// </summary>
        public static long FrameCountToDuration(long frameCount, double frameRate)
        {
            // Pure delegation to RefTime; the other methods in this class call RefTime directly
            // rather than going through these wrappers.
            return RefTime.FrameCountToDuration(frameCount, frameRate);
        }

        /// <summary>
        /// 100-ns units to the nearest frame at the given rate, the inverse of FrameCountToDuration.
        /// </summary>
        public static long DurationToFrameCount(long duration, double frameRate)
        {
            return RefTime.DurationToFrameCount(duration, frameRate);
        }

        /// <summary>
        /// Builds one AudioItem for a VideoItem whose asset has an audio stream, at the same start
        /// and frame rate with the same left and right offsets, and links the two items to each
        /// other. Returns null for a null item, a missing asset, an asset without audio, or audio
        /// that ends at or before the in-point.
        /// </summary>
        public static AudioItem CreateAudioItemFromVideoItem(VideoItem videoItem)
        {
            if (videoItem != null)
            {
                IMediaAsset asset = videoItem.MediaAsset;
                // Both the asset and its audio stream are required; a silent clip gets no audio
                // partner and the method falls through to null.
                if (asset != null && asset.HasAudioStream)
                {
                    // 注意音频的Duration
                    long leftOffset = videoItem.LeftOffset; // audio的leftOffset暂时设置与virdeo一致
                    // Audio stream length in frames minus the in-point; e.g. 250 audio frames with
                    // leftOffset 100 leaves 150, while leftOffset 250 leaves 0 and returns null
                    // below.
                    long videoItemDuration = RefTime.DurationToFrameCount(asset.AudioStreamDuration, videoItem.FrameRate) - leftOffset; // audio原始Duration，考虑入点的影响
                    if (videoItemDuration <= 0) // 视频原始音频Duration小于入点
                        return null;
                    // Unlike the batch version below, rightOffset is copied unchanged here and not
                    // refitted to the audio length.
                    AudioItem item = new AudioItem(asset.ID, videoItem.StartTime, videoItem.FrameRate, videoItem.LeftOffset, videoItem.RightOffset);
                    item.Name = videoItem.Name;
                    item.Label = videoItem.Label;
                    // Links are set in both directions, so code holding either item, such as the
                    // cut in CutVideoItemByText, can reach its partner.
                    item.LinkedItem = videoItem;
                    item.IsSelected = videoItem.IsSelected;
                    videoItem.LinkedItem = item;
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates linked audio items for a sequence of clips and returns only those audio items.
        /// Any audio item longer than its clip pushes the StartTime of every later SourceItem
        /// forward by the excess, so the input clips are changed as well as linked. Entries that
        /// aren't SourceItem are skipped and not shifted.
        /// </summary>
        public static IList<VisualItem> CreateAudioItemsFromVideoItems(IList<VisualItem> vItems)
        {
            List<VisualItem> items = new List<VisualItem>();

            AudioItem item = null;
            // Running total of how far audio has outgrown video so far; each later clip's start is
            // moved by it.
            long audioOffset = 0;

            foreach (VisualItem vItem in vItems)
            {
                // Only SourceItem entries are processed; anything else contributes no audio and
                // receives no shift.
                SourceItem videoItem = vItem as SourceItem;
                if (videoItem != null)
                {
                    // Applied before the audio check, so clips without audio are moved along too.
                    videoItem.StartTime += audioOffset;
                    IMediaAsset asset = videoItem.MediaAsset;
                    if (asset != null && asset.HasAudioStream)
                    {
                        // 注意音频的Duration
                        long leftOffset = videoItem.LeftOffset; // audio的leftOffset暂时设置与virdeo一致
                        long audioItemDuration = videoItem.Duration;
                        // Frames of audio left after the in-point, despite the variable name; e.g.
                        // a 300-frame stream with leftOffset 50 gives 250.
                        long videoItemDuration = RefTime.DurationToFrameCount(asset.AudioStreamDuration, videoItem.FrameRate) - leftOffset; // audio原始Duration
                        if (videoItemDuration > 0)
                        {
                            long rightOffset = videoItem.RightOffset;
                            // A right trim is refitted only when one exists: with 250 audio frames
                            // and a clip duration of 200 the new rightOffset is 50, with 180 audio
                            // frames it becomes 0. A zero rightOffset stays zero.
                            if (rightOffset > 0)
                            {
                                if (videoItemDuration <= audioItemDuration)
                                {
                                    rightOffset = 0;
                                }
                                else
                                {
                                    rightOffset = videoItemDuration - audioItemDuration;
                                }
                            }

                            // The audio takes the clip's already shifted StartTime, so it starts
                            // with its clip.
                            item = new AudioItem(asset.ID, videoItem.StartTime, videoItem.FrameRate, leftOffset, rightOffset);
                            item.Name = videoItem.Name;
                            item.Label = videoItem.Label;
                            item.LinkedItem = videoItem;
                            videoItem.LinkedItem = item;
                            item.IsSelected = videoItem.IsSelected;
                            items.Add(item);
                            // E.g. an audio item 30 frames longer than its clip raises audioOffset
                            // by 30, and every following clip starts 30 frames later; shorter or
                            // equal audio adds nothing.
                            if (item.Duration > videoItem.Duration)
                            {
                                audioOffset += item.Duration - videoItem.Duration;
                            }
                        }
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Checks the track order of a deserialized timeline: an EffectTrack first, then a run of
        /// VideoTrack and SubtitleTrack entries holding at least two video tracks, then only
        /// AudioTrack entries, at least two. Five tracks is therefore the minimum, e.g. Effect,
        /// Video, Video, Audio, Audio; Effect, Video, Subtitle, Video, Audio, Audio also passes.
        /// </summary>
        internal static bool IsSerialTimelineValid(Serialization.Timeline timeline)
        {
            if (timeline == null)
                return false;

            // Fewer than the five-track minimum can't hold one effect, two video and two audio
            // tracks.
            if (timeline.Tracks.Length < 5)
            {
                return false;
            }
            // Index 0 must be the effect track; the scan below starts at 1.
            if (!(timeline.Tracks[0] is Serialization.EffectTrack))
            {
                return false;
            }
            int index = 1;
            int videoCount = 0;
            while (index < timeline.Tracks.Length)
            {
                if (timeline.Tracks[index] is Serialization.VideoTrack)
                {
                    ++videoCount;
                }
                else if (timeline.Tracks[index] is Serialization.SubtitleTrack)
                { }
                else
                {
                    // The first track that is neither video nor subtitle ends the first section;
                    // index stays on it so the audio loop begins there.
                    break;
                }
                ++index;
            }

            // Subtitle tracks don't count toward the two-video minimum.
            if (videoCount < 2)
            {
                return false;
            }

            int audioCount = 0;
            while (index < timeline.Tracks.Length)
            {
                if (timeline.Tracks[index] is Serialization.AudioTrack)
                {
                    ++audioCount;
                }
                else
                {
                    // Any non-audio track in the tail, including a subtitle track after audio or
                    // an unknown kind that stopped the first loop, rejects the layout.
                    return false;
                }
                ++index;
            }

            if(audioCount < 2)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 添加视频导入到视频轨
        /// </summary>
        /// <param name="t"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool AddVideoToTimeline(Timeline t, string filePath)
        {
            // Returns false for a null timeline, a file the library can't resolve, an entry
            // without a media asset, or any exception; otherwise inserts the clip and returns
            // true.
            if (t == null)
            {
                return false;
            }
            try
            {
                // Library lookup happens before the undo step is opened, so the early returns
                // below leave the undo history untouched.
                var assetItem = t.MyLibrary.GetMediaAsset(filePath);
                if (assetItem == null)
                {
                    return false;
                }
                IMediaAsset asset = assetItem.MediaAsset;

                if (asset == null)
                {
                    return false;
                }
                // The video and audio insertions that follow are recorded as one undo step, closed
                // by the Commit below.
                t.UndoHistory.Start("Add video to timeline");

                t.MyLibrary.GetMediaAsset(filePath);
                // The new clip goes at the end of whichever is longer, the main video track or its
                // audio track; e.g. video 300 and audio 450 places both new items at 450.
                long duration = Math.Max(t.MainVideoTrack.Duration, t.MainVideoTrack.AudioTrack.Duration);

                // Both offsets are 0, so the whole file is used; duration is passed as the start
                // position.
                VideoItem videoItem = new VideoItem(assetItem, duration, t.MySetting.FrameRate.DoubleValue, 0, 0);

                // Overwrite mode is used for both inserts, matching the start computed above.
                t.MainVideoTrack.Insert(videoItem, TrackOperateMode.Overwrite);
                if (asset.HasAudioStream)
                {
                    //添加音频的资源
                    AudioItem audioItem = new AudioItem(assetItem, duration, t.MySetting.FrameRate.DoubleValue, 0, 0);
                    t.MainVideoTrack.AudioTrack.Insert(audioItem, TrackOperateMode.Overwrite);
                    // Linked both ways, as in CreateAudioItemFromVideoItem.
                    videoItem.LinkedItem = audioItem;
                    audioItem.LinkedItem = videoItem;
                }
                t.UndoHistory.Commit();
                return true;
            }
            catch (Exception){
                return false;
            }

        }

        /// <summary>
        /// 将一个increate的影片转换成为Expert影片
        /// </summary>
        /// <param name="expressTimeline"></param>
        /// <param name="advancedTimeline"></param>
        public static void ExpressToAdvancedTimeline(Timeline expressTimeline, Timeline advancedTimeline)
        {
            // Copies an express timeline's content into an advanced one; both arguments must be
            // non-null or ArgumentNullException is thrown. Items are cloned, their group
            // membership cleared, cross fade-ins rebound to the clip before them on the target
            // track, and keyframe undo histories pointed at the target; asset IDs are refreshed at
            // the end.
            if (expressTimeline == null)
            {
                throw new ArgumentNullException("expressTimeline", "expressTimeline is null!");
            }
            if (advancedTimeline == null)
            {
                throw new ArgumentNullException("advancedTimeline", "advancedTimeline is null!");
            }
            // Nothing happens when the source is empty or the target already has content, so a
            // second call after a successful copy returns here.
            if (expressTimeline.Duration == 0 || advancedTimeline.Duration > 0)
            {
                return;
            }

            // copy 设置
            advancedTimeline.AppliedMovieThemeMusicEnabled = expressTimeline.AppliedMovieThemeMusicEnabled;
            advancedTimeline.AppliedMovieThemePanZoomEnabled = expressTimeline.AppliedMovieThemePanZoomEnabled;
            advancedTimeline.AppliedSceneDetection = expressTimeline.AppliedSceneDetection;
            advancedTimeline.AppliedMovieThemeMusicBalance = expressTimeline.AppliedMovieThemeMusicBalance;
            advancedTimeline.AppliedMovieThemeID = expressTimeline.AppliedMovieThemeID;

            //copy  高度距离
            advancedTimeline.Height = expressTimeline.Height;

            // copy EffectTrack
            EffectTrack sourceEffectTrack = expressTimeline.Tracks[0] as EffectTrack;
            // Index 0 is treated as the effect track in both timelines; if either isn't one,
            // effects are skipped.
            EffectTrack targetEffectTrack = advancedTimeline.Tracks[0] as EffectTrack;
            if (sourceEffectTrack != null && targetEffectTrack != null)
            {
                foreach (VisualItem item in sourceEffectTrack.Items)
                {
                    // Zero-length effect items are left out.
                    if (item.Duration > 0)
                    {
                        targetEffectTrack.Insert(item.Clone() as VisualItem, TrackOperateMode.Overwrite); // 暂时不copy Undo信息
                    }
                }
            }

            //Copy VideoMovieTrack
            VideoTrack sourceVideoTrack = expressTimeline.MainVideoTrack;
            VideoTrack targetVideoTrack = advancedTimeline.MainVideoTrack;
            if (targetVideoTrack != null && sourceVideoTrack != null)
            {
                foreach (VisualItem item in sourceVideoTrack.Items)
                {
                    // 复制视频Item
                    SourceItem sourceItem = item as SourceItem;
                    if (sourceItem != null)
                    {
                        SourceItem siClone = sourceItem.Clone() as SourceItem;
                        if (siClone != null)
                        {
                            #region 复制MainVideo轨道的Item
                            // A cross fade-in refers to the clip it blends from. The clone gets
                            // its own copy of the transition, pointed at the target track's
                            // current last item. That item is read before the clone is inserted,
                            // so it is the previous clip rather than the clone itself.
                            if (sourceItem.FadeInTransition != null && sourceItem.FadeInTransition.TransitionType == TransitionType.Cross)
                            {
                                siClone.FadeInTransition = sourceItem.FadeInTransition.Clone() as TransitionItem;
                                SourceItem si = targetVideoTrack.GetLastItem() as SourceItem;
                                siClone.FadeInTransition.CrossItem = si;
                                siClone.FadeInTransition.UndoHistory = targetVideoTrack.UndoHistory;
                            }

                            // Express group links are cleared; a composite with audio gets a fresh
                            // group further down.
                            siClone.GroupType = ItemGroupType.None;
                            siClone.GroupID = Guid.Empty;
                            targetVideoTrack.Insert(siClone, TrackOperateMode.Overwrite);

                            // Keyframe undo histories are repointed so edits to the cloned effects
                            // are recorded in the target's history.
                            foreach (EffectItem effectItem in siClone.BasicEffects)
                            {
                                effectItem.KeyFrameSet.UndoHistory = targetVideoTrack.UndoHistory;
                            }
                            foreach (EffectItem effectItem in siClone.CustomEffects)
                            {
                                effectItem.KeyFrameSet.UndoHistory = targetVideoTrack.UndoHistory;
                            }
                            // A composite keeps its nested items; each is given the composite's
                            // frame rate and undo history.
                            CompositeItem comItem = siClone as CompositeItem;
                            if (comItem != null)
                            {
                                foreach (VisualItem nestedItem in comItem.NestedItems)
                                {
                                    nestedItem.FrameRate = comItem.FrameRate;
                                    nestedItem.UndoHistory = comItem.UndoHistory;
                                }
                                // Only the composite's first audio item is moved to the target
                                // audio track. It and the clip share a new PiP group ID, and the
                                // composite's own audio items and links are then removed.
                                if (comItem.AudioItems.Count > 0)
                                {
                                    Guid groupId = Guid.NewGuid();
                                    siClone.GroupType = ItemGroupType.PiP;
                                    siClone.GroupID = groupId;
                                    AudioItem audio = comItem.AudioItems[0].Clone() as AudioItem;
                                    audio.FrameRate = comItem.FrameRate;
                                    audio.UndoHistory = comItem.UndoHistory;
                                    audio.GroupType = ItemGroupType.PiP;
                                    audio.GroupID = groupId;
                                    // Removal comes after the audio has been cloned from
                                    // AudioItems[0], so the copy is taken before the list is
                                    // cleared.
                                    comItem.RemoveAudioItemsAndLinks();
                                    targetVideoTrack.AudioTrack.Insert(audio, TrackOperateMode.Overwrite);
                                }
                            }
                            #endregion
                        }
                        #region 处理音频

                        // The original item's linked audio, not the clone's, is cloned onto the
                        // target main audio track, with the same fade-in rebinding and group
                        // reset. This runs even when the video clone failed.
                        SourceItem audioItem = sourceItem.LinkedItem;
                        if (audioItem != null)
                        {
                            SourceItem audioClone = audioItem.Clone() as SourceItem;
                            if (audioClone != null)
                            {
                                if (audioItem.FadeInTransition != null && audioItem.FadeInTransition.TransitionType == TransitionType.Cross)
                                {
                                    audioClone.FadeInTransition = audioItem.FadeInTransition.Clone() as TransitionItem;
                                    // Read before inserting audioClone, so the cross fade-in
                                    // points at the previous audio item.
                                    SourceItem si = targetVideoTrack.AudioTrack.GetLastItem() as SourceItem;
                                    audioClone.FadeInTransition.CrossItem = si;
                                    audioClone.FadeInTransition.UndoHistory = targetVideoTrack.UndoHistory;
                                }

                                audioClone.GroupType = ItemGroupType.None;
                                audioClone.GroupID = Guid.Empty;
                                targetVideoTrack.AudioTrack.Insert(audioClone, TrackOperateMode.Overwrite); // 暂时不copy Undo信息
                                foreach (EffectItem effectItem in audioClone.BasicEffects)
                                {
                                    effectItem.KeyFrameSet.UndoHistory = targetVideoTrack.UndoHistory;
                                }
                                foreach (EffectItem effectItem in audioClone.CustomEffects)
                                {
                                    effectItem.KeyFrameSet.UndoHistory = targetVideoTrack.UndoHistory;
                                }
                            }
                        }
                        #endregion
                    }
                }
            }

            // Music items are copied next, in track order, so GetLastItem again returns the
            // previously copied one.
            AudioTrack sourceMusicTrack = expressTimeline.MusicTrack;
            AudioTrack targetMusicTrack = advancedTimeline.MusicTrack;
            if (targetMusicTrack != null && sourceMusicTrack != null)
            {
                foreach (VisualItem item in sourceMusicTrack.Items)
                {
                    // 复制视频Item
                    SourceItem sourceItem = item as SourceItem;
                    // Zero-length music items are skipped; narration items below are copied
                    // whatever their length.
                    if (sourceItem != null && sourceItem.Duration > 0)
                    {
                        SourceItem siClone = sourceItem.Clone() as SourceItem;
                        if (sourceItem.FadeInTransition != null && sourceItem.FadeInTransition.TransitionType == TransitionType.Cross)
                        {
                            siClone.FadeInTransition = sourceItem.FadeInTransition.Clone() as TransitionItem;
                            SourceItem si = targetMusicTrack.GetLastItem() as SourceItem;
                            siClone.FadeInTransition.CrossItem = si;
                            siClone.FadeInTransition.UndoHistory = targetMusicTrack.UndoHistory;
                        }
                        // The clone's group is read before it is reset: theme (MovieWizard) music
                        // goes in with MiscOverwrite, everything else with Overwrite.
                        TrackOperateMode mode = (siClone.GroupType == ItemGroupType.MovieWizard) ? TrackOperateMode.MiscOverwrite : TrackOperateMode.Overwrite;
                        siClone.GroupType = ItemGroupType.None;
                        siClone.GroupID = Guid.Empty;
                        targetMusicTrack.Insert(siClone, mode); // 暂时不copy Undo信息
                        foreach (EffectItem effectItem in siClone.BasicEffects)
                        {
                            effectItem.KeyFrameSet.UndoHistory = targetVideoTrack.UndoHistory;
                        }
                        foreach (EffectItem effectItem in siClone.CustomEffects)
                        {
                            effectItem.KeyFrameSet.UndoHistory = targetVideoTrack.UndoHistory;
                        }
                    }
                }
            }

            // Narration follows the same clone, rebind and reset steps, always with Overwrite
            // mode.
            AudioTrack sourceNarrationTrack = expressTimeline.NarrationTrack;
            AudioTrack targetNarrationTrack = advancedTimeline.NarrationTrack;
            if (targetNarrationTrack != null && sourceNarrationTrack != null)
            {
                foreach (VisualItem item in sourceNarrationTrack.Items)
                {
                    // 复制视频Item
                    SourceItem sourceItem = item as SourceItem;
                    if (sourceItem != null)
                    {
                        SourceItem siClone = sourceItem.Clone() as SourceItem;
                        if (sourceItem.FadeInTransition != null && sourceItem.FadeInTransition.TransitionType == TransitionType.Cross)
                        {
                            siClone.FadeInTransition = sourceItem.FadeInTransition.Clone() as TransitionItem;
                            SourceItem si = targetNarrationTrack.GetLastItem() as SourceItem;
                            siClone.FadeInTransition.CrossItem = si;
                            siClone.FadeInTransition.UndoHistory = targetNarrationTrack.UndoHistory;
                        }
                        siClone.GroupType = ItemGroupType.None;
                        siClone.GroupID = Guid.Empty;
                        targetNarrationTrack.Insert(siClone, TrackOperateMode.Overwrite); // 暂时不copy Undo信息
                        foreach (EffectItem effectItem in siClone.BasicEffects)
                        {
                            effectItem.KeyFrameSet.UndoHistory = targetVideoTrack.UndoHistory;
                        }
                        foreach (EffectItem effectItem in siClone.CustomEffects)
                        {
                            effectItem.KeyFrameSet.UndoHistory = targetVideoTrack.UndoHistory;
                        }
                    }
                }
            }

            // offset maps a track index in the express timeline to the matching one in the
            // advanced timeline, taken from where each main video track sits. E.g. main video at 1
            // in express and 2 in advanced gives 1, so express track 3 goes to advanced track 4.
            // Without both main video tracks it stays 0.
            int offset = 0;
            if (sourceVideoTrack != null && targetVideoTrack != null)
            {
                offset = advancedTimeline.Tracks.IndexOf(targetVideoTrack) - expressTimeline.Tracks.IndexOf(sourceVideoTrack);
            }
            // Walks from index Count-4 down to 1, so index 0 and the last three tracks are not
            // visited by this loop; e.g. 7 tracks visits 3, 2 and 1.
            for (int trackIndex = expressTimeline.Tracks.Count - 4; trackIndex > 0; trackIndex--)
            {
                Track sTrack = expressTimeline.Tracks[trackIndex];
                Track tTrack = advancedTimeline.Tracks[trackIndex + offset];
                foreach (VisualItem item in sTrack.Items)
                {
                    // 复制视频Item
                    SourceItem sourceItem = item as SourceItem;
                    if (sourceItem != null)
                    {
                        TextItem textItem = item as TextItem;
                        // A TextItem is copied only when IsNeeVisible is true; every other
                        // SourceItem is copied.
                        if (textItem == null || textItem.IsNeeVisible)  // 不复制NEe Text
                        {
                            SourceItem siClone = sourceItem.Clone() as SourceItem;
                            if (siClone != null)
                            {
                                if (sourceItem.FadeInTransition != null && sourceItem.FadeInTransition.TransitionType == TransitionType.Cross)
                                {
                                    siClone.FadeInTransition = sourceItem.FadeInTransition.Clone() as TransitionItem;
                                    // Same rebinding as above, against the mapped target track.
                                    SourceItem si = tTrack.GetLastItem() as SourceItem;
                                    siClone.FadeInTransition.CrossItem = si;
                                    siClone.FadeInTransition.UndoHistory = tTrack.UndoHistory;
                                }
                                siClone.GroupType = ItemGroupType.None;
                                siClone.GroupID = Guid.Empty;
                                tTrack.Insert(siClone, TrackOperateMode.Overwrite); // 暂时不copy Undo信息
                                foreach (EffectItem effectItem in siClone.BasicEffects)
                                {
                                    effectItem.KeyFrameSet.UndoHistory = targetVideoTrack.UndoHistory;
                                }
                                foreach (EffectItem effectItem in siClone.CustomEffects)
                                {
                                    effectItem.KeyFrameSet.UndoHistory = targetVideoTrack.UndoHistory;
                                }
                            }
                        }
                    }
                }
            }

            // Runs last, once every track holds its clones.
            advancedTimeline.UpdateItemsAssetID();
        }

        /// <summary>
        /// 创建一个Fade In过渡
        /// </summary>
        public static TransitionItem CreateFadeInTransition(double frameRate)
        {
            // The four audio fades differ only in the variant number passed with CrossfadeEffect.
            // Each starts at 0 and lasts AudioTransitionDuration seconds, scaled by
            // RefTime.ONESECOND and converted to frames; e.g. 1.5 s at 30 fps would give 45
            // frames.
            return new TransitionItem(LibraryHelper.GetEffectAssetId(EffectGuids.CrossfadeEffect, 1), 0, RefTime.DurationToFrameCount(AssetConfiguration.AudioTransitionDuration * RefTime.ONESECOND, frameRate), frameRate);
        }
        /// <summary>
        /// 创建一个Fade Out过渡
        /// </summary>
        public static TransitionItem CreateFadeOutTransition(double frameRate)
        {
            // Same length rule as the fade-in, with variant 2.
            return new TransitionItem(LibraryHelper.GetEffectAssetId(EffectGuids.CrossfadeEffect, 2), 0, RefTime.DurationToFrameCount(AssetConfiguration.AudioTransitionDuration * RefTime.ONESECOND, frameRate), frameRate);
        }
        /// <summary>
        /// 创建一个FadeOutAndIn过渡
        /// </summary>
        public static TransitionItem CreateFadeOutAndFadeInTransition(double frameRate)
        {
            // Variant 3; FixAudioFadeOutFadeInTransition uses this one to merge a fade-out with
            // the following fade-in.
            return new TransitionItem(LibraryHelper.GetEffectAssetId(EffectGuids.CrossfadeEffect, 3), 0, RefTime.DurationToFrameCount(AssetConfiguration.AudioTransitionDuration * RefTime.ONESECOND, frameRate), frameRate);
        }
        /// <summary>
        /// 创建一个Cross Fade过渡
        /// </summary>
        public static TransitionItem CreateCrossFadeTransition(double frameRate)
        {
            // Variant 4, also one of the two picked by CreateRandomFadeTransition.
            return new TransitionItem(LibraryHelper.GetEffectAssetId(EffectGuids.CrossfadeEffect, 4), 0, RefTime.DurationToFrameCount(AssetConfiguration.AudioTransitionDuration * RefTime.ONESECOND, frameRate), frameRate);
        }
        /// <summary>
        /// 创建一个随机的视频过渡
        /// </summary>
        public static TransitionItem CreateRandomVideoTransition(Random random, double frameRate)
        {
            // Video transitions use VideoTransitionDuration instead, and LibraryHelper picks the
            // effect using the given Random.
            return new TransitionItem(LibraryHelper.GetRandomVideoTransition(random), 0, RefTime.DurationToFrameCount(AssetConfiguration.VideoTransitionDuration * RefTime.ONESECOND, frameRate), frameRate);
        }
        /// <summary>
        /// 创建一个随机的Fade过渡
        /// </summary>
        public static TransitionItem CreateRandomFadeTransition(Random random, double frameRate)
        {
            // Next(0, 10) yields 0 to 9; the five odd values pick variant 3 and the five even ones
            // variant 4, an even split.
            if (random.Next(0, 10) % 2 > 0)
            {
                return new TransitionItem(LibraryHelper.GetEffectAssetId(EffectGuids.CrossfadeEffect, 3), 0, RefTime.DurationToFrameCount(AssetConfiguration.AudioTransitionDuration * RefTime.ONESECOND, frameRate), frameRate);
            }

            return new TransitionItem(LibraryHelper.GetEffectAssetId(EffectGuids.CrossfadeEffect, 4), 0, RefTime.DurationToFrameCount(AssetConfiguration.AudioTransitionDuration * RefTime.ONESECOND, frameRate), frameRate);
        }

        /// <summary>
        /// 修复影片长度
        /// </summary>
        /// <param name="track"></param>
        public static void FixOverlapClipsDuration(Track track)
        {
            // Walks the items in track order, comparing each with the one before. Where the
            // earlier item runs past the later one's start, either the later item's head or the
            // earlier item's tail is trimmed, and a SourceItem's linked item is trimmed by the
            // same value.
            VisualItem preItem = null;
            foreach (VisualItem item in track.Items)
            {
                if (preItem == null)
                {
                    preItem = item;
                    continue;
                }
                // Touching or separated items are left alone; only a real overlap is handled.
                if (preItem.StartTime + preItem.Duration > item.StartTime)
                {
                    // 重叠了
                    if (preItem.GroupType == ItemGroupType.MovieWizard)
                    {
                        // A theme (MovieWizard) previous item wins: previous 0..100 with the next
                        // item starting at 80 gives trimValue 20, applied to the start of the
                        // later item.
                        long trimValue = preItem.StartTime + preItem.Duration - item.StartTime;
                        item.Trim(true, trimValue);

                        SourceItem videoItem = item as SourceItem;
                        if (videoItem != null && videoItem.LinkedItem != null)
                        {
                            videoItem.LinkedItem.Trim(true, trimValue);
                        }
                    }
                    else
                    {
                        // Here the value is item start minus previous end, which is negative for
                        // an overlap: the same 0..100 and 80 give -20, applied to the end of the
                        // previous item.
                        long trimValue = item.StartTime - preItem.StartTime - preItem.Duration;
                        preItem.Trim(false, trimValue);

                        SourceItem videoItem = preItem as SourceItem;
                        if (videoItem != null && videoItem.LinkedItem != null)
                        {
                            videoItem.LinkedItem.Trim(false, trimValue);
                        }
                    }
                }
                // Moves on whether or not a trim happened, so each item is compared only with its
                // direct predecessor.
                preItem = item;
            }
        }

        /// <summary>
        /// Snaps theme text to the media beneath it. For every MovieWizard text item it finds the
        /// first MovieWizard video, image or scene item whose span strictly contains the text's
        /// midpoint. It then moves the text's start and end onto the media's when they differ by 1
        /// to 3 units.
        /// </summary>
        public static void FixThemeTextDuration(Timeline timeline)
        {
            if (timeline == null)
            {
                return;
            }
            // Gathered from all tracks; the Contains checks keep each item listed once.
            List<VisualItem> mediaItems = new List<VisualItem>();
            List<VisualItem> textItems = new List<VisualItem>();
            foreach (Track track in timeline.Tracks)
            {
                foreach (VisualItem item in track.Items)
                {
                    if (item.GroupType == ItemGroupType.MovieWizard)
                    {
                        if (item is TextItem)
                        {
                            if (!textItems.Contains(item))
                            {
                                textItems.Add(item);
                            }
                        }
                        if (item is VideoItem || item is ImageItem || item is SceneItem)
                        {
                            if (!mediaItems.Contains(item))
                            {
                                mediaItems.Add(item);
                            }
                        }
                    }
                }
            }
            // Nothing is done unless there is at least one theme text and one theme media item.
            if (textItems.Count > 0 && mediaItems.Count > 0)
            {
                foreach (VisualItem textItem in textItems)
                {
                    foreach (VisualItem mediaItem in mediaItems)
                    {
                        // The midpoint uses integer halving; e.g. text starting at 98 with
                        // duration 202 has midpoint 199, inside media 100..400.
                        if ((textItem.StartTime + textItem.Duration / 2) > mediaItem.StartTime && (textItem.StartTime + textItem.Duration / 2) < (mediaItem.StartTime + mediaItem.Duration))
                        {
                            // A start off by 1 to 3, such as 98 against 100, is trimmed at the
                            // head by media start minus text start (2); equal starts, or a
                            // difference over 3, are left alone.
                            if (Math.Abs(textItem.StartTime - mediaItem.StartTime) <= 3 && Math.Abs(textItem.StartTime - mediaItem.StartTime) > 0) //过渡那儿有偏差，会把上一个声明给Trim了
                            {
                                textItem.Trim(true, mediaItem.StartTime - textItem.StartTime);
                            }
                            // The end is handled the same way: text ending at 398 over media
                            // ending at 400 gives a tail trim of 2.
                            if (Math.Abs(textItem.StartTime + textItem.Duration - mediaItem.StartTime - mediaItem.Duration) <= 3 && Math.Abs(textItem.StartTime + textItem.Duration - mediaItem.StartTime - mediaItem.Duration) > 0)
                            {
                                textItem.Trim(false, mediaItem.StartTime + mediaItem.Duration - textItem.StartTime - textItem.Duration);
                            }
                            // Only the first media item containing the midpoint is used for each
                            // text item.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 修复间隙和重叠
        /// </summary>
        /// <param name="timeline"></param>
        public static void FixGapAndOverlap(Timeline timeline)
        {
            // Runs only in express mode. Makes the main video track contiguous from time 0: each
            // gap before an item is removed and each overlap opened up, with the same call applied
            // to the text track, the main video track and its audio track. Afterwards the text
            // track is cut to the video length.
            if(timeline != null && timeline.MovieMode == MovieMode.ExpressMode)
            {
                VideoTrack videoTrack = timeline.MainVideoTrack;
                VideoTrack textTrack = timeline.TextTrack;
                //遍历每个主视频轨道的视频片断，使相邻的视频不出现间隙或重叠
                //先对有间隙和重叠的视频做标记，然后集中处理
                var items = videoTrack.Items;   //使用for loop，不用foreach。
                // Items are read by index on each pass, so shifts made for earlier items are in
                // place when later ones are checked.
                for (int i = 0; i < items.Count; i++)
                {
                    bool needFix = false;
                    long interval = 0;  //间隙或重叠的时间
                    long intervalStart = 0; //间隙或重叠开始的时间
                    VisualItem dateItemCur = items[i];
                    if (dateItemCur != null)
                    {
                        VisualItem dateItemPre = null;
                        if (i > 0)
                        {
                            dateItemPre = items[i - 1];
                        }
                        else if (dateItemCur.StartTime != 0)
                        {
                            //主视频轨道的第一个item的起始时间不是0
                            interval = dateItemCur.StartTime;
                            intervalStart = 0;
                            needFix = true;
                        }
                        if (dateItemPre != null)
                        {
                            if (dateItemPre.StartTime + dateItemPre.Duration != dateItemCur.StartTime)
                            {
                                //主视频轨道的相邻的两个item出现了间隙或重叠
                                interval = dateItemCur.StartTime - (dateItemPre.StartTime + dateItemPre.Duration);
                                intervalStart = dateItemPre.StartTime + dateItemPre.Duration;
                                needFix = true;
                            }
                        }
                    }
                    if (needFix)
                    {
                        // An interval of exactly 0 can't reach here, since needFix is only set on
                        // a mismatch.
                        if (interval > 0)
                        {
                            //处理间隙
                            textTrack.ShiftRemove(intervalStart, interval);
                            videoTrack.ShiftRemove(intervalStart, interval);
                            videoTrack.AudioTrack.ShiftRemove(intervalStart, interval);
                        }
                        else if (interval < 0)
                        {
                            //处理重叠
                            long intervalEnd = intervalStart + interval; //要增加的空白时间段的终点
                            // For a -10 overlap at 100, intervalEnd is 90 and each track gets
                            // Shift(90, 10).
                            textTrack.Shift(intervalEnd, Math.Abs(interval));
                            videoTrack.Shift(intervalEnd, Math.Abs(interval));
                            videoTrack.AudioTrack.Shift(intervalEnd, Math.Abs(interval));
                        }
                    }
                }

                //如果Text轨道的长度比Video轨道的长度长，截断Text轨道
                if (videoTrack.Duration < textTrack.Duration)
                {
                    textTrack.ShiftRemove(videoTrack.Duration, textTrack.Duration - videoTrack.Duration);
                }
            }
            
        }

        /// <summary>
        /// 从文件拷贝中的NEE字符串中获取素材文件列表
        /// </summary>
        /// <param name="neeStream">NEE字符串</param>
        /// <returns>素材文件列表</returns>
        public static IList<string> GetFileNamesFromNeeStream(string neeStream)
        { 
            // Returns null when the string can't be loaded as a NETLTimeline; otherwise the
            // distinct file names found in its tracks.
            NETLTimeline neTimeline = NETLTimeline.LoadFromString(neeStream);
            if(neTimeline == null)
            {
                return null;
            }
            return GetFileNamesFromNeTimeline(neTimeline);
        }

        /// <summary>
        /// 从NE的Timeline中获取素材文件列表
        /// </summary>
        /// <param name="neTimeline">NE的Timeline对象</param>
        /// <returns>素材文件列表</returns>
        internal static IList<string> GetFileNamesFromNeTimeline(NETLTimeline neTimeline)
        {
            // Every group and each VTrack in it is walked, whatever the group type, recursing into
            // composites; the raw names are filtered afterwards.
            List<string> tmpFiles = new List<string>();
            int grounpCount = neTimeline.GroupCount;
            for (int i = 0; i < grounpCount; i++)
            {
                NETLGroup group = neTimeline.GetGroup(i);
                for (int j = 0; j < group.GetVTracksCount(); j++)
                {
                    GetFileNamesFromVTrack(group.GetVTrack(j), tmpFiles);
                }
            }
            // Drops null and empty names and duplicates while keeping first-seen order; e.g. a,
            // null, b, a yields a, b.
            List<string> files = new List<string>(tmpFiles.Count);
            for (int i = 0; i < tmpFiles.Count; i++)
            {
                if (tmpFiles[i] != null && tmpFiles[i].Length > 0)
                {
                    if (!files.Contains(tmpFiles[i]))
                    {
                        files.Add(tmpFiles[i]);
                    }
                }
            }

            return files;
        }

        private static void GetFileNamesFromVTrack(NETLVTrack vTrack, List<string> files)
        {
            // The two casts are independent: a track that is both a NETLTrack and a NETLComp has
            // its sources read and its children walked.
            NETLTrack aTrack = vTrack as NETLTrack;
            NETLComp comTrack = vTrack as NETLComp;
            if (aTrack != null)
            {
                int srcCount = aTrack.SourceCount;
                for (int i = 0; i < srcCount; i++)
                {
                    NETLSource aSource = aTrack.GetSource(i);
                    // A source with a media name contributes that name. Otherwise, if its object
                    // is an INeTimelineSourceEx holding INeBMPHandleContent, the bitmap's Path is
                    // added instead. Names are added unfiltered here; GetFileNamesFromNeTimeline
                    // removes empties and duplicates.
                    if (aSource.MediaName != null && aSource.MediaName.Length > 0)
                    {
                        files.Add(aSource.MediaName);
                    }
                    else
                    {
                        INeTimelineSourceEx source = aSource.INETLObject as INeTimelineSourceEx;
                        if (source != null)
                        {
                            if (source.Content is INeBMPHandleContent)
                            {
                                INeBMPHandleContent bmp = (INeBMPHandleContent)source.Content;
                                files.Add(bmp.Path);
                            }
                        }
                    }  
                }
            }

            // Composite children are visited by recursion, so nested composites at any depth are
            // covered.
            if (comTrack != null)
            {
                for (int i = 0; i < comTrack.GetVTracksCount(); i++)
                {
                    GetFileNamesFromVTrack(comTrack.GetVTrack(i), files);
                }
            }
        }

        /// <summary>
        /// Stretches NETL source spans that are within one second of the file's real stream length
        /// to the full length, pushing later sources on the same track back by the running
        /// difference. Video groups go first and record each video clip's shift in videooffsets;
        /// the first audio group then uses those shifts and is clamped to the video group length.
        /// Any exception is swallowed, leaving in place whatever was adjusted before it.
        /// </summary>
        internal static void FixDuration(NETLTimeline neTimeline, MediaCategory mediaCategory)
        {
            try
            {
                long videoGroupLength = 0;
                // Pairs a media name with a span whose StartTime is a video source's original
                // start and whose length is the shift applied to it; read by
                // FixAudioTrackDuration.
                List<KeyValuePair<String, REFERENCE_TIME_SPAN>> videooffsets = new List<KeyValuePair<String, REFERENCE_TIME_SPAN>>();
                int grounpCount = neTimeline.GroupCount;
                for (int i = 0; i < grounpCount; i++)
                {
                    NETLGroup group = neTimeline.GetGroup(i);
                    if (group.Type == TLGroupType.VIDEO)
                    {
                        // Overwritten by each video group, so with several video groups the last
                        // one's Duration is used for audio clamping.
                        videoGroupLength = group.Duration;
                        int aTrackCount = group.GetVTracksCount();
                        for (int j = 0; j < aTrackCount; j++)
                        {
                            NETLVTrack vTrack = group.GetVTrack(j);
                            // When the first VTrack is a composite, only its child NETLTracks are
                            // fixed and the break skips every other VTrack of that group;
                            // otherwise each plain NETLTrack is fixed.
                            if (j == 0 && vTrack is NETLComp)     // 只有主视频轨道support PiP，所以只处理主视频轨道
                            {
                                int count = ((NETLComp)vTrack).GetVTracksCount();
                                for (int k = 0; k < count; k++)
                                {
                                    NETLVTrack vt = ((NETLComp)vTrack).GetVTrack(k);
                                    if (vt is NETLTrack)
                                    {
                                        FixVideoTrackDuration((NETLTrack)vt, videooffsets, mediaCategory);
                                    }
                                }
                                break;
                            }
                            else if (vTrack is NETLTrack)
                            {
                                FixVideoTrackDuration((NETLTrack)vTrack, videooffsets, mediaCategory);
                            }
                        }
                    }
                }
                for (int i = 0; i < grounpCount; i++)
                {
                    NETLGroup group = neTimeline.GetGroup(i);
                    // Only the first audio group is processed; the break ends the loop after it.
                    if (group.Type == TLGroupType.AUDIO)
                    {
                        int aTrackCount = group.GetVTracksCount();
                        for (int j = 0; j < aTrackCount; j++)
                        {
                            // Non-track entries in the audio group are skipped.
                            NETLTrack aTrack = group.GetVTrack(j) as NETLTrack;
                            if (aTrack != null)
                            {
                                FixAudioTrackDuration(aTrack, videooffsets, videoGroupLength, mediaCategory);
                            }
                        }
                        break;
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Each source's span is moved by the total extension of earlier sources on this track.
        /// Then, for a video file whose stream exceeds one second and is within one second of the
        /// source's media span, the span is extended to the full stream length. E.g. a 9.8 s media
        /// span of a 10 s stream adds 0.2 s to this source and moves every later source by 0.2 s.
        /// </summary>
        private static void FixVideoTrackDuration(NETLTrack neTrack, List<KeyValuePair<String, REFERENCE_TIME_SPAN>> videooffsets, MediaCategory mediaCategory)
        {
            long sourceOffset = 0;
            long traceOffset = 0;
            int srcCount = neTrack.SourceCount;
            for (int i = 0; i < srcCount; i++)
            {
                NETLSource neSource = neTrack.GetSource(i);
                String mediaName = neSource.MediaName;
                VideoFile mediaInfo = null;
                if (!string.IsNullOrEmpty(mediaName))
                {
                    // Asset lookup by name; an empty name or a non-video asset leaves mediaInfo
                    // null and the source is only shifted.
                    mediaInfo = AssetHelper.TryGetAsset(mediaCategory, mediaName, true) as VideoFile;
                }
                // Records the source's original start; StopTime is later set to the shifted start,
                // so StopTime minus StartTime is the shift applied to this source.
                REFERENCE_TIME_SPAN orgTimlineTime = new REFERENCE_TIME_SPAN();
                orgTimlineTime.StartTime = neSource.TimelineTime.StartTime;

                REFERENCE_TIME_SPAN timelineTime = neSource.TimelineTime;
                REFERENCE_TIME_SPAN mediaTime = neSource.MediaTime;
                long srcLength = mediaTime.StopTime - mediaTime.StartTime;

                if (sourceOffset != 0)
                {
                    timelineTime.StartTime += sourceOffset;
                    timelineTime.StopTime += sourceOffset;
                }
                // traceOffset keeps only the shift from earlier sources, before this source's own
                // extension, for moving its transitions.
                traceOffset = sourceOffset;

                if (mediaInfo != null)
                {
                    if (mediaInfo.MediaType == MediaTypes.Video)
                    {
                        // Both conditions are needed: streams of one second or less, empty media
                        // spans, and differences of a second or more are left as they are.
                        if (mediaInfo.VideoStreamDuration > RefTime.ONESECOND &&
                            srcLength > 0 && Math.Abs(mediaInfo.VideoStreamDuration - srcLength) < RefTime.ONESECOND)
                        {
                            sourceOffset += (mediaInfo.VideoStreamDuration - srcLength);
                            mediaTime.StopTime += mediaInfo.VideoStreamDuration - srcLength;
                            timelineTime.StopTime += mediaInfo.VideoStreamDuration - srcLength;
                        }
                        // Only video-type sources are recorded, keyed by media name and original
                        // start; e.g. original start 20 s shifted by 0.2 s stores 20 s to 20.2 s.
                        orgTimlineTime.StopTime = timelineTime.StartTime;
                        videooffsets.Add(new KeyValuePair<String, REFERENCE_TIME_SPAN>(mediaName, orgTimlineTime));
                    }
                }

                // The shifted timeline span is assigned back whether or not a file was found.
                neSource.TimelineTime = timelineTime;
            
                // MediaTime is written back only for video or audio files.
                if (mediaInfo != null)
                {
                    if (mediaInfo.MediaType == MediaTypes.Video || mediaInfo.MediaType == MediaTypes.Audio)
                    {
                        neSource.MediaTime = mediaTime;
                    }
                }

                // Every effect on the source receives the source's full new timeline span.
                int effectCount = neSource.EffectsCount;
                for (int j = 0; j < effectCount; j++)
                {
                    neSource.GetEffect(j).TimelineTime = timelineTime;
                }

                int transitionCount = neSource.TransitionsCount;
                for (int j = 0; j < transitionCount; j++)
                {
                    NETLTransition aTransition = neSource.GetTransition(j);
                    REFERENCE_TIME_SPAN tTime = aTransition.TimelineTime;
                    // Transitions move by traceOffset and are cut at the source's new stop so none
                    // runs past it.
                    tTime.StartTime += traceOffset;
                    tTime.StopTime += traceOffset;
                    if (tTime.StopTime > timelineTime.StopTime)
                    {
                        tTime.StopTime = timelineTime.StopTime;
                    }
                    aTransition.TimelineTime = tTime;
                }
            }
        }

        /// <summary>
        /// Mirrors the video pass for audio sources, with three additions. Video-file audio takes
        /// its shift from the matching entry in videooffsets, and a source that now overlaps the
        /// previous resolved source pulls that one's end back. A span crossing videogrouplength is
        /// cut at it.
        /// </summary>
        private static void FixAudioTrackDuration(NETLTrack neTrack, List<KeyValuePair<String, REFERENCE_TIME_SPAN>> videooffsets, long videogrouplength, MediaCategory mediaCategory)
        {
            long sourceOffset = 0;
            long traceOffset = 0;
            int srcCount = neTrack.SourceCount;
            NETLSource prevSource = null;
            for (int i = 0; i < srcCount; i++)
            {
                NETLSource neSource = neTrack.GetSource(i);
                String mediaName = neSource.MediaName;
                AVFile mediaInfo = null;
                if (!string.IsNullOrEmpty(mediaName))
                {
                    mediaInfo = AssetHelper.TryGetAsset(mediaCategory, mediaName, true) as AVFile;
                }
                REFERENCE_TIME_SPAN timelineTime = neSource.TimelineTime;
                REFERENCE_TIME_SPAN mediaTime = neSource.MediaTime;
                long srcLength = mediaTime.StopTime - mediaTime.StartTime;

                if (mediaInfo != null && mediaInfo.MediaType == MediaTypes.Video)
                {
                    // Matches by media name and original start. The first match sets sourceOffset
                    // to that video clip's recorded shift, replacing the running value rather than
                    // adding to it; with no match the previous sourceOffset carries over.
                    foreach (KeyValuePair<String, REFERENCE_TIME_SPAN> tempVideoOffset in videooffsets)      //使用foreach时，不允许对元素进行写操作，要尽量使用for循环。
                    {
                        if (tempVideoOffset.Key.Equals(mediaName) && timelineTime.StartTime == tempVideoOffset.Value.StartTime)
                        {
                            sourceOffset = tempVideoOffset.Value.StopTime - tempVideoOffset.Value.StartTime;
                            break;
                        }
                    }
                }
                if (sourceOffset != 0)
                {
                    timelineTime.StartTime += sourceOffset;
                    timelineTime.StopTime += sourceOffset;
                }
                traceOffset = sourceOffset;

                if (mediaInfo != null && mediaInfo.MediaType == MediaTypes.Video && mediaInfo is VideoFile)
                {
                    VideoFile videoFile = mediaInfo as VideoFile;
                    // Video files are extended to their audio stream length, audio files below to
                    // theirs, using the same over-one-second and within-one-second test as the
                    // video pass.
                    if (videoFile.AudioStreamDuration > RefTime.ONESECOND &&
                        srcLength > 0 && Math.Abs(videoFile.AudioStreamDuration - srcLength) < RefTime.ONESECOND)
                    {
                        sourceOffset += (videoFile.AudioStreamDuration - srcLength);
                        mediaTime.StopTime += videoFile.AudioStreamDuration - srcLength;
                        timelineTime.StopTime += videoFile.AudioStreamDuration - srcLength;
                    }
                }
                if (mediaInfo != null && mediaInfo.MediaType == MediaTypes.Audio)
                {
                    AudioFile audioFile = mediaInfo as AudioFile;
                    if (audioFile.AudioStreamDuration > RefTime.ONESECOND &&
                        srcLength > 0 && Math.Abs(audioFile.AudioStreamDuration - srcLength) < RefTime.ONESECOND)
                    {
                        sourceOffset += (audioFile.AudioStreamDuration - srcLength);
                        mediaTime.StopTime += audioFile.AudioStreamDuration - srcLength;
                        timelineTime.StopTime += audioFile.AudioStreamDuration - srcLength;
                    }
                }
                // If the previous resolved source now ends after this one starts, time is
                // negative: previous stop 10.3 s and this start 10.0 s gives -0.3 s, taken off
                // both its timeline and media stops.
                if (prevSource != null && mediaInfo != null &&
                    prevSource.TimelineTime.StopTime > timelineTime.StartTime)
                {
                    long time = timelineTime.StartTime - prevSource.TimelineTime.StopTime;
                    REFERENCE_TIME_SPAN prevTimelineTime = prevSource.TimelineTime;
                    REFERENCE_TIME_SPAN prevMediaTime = prevSource.MediaTime;
                    prevTimelineTime.StopTime += time;
                    prevMediaTime.StopTime += time;
                    prevSource.TimelineTime = prevTimelineTime;
                    prevSource.MediaTime = prevMediaTime;
                }

                // A span straddling the video group's end is cut there and its media stop
                // recomputed from the media start; e.g. start 50, stop 62, group length 60 and
                // media start 5 give stop 60 and media stop 15. Spans starting at or after the end
                // are left alone.
                if (timelineTime.StartTime < videogrouplength && timelineTime.StopTime > videogrouplength)
                {
                    timelineTime.StopTime = videogrouplength;
                    mediaTime.StopTime = timelineTime.StopTime - timelineTime.StartTime + mediaTime.StartTime;
                }

                neSource.TimelineTime = timelineTime;

                if (mediaInfo != null)
                {
                    if (mediaInfo.MediaType == MediaTypes.Video || mediaInfo.MediaType == MediaTypes.Audio)
                    {
                        neSource.MediaTime = mediaTime;
                    }
                }

                int effectCount = neSource.EffectsCount;
                for (int j = 0; j < effectCount; j++)
                {
                    neSource.GetEffect(j).TimelineTime = timelineTime;
                }

                int transitionCount = neSource.TransitionsCount;
                for (int j = 0; j < transitionCount; j++)
                {
                    NETLTransition aTransition = neSource.GetTransition(j);
                    REFERENCE_TIME_SPAN transitionTime = aTransition.TimelineTime;
                    // As in the video pass, transitions move only by the shift from before this
                    // source's own extension.
                    transitionTime.StartTime += traceOffset;
                    transitionTime.StopTime += traceOffset;
                    if (transitionTime.StopTime > timelineTime.StopTime)
                    {
                        transitionTime.StopTime = timelineTime.StopTime;
                    }
                    aTransition.TimelineTime = transitionTime;
                }

                // Sources with no resolvable file never become the previous source for the overlap
                // check.
                if (mediaInfo != null)
                {
                    prevSource = neSource;
                }
            }
        }

        /// <summary>
        /// Splits main video items so that each holds at most one text item. Within a video item,
        /// each text item after the first that starts inside it marks a cut at its start, or else
        /// at its end if it ends inside. All cuts, including those on linked audio, form one undo
        /// step, after which the history is flushed.
        /// </summary>
        internal static void CutVideoItemByText(Timeline timeline)
        {
            timeline.UndoHistory.Start("Undo_Redo_CutVideoItemByText");
            Track videoTrack = timeline.MainVideoTrack;
            Track textTrack = timeline.TextTrack;
            // E.g. video 0..300 with text 0..100, 100..200 and 200..300: the first text is only
            // counted, and the second and third add cuts at 100 and 200.
            List<long> times = new List<long>();
            //找出分割视频轨道的时间点
            foreach (VisualItem vItem in videoTrack.Items)
            {
                long videoStartTime = vItem.StartTime;
                long videoEndTime = vItem.Duration + videoStartTime;
                int count = 0;
                foreach (VisualItem tItem in textTrack.Items)
                {
                    long textStartTime = tItem.StartTime;
                    long textEndTime = tItem.Duration + textStartTime;
                    // Starting inside the video takes priority; the end is checked only for text
                    // that began earlier.
                    if (textStartTime >= videoStartTime && textStartTime < videoEndTime)
                    {
                        count++;
                        if (count > 1)
                        {
                            times.Add(textStartTime);
                        }
                    }
                    else if (textEndTime > videoStartTime && textEndTime < videoEndTime)
                    {
                        count++;
                        if (count > 1)
                        {
                            times.Add(textEndTime);
                        }
                    }
                    // The scan stops at the first text starting after the video's end, so text
                    // items after it in the track are not examined for this video item.
                    if (textStartTime > videoEndTime)
                    {
                        break;
                    }
                }
            }
            foreach (long time in times)
            {
                VisualItem si = null;
                // Finds the video item that strictly contains the time, taking the last such item
                // in track order; a time on an item boundary matches none.
                foreach (VisualItem vItem in videoTrack.Items)
                {
                    long start = vItem.StartTime;
                    long end = vItem.Duration + start;
                    if (time > start && time < end)
                    {
                        si = vItem;
                    }
                }
                // Each search runs over the track's current items, so times still land in the
                // right piece after earlier cuts.
                videoTrack.Cut(si, time); //影像轨道
                //同时分割对应的声音轨道
                SourceItem sourceItem = si as SourceItem;
                if (sourceItem != null && sourceItem.LinkedItem != null)//存在声音轨道
                {
                    // The audio is cut at the same time on whatever track holds it, found with
                    // FindParent.
                    SourceItem audioSourceItem = sourceItem.LinkedItem;
                    Track audioTrack = audioSourceItem.FindParent<Track>();
                    if (audioTrack != null)
                    {
                        audioTrack.Cut(audioSourceItem, time);
                    }
                }
            }
            timeline.UndoHistory.Commit();
            timeline.UndoHistory.Flush();
        }

        /// <summary>
        /// Express mode only. On each audio track, including the one under every video track, an
        /// item's fade-out and the next item's fade-in are merged when the two items touch exactly.
        /// Both are replaced by one cross transition from CreateFadeOutAndFadeInTransition, placed
        /// on the next item's fade-in, starting where the fade-out started and lasting both
        /// lengths; e.g. 15 + 15 frames gives 30.
        /// </summary>
        internal static void FixAudioFadeOutFadeInTransition(Timeline timeline)
        {
            if (timeline != null && timeline.MovieMode == MovieMode.ExpressMode)
            {
                foreach (Track track in timeline.Tracks)
                {
                    AudioTrack audioTrack = null;
                    VideoTrack videoTrack = track as VideoTrack;
                    if (videoTrack != null)
                    {
                        // A video track contributes its attached audio track; other tracks are
                        // used only when they are audio tracks.
                        audioTrack = videoTrack.AudioTrack;
                    }
                    else
                    {
                        audioTrack = track as AudioTrack;
                    }
                    if(audioTrack != null)
                    {
                        foreach (VisualItem item in audioTrack.Items)
                        {
                            SourceItem videoItem = item as SourceItem;
                            if (videoItem != null)
                            {
                                if (videoItem.FadeOutTransition != null)
                                {
                                    SourceItem nextItem = audioTrack.GetNextItem(item) as SourceItem;
                                    if (nextItem != null)
                                    {
                                        if (nextItem.FadeInTransition != null)
                                        {
                                            // The next item must start exactly at this item's end;
                                            // any gap or overlap leaves both fades untouched.
                                            if (nextItem.StartTime == (videoItem.StartTime + videoItem.Duration))
                                            {
                                                TransitionItem transitionItem = CreateFadeOutAndFadeInTransition(nextItem.FrameRate);
                                                transitionItem.TransitionType = TransitionType.Cross;
                                                // The merged transition's start is that of the
                                                // fade-out, so it begins before the next item.
                                                transitionItem.StartTime = videoItem.FadeOutTransition.StartTime;
                                                transitionItem.Duration = videoItem.FadeOutTransition.Duration + nextItem.FadeInTransition.Duration;
                                                videoItem.FadeOutTransition = null;
                                                nextItem.FadeInTransition = transitionItem;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Express mode with a theme item only. Each MovieWizard item on the music track is placed
        /// against the main video track according to whether it is first, last or in between, then
        /// trimmed at its end. It reads the first and last items of the main video track, so that
        /// track must hold items when theme music exists.
        /// </summary>
        internal static void FixMusicItemOfMovieTheme(Timeline timeline)
        {
            if (timeline != null && timeline.MovieMode == MovieMode.ExpressMode && timeline.HasMovieThemeItem)
            {
                //查找有没有MusicItemOfMovieTheme
                AudioTrack audioTrack = timeline.MusicTrack;
                if (audioTrack != null)
                {
                    //先找有没有MusicItemOfMovieTheme
                    int iCount = audioTrack.Items.Count;
                    for (int i = 0; i < iCount; i++)
                    {
                        if (audioTrack.Items[i].GroupType == ItemGroupType.MovieWizard)
                        {
                            //第一个为MusicItemOfMovieTheme
                            if (0 == i)
                            {
                                // First position: starts with the first video item, and is trimmed
                                // by video minus music duration only when that video is a theme
                                // item; e.g. 300 and 250 give 50, otherwise 0.
                                VisualItem videoItem = timeline.MainVideoTrack.Items[0];
                                long trim = 0;
                                if (videoItem.GroupType == ItemGroupType.MovieWizard)
                                {
                                    trim = videoItem.Duration - audioTrack.Items[0].Duration;
                                }
                                audioTrack.Items[0].StartTime = videoItem.StartTime;
                                audioTrack.Items[0].Trim(false, trim);
                            }
                            //最后一个为MusicItemOfMovieTheme
                            else if (iCount - 1 == i)
                            {
                                long timelineAudioTrackDuration = timeline.MainVideoTrack.Duration - audioTrack.Duration;
                                //最后有主题的情况下，MusicItemOfMovieTheme的Start Time决定于最后一个视频是否有主体
                                VisualItem videoItem = timeline.MainVideoTrack.Items[timeline.MainVideoTrack.Items.Count - 1];
                                // Last position: starts with the last video item if that one is a
                                // theme item, otherwise right after the first video item.
                                if(videoItem.GroupType == ItemGroupType.MovieWizard)
                                {
                                    audioTrack.Items[i].StartTime = videoItem.StartTime;
                                }
                                //最后没有主题的情况下，MusicItemOfMovieTheme的Start Time在第一个视频后边
                                else
                                {
                                    VisualItem item = timeline.MainVideoTrack.Items[0];
                                    audioTrack.Items[i].StartTime = item.StartTime + item.Duration;
                                }
                                // Trimmed by main track duration minus this item's end; e.g.
                                // duration 1000, start 900 and length 200 give -100.
                                timelineAudioTrackDuration = timeline.MainVideoTrack.Duration - audioTrack.Items[i].StartTime - audioTrack.Items[i].Duration;
                                audioTrack.Items[i].Trim(false, timelineAudioTrackDuration); 
                            }
                            else
                            {
                                VisualItem videoItem = timeline.MainVideoTrack.Items[0];
                                // Middle position: computed from the item's length before it is
                                // moved, then it starts at the first video item's end; e.g. first
                                // video 0..200, last video starting at 800 and length 500 give 800
                                // - 200 - 500 = 100.
                                long timelineAudioTrackDuration = timeline.MainVideoTrack.Items[timeline.MainVideoTrack.Items.Count - 1].StartTime - videoItem.StartTime - videoItem.Duration - audioTrack.Items[i].Duration;
                                audioTrack.Items[i].StartTime = videoItem.StartTime + videoItem.Duration;
                                audioTrack.Items[i].Trim(false, timelineAudioTrackDuration);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies only when LicenseHelper reports the Essential variant. Disallowed transitions on
        /// main video and text items are replaced by transitions built from crossfade1Guid with the
        /// same start, duration, frame rate and type, and disallowed custom effects are removed.
        /// Text items whose own effect is disallowed are swapped for a new item built from
        /// animatedText1Guid; items already using those two GUIDs are kept.
        /// </summary>
        internal static void CheckEssentialLicense(Timeline timeline)
        {
            if (timeline != null && LicenseHelper.GetApplicationVariant() == EllemexApplicationVariant.Essential)
            {
                bool isModified = false;

                // 不能使用淡入淡出特效
                // Use Crosstype2
                Guid crossfade1Guid = new Guid("D0599811-F6CA-4e9b-8D26-02A3C35C9559");
                Guid animatedText1Guid = new Guid("481C4A28-9147-4bbd-BCE9-472B2BD4714D");

                // Chec videoTrack
                foreach (VisualItem item in timeline.MainVideoTrack.Items)
                {
                    SourceItem si = item as SourceItem;
                    if (si != null)
                    {
                        if (si.FadeInTransition != null)
                        {
                            IEffectAsset asset = si.FadeInTransition.EffectAsset;
                            // Permission is decided by EffectGuids from the asset's NeeGuid
                            // together with the transition's own asset type.
                            if (asset != null && !EffectGuids.IsEssentialLicenseAllowed(asset.NeeGuid, (MediaTypes)si.FadeInTransition.AssetType))
                            {
                                if (asset.NeeGuid != crossfade1Guid)
                                {
                                    // Fade-in replacements keep CrossItem as well; the fade-out
                                    // replacement below doesn't copy it.
                                    TransitionItem transitionItem = new TransitionItem(LibraryHelper.GetEffectAssetId(crossfade1Guid, -1), si.FadeInTransition.StartTime, si.FadeInTransition.Duration, si.FadeInTransition.FrameRate);
                                    transitionItem.TransitionType = si.FadeInTransition.TransitionType;
                                    transitionItem.CrossItem = si.FadeInTransition.CrossItem;
                                    si.FadeInTransition = transitionItem;
                                    isModified = true;
                                }
                            }
                        }

                        if (si.FadeOutTransition != null)
                        {
                            IEffectAsset asset = si.FadeOutTransition.EffectAsset;
                            if (asset != null && !EffectGuids.IsEssentialLicenseAllowed(asset.NeeGuid, (MediaTypes)si.FadeOutTransition.AssetType))
                            {
                                if (asset.NeeGuid != crossfade1Guid)
                                {
                                    TransitionItem transitionItem = new TransitionItem(LibraryHelper.GetEffectAssetId(crossfade1Guid, -1), si.FadeOutTransition.StartTime, si.FadeOutTransition.Duration, si.FadeOutTransition.FrameRate);
                                    transitionItem.TransitionType = si.FadeOutTransition.TransitionType;
                                    si.FadeOutTransition = transitionItem;
                                    isModified = true;
                                }
                            }
                        }

                        if (si.CustomEffects != null)
                        {
                            // Walks backward so RemoveAt never moves an unchecked effect into an
                            // index already passed.
                            for (int i = si.CustomEffects.Count - 1; i >= 0; i--)
                            {
                                IEffectAsset asset = si.CustomEffects[i].EffectAsset;
                                if (asset != null && !EffectGuids.IsEssentialLicenseAllowed(asset.NeeGuid, (MediaTypes)si.CustomEffects[i].AssetType))
                                {
                                    si.CustomEffects.RemoveAt(i);
                                    isModified = true;
                                }
                            }
                        }
                    }
                }

                // Check TextTrack
                var items1 = timeline.TextTrack.Items;
                // Indexed loop, since items are removed and inserted on this track while it runs.
                for(int it = 0; it < items1.Count; it++) 
                { 
                    TextItem textItem = items1[it] as TextItem;
                    if (textItem != null)
                    {
                        if (textItem.FadeInTransition != null)
                        {
                            //Overwrite to Pip的goldenmovie，因为6.0里textitem的fade In效果是crosstype2，所以不参与替换，以防止文字闪动
                            if (textItem.FadeInTransition.TransitionType == TransitionType.Cross)
                            {
                                // Cleared without any licence check, whatever its effect.
                                textItem.FadeInTransition = null;
                                isModified = true;
                            }
                            else
                            {
                                IEffectAsset asset = textItem.FadeInTransition.EffectAsset;
                                if (asset != null && !EffectGuids.IsEssentialLicenseAllowed(asset.NeeGuid, (MediaTypes)textItem.FadeInTransition.AssetType))
                                {
                                    if (asset.NeeGuid != crossfade1Guid)
                                    {
                                        TransitionItem transitionItem = new TransitionItem(LibraryHelper.GetEffectAssetId(crossfade1Guid, -1), textItem.FadeInTransition.StartTime, textItem.FadeInTransition.Duration, textItem.FadeInTransition.FrameRate);
                                        transitionItem.TransitionType = textItem.FadeInTransition.TransitionType;
                                        textItem.FadeInTransition = transitionItem;
                                        isModified = true;
                                    }
                                }
                            }
                        }

                        if (textItem.FadeOutTransition != null)
                        {
                            IEffectAsset asset = textItem.FadeOutTransition.EffectAsset;
                            if (asset != null && !EffectGuids.IsEssentialLicenseAllowed(asset.NeeGuid, (MediaTypes)textItem.FadeOutTransition.AssetType))
                            {
                                if (asset.NeeGuid != crossfade1Guid)
                                {
                                    TransitionItem transitionItem = new TransitionItem(LibraryHelper.GetEffectAssetId(crossfade1Guid, -1), textItem.FadeOutTransition.StartTime, textItem.FadeOutTransition.Duration, textItem.FadeOutTransition.FrameRate);
                                    transitionItem.TransitionType = textItem.FadeOutTransition.TransitionType;
                                    textItem.FadeOutTransition = transitionItem;
                                    isModified = true;
                                }
                            }
                        }

                        if (textItem.CustomEffects != null)
                        {
                            for (int i = textItem.CustomEffects.Count - 1; i >= 0; i--)
                            {
                                IEffectAsset asset = textItem.CustomEffects[i].EffectAsset;
                                if (asset != null && !EffectGuids.IsEssentialLicenseAllowed(asset.NeeGuid, (MediaTypes)textItem.CustomEffects[i].AssetType))
                                {
                                    textItem.CustomEffects.RemoveAt(i);
                                    isModified = true;
                                }
                            }
                        }

                        IEffectAsset textAsset = textItem.EffectAsset;
                        if (textAsset != null && !EffectGuids.IsEssentialLicenseAllowed(textAsset.NeeGuid, (MediaTypes)textItem.AssetType))
                        {
                            if (textAsset.NeeGuid != animatedText1Guid)
                            {
                                // The replacement keeps the old item's timing, frame rate,
                                // transitions and effects. Only the text value is carried over,
                                // from the first FXPropertyText of the old item into the first one
                                // of the new item after insertion.
                                TextItem newItem = new TextItem(LibraryHelper.GetEffectAssetId(animatedText1Guid, -1), animatedText1Guid, textItem.StartTime, textItem.Duration, textItem.FrameRate);
                                newItem.FadeInTransition = textItem.FadeInTransition;
                                newItem.FadeOutTransition = textItem.FadeOutTransition;

                                FXPropertyText fxText = null;
                                foreach (FXProperty property in textItem.TextEffectProperty.Properties)
                                {
                                    if (property is FXPropertyText)
                                    {
                                        fxText = property as FXPropertyText;
                                        break;
                                    }
                                }

                                newItem.CopyEffectsFrom(textItem, false);
                                // The old item is removed before the new one goes in at the same
                                // times, both in Overwrite mode.
                                timeline.TextTrack.Remove(textItem, TrackOperateMode.Overwrite, true);
                                timeline.TextTrack.Insert(newItem, TrackOperateMode.Overwrite);

                                foreach (FXProperty property in newItem.TextEffectProperty.Properties)
                                {
                                    if (property is FXPropertyText && fxText != null)
                                    {
                                        property.SyncValueFrom(fxText);
                                        break;
                                    }
                                }
                                isModified = true;
                            }
                        }
                    }
                }

                // Assigned from isModified rather than set only when true.
                timeline.IsModified = isModified;
            }
        }

        /// <summary>
        /// 覆盖效果的实现
        /// </summary>
        /// <param name="item"></param>
        public static void Overwrite(EffectItem item)
        {
            // Only when the speed property, the entry at index 1 of the effect's properties, has
            // FillMode Morph does the clip owning the effect overwrite the following items on its
            // video track.
            if (item != null)
            {
                var speedProperty = item.EffectProperty.Properties[1] as FXPropertySpeed;
                if (speedProperty.FillMode == TrackOperateMode.Morph)
                {
                    SourceItem sourceItem = item.Parent as SourceItem;
                    if (sourceItem != null)
                    {
                        // Nothing happens unless the clip sits on a VideoTrack.
                        VideoTrack videoTrack = sourceItem.FindParent<Track>() as VideoTrack;
                        if (videoTrack != null)
                        {
                            SourceItem nextItem = videoTrack.GetNextItem(sourceItem) as SourceItem;
                            OverwriteItemInternal(videoTrack, sourceItem, nextItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether a Morph-fill clip reaches a PiP item, and item must be non-null. It
        /// walks the following items on the video track while they start at or before the clip's
        /// end, returning true at the first PiP one; e.g. a clip at 0..100 with a PiP starting at
        /// 100 gives true, one at 101 false.
        /// </summary>
        public static bool IsOverwriteToPip(EffectItem item)
        {       
            var speedProperty = item.EffectProperty.Properties[1] as FXPropertySpeed;
            if (speedProperty.FillMode == TrackOperateMode.Morph)
            {
                SourceItem sourceItem = item.Parent as SourceItem;
                if (sourceItem != null)
                {
                    VideoTrack videoTrack = sourceItem.FindParent<Track>() as VideoTrack;
                    if (videoTrack != null)
                    {
                        SourceItem nextItem = videoTrack.GetNextItem(sourceItem) as SourceItem;
                        while (nextItem != null)
                        {
                            if (nextItem.GroupType == ItemGroupType.PiP && sourceItem.StartTime + sourceItem.Duration >= nextItem.StartTime)
                            {
                                return true;
                            }

                            // Stops once an item starts after the clip's end; until then each next
                            // item is fetched with GetNextItem.
                            if (nextItem.StartTime > sourceItem.StartTime + sourceItem.Duration)
                            {
                                break;
                            }
                            nextItem = videoTrack.GetNextItem(nextItem) as SourceItem;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Repeatedly removes following non-PiP items that end at or before curItem's end, then
        /// trims the head of the next one that starts at or before that end; a PiP item or null
        /// stops it. E.g. cur 0..100: next 50..80 is removed, then next 90..150 is trimmed by 10,
        /// and an item starting exactly at 100 gets a trim of 0.
        /// </summary>
        private static void OverwriteItemInternal(VideoTrack videoTrack, SourceItem curItem, SourceItem nextItem)
        {
            if (nextItem != null && nextItem.GroupType != ItemGroupType.PiP)
            {
                if (nextItem.StartTime + nextItem.Duration <= curItem.StartTime + curItem.Duration) //覆盖完全，就移除
                {
                    videoTrack.Remove(nextItem, TrackOperateMode.Overwrite, true);
                    // The next item is re-read after removal and handled by recursion, one level
                    // per removed item.
                    nextItem = videoTrack.GetNextItem(curItem) as SourceItem;
                    OverwriteItemInternal(videoTrack, curItem, nextItem);
                }
                else if (nextItem.StartTime <= curItem.StartTime + curItem.Duration)  //是trim覆盖
                {
                    nextItem.Trim(true, curItem.StartTime + curItem.Duration - nextItem.StartTime);
                }
            }
        }
    }
}
