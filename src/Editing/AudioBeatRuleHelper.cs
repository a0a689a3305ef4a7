/*
 * Snaps visual items being inserted onto a track to the beat markers of nearby audio, then re-fits
 * their transitions. GetAudioItemsWithBeats gathers the audio items whose markers count.
 * RebuildItemsBySnapToBeatMarker asks one of two range queries which beat-bounded span each
 * inserted item should fill, then trims, stretches or clones the item so it ends on that span.
 * ApplyRandomTransitions or ReadjustTransition then give the resulting sequence fade-in, cross and
 * fade-out transitions through ApplyTransition. BeatDetectionReadjust re-runs the snapping for the
 * track tied to an audio item and re-fits transitions on the result.
 */
using SelleVan.AssetsManager;
using SelleVan.Common;
using SelleVan.Editing;
using System;
using System.Collections.Generic;
using SelleVan.Assets.Interface;

namespace SelleVan.Editing
{
    /// <summary>
    /// Has no fields, so every method works only on the objects passed in or reached through them.
    /// </summary>
    public static class AudioBeatRuleHelper
    {
        /// <summary>
        /// includes audioItems that have beat markers(is enabled) and in the range[startFrameTime, endFrameTime]
        /// </summary>
        public static List<AudioItem> GetAudioItemsWithBeats(Timeline timeline,Track targetTrack, long startFrameTime, long endFrameTime)
		{
            // Only the item's end is tested against the window, inclusive at both sides: an item
            // from 0 to 500 is kept for a window of 400 to 600 even though it starts before 400.
            // An item qualifies when it has any beat marker at all, enabled or not; disabled
            // markers are filtered out later by the range queries. A null target track yields an
            // empty list.
            List<AudioItem> ret = new List<AudioItem>();
            if (targetTrack == null)
                return ret;

            var videoTrack = targetTrack as VideoTrack;
            if (timeline.MainVideoTrack == videoTrack)
            {
                // Stays true until one item on the main track's own audio qualifies, so the music
                // track is searched only as a fallback when no attached audio item qualifies.
                bool isNeedFindMusicAudio = true;
                //find if have audios items insert VideoTrack.audioTrack                
                AudioTrack autioTrack = videoTrack.AudioTrack;
                if (autioTrack != null && autioTrack.Duration > 0)
                {
                    foreach (var audioItem in autioTrack.ReadOnlyItems)
                    {
                        long end = audioItem.StartTime + audioItem.Duration;

                        if (end >= startFrameTime && end <= endFrameTime)
                        {
                            // Items that are not AudioItem are skipped even when they end inside
                            // the window.
                            AudioItem audio = audioItem as AudioItem;
                            if (audio != null && audio.BeatMarkerManager.ReadOnlyMarkers.Count > 0)
                            {
                                ret.Add(audio);
                                isNeedFindMusicAudio = false;
                            }
                        }
                    }
                }

                //find audios items insert Timeline.MusicTrack
                if (isNeedFindMusicAudio)
                {
                    // Fallback search: the same end-in-window and has-markers test, applied to the
                    // timeline's music track.
                    autioTrack = timeline.MusicTrack;
                    if (autioTrack != null && autioTrack.Duration > 0)
                    {
                        foreach (var audioItem in autioTrack.ReadOnlyItems)
                        {
                            long end = audioItem.StartTime + audioItem.Duration;

                            if (end >= startFrameTime && end <= endFrameTime)
                            {
                                AudioItem audio = audioItem as AudioItem;
                                if (audio != null && audio.BeatMarkerManager.ReadOnlyMarkers.Count > 0)
                                {
                                    ret.Add(audio);
                                }
                            }
                        }
                    }
                }
            }
            else if (videoTrack != null)
            {
                // the targetTrack is VideoTrackPip,    videoTrack == null->targetTrack is not VideoTrackPip
				if (videoTrack.AudioTrack != null && videoTrack.AudioTrack.Duration > 0)
				{
					// A video track other than the main one only ever uses its own attached audio;
					// the music track is not a fallback here.
					AudioTrack autioTrack = videoTrack.AudioTrack;
					foreach (var audioItem in autioTrack.ReadOnlyItems)
					{
                        long end = audioItem.StartTime + audioItem.Duration;
 
                        if (end >= startFrameTime && end <= endFrameTime)
                        {
                            AudioItem audio = audioItem as AudioItem;
                            if (audio != null && audio.BeatMarkerManager.ReadOnlyMarkers.Count > 0)
                            {
                                ret.Add(audio);
                            }
                        }
					}
				}
            }
            return ret;
	    }

        /// <summary>
        /// Used when cloneVideo is true. Returns the first beat span the item touches, walking
        /// overlapping audio items in list order and their enabled markers by position. Spans are
        /// in absolute time: audio start to first marker, each pair of consecutive markers, and
        /// last marker to audio end. An item hits a span when it starts at or before the span's
        /// start and runs past it, or starts strictly inside it. Returns (0,0), which the caller
        /// reads as no snap, when nothing overlaps or no span is hit.
        /// </summary>
        private static Tuple<long, long> QueryBeatMarkerRange(long startInsertFrameTime, VisualItem item, List<AudioItem> audioItemsWithBeats)
        {
            // Item times are relative to the insertion point, so they are shifted into timeline
            // time before being compared with audio positions.
            long sItemStart = startInsertFrameTime + item.StartTime;
            long duration = item.Duration;
            foreach (var audioItem in audioItemsWithBeats)
            {
                long audioItemStart = audioItem.StartTime;

                // Half-open overlap test: an audio item that ends exactly where the item starts is
                // ignored.
                if (audioItemStart < sItemStart + duration && audioItemStart + audioItem.Duration > sItemStart)
                {
                    // the list is in order of the sequence of beat markers. ex. 1 3 5 ... 99
                    List<Marker> markers = new List<Marker>();
                    foreach (Marker m in audioItem.BeatMarkerManager.ReadOnlyMarkers)
                    {
                        if (m.IsEnabled)
                            markers.Add(m);
                    }
                    // Ascending by Position; List.Sort is unstable, so markers at equal positions
                    // keep no guaranteed order.
                    markers.Sort((Marker item1, Marker item2) => { return item1.Position > item2.Position ? 1 : (item1.Position < item2.Position ? -1 : 0); });
                    for (int i = 0; i < markers.Count; i++)
                    {
                        Marker m1 = markers[i];
                        Marker m2 = null;
                        if (i > 0)
                        {
                            m2 = markers[i-1];
                        }
                        long rangeStart = 0;
                        long rangeEnd = 0;
                        if (i == 0)
                        {
                            long aMarkerStart = m1.Position + audioItemStart;
                            // With a single enabled marker only one span is tried: marker to audio
                            // end when the item starts at or after the marker, otherwise audio
                            // start to marker.
                            if (markers.Count == 1 && sItemStart >= aMarkerStart)
                            {
                                rangeStart = aMarkerStart;
                                rangeEnd = audioItem.Duration + audioItemStart;
                            }
                            else
                            {
                                rangeStart = audioItemStart;
                                rangeEnd = aMarkerStart;
                            }
                        }
                        else if (i == markers.Count - 1)
                        {
                            // For the last marker, the span from the previous marker to this one
                            // is tested first and returned on a hit. Only when it misses does the
                            // tail span, from this marker to the audio end, go through the common
                            // test below.
                            long aBMarkerStart = m2.Position + audioItemStart;
                            long thisAMarkerStart = m1.Position + audioItemStart;
                            if ( (sItemStart <= aBMarkerStart && sItemStart + duration > aBMarkerStart)
                                || (sItemStart > aBMarkerStart && sItemStart < thisAMarkerStart))
                            {
                                return new Tuple<long, long>(aBMarkerStart, thisAMarkerStart);
                            }
                            else
                            {
                                rangeStart = thisAMarkerStart;
                                rangeEnd = audioItem.Duration + audioItemStart;
                            }
                        }
                        else
                        {
                            rangeStart = m2.Position + audioItemStart;
                            rangeEnd = m1.Position + audioItemStart;
                        }

                        // Example: audio at 100 with enabled markers at positions 100, 400 and 700
                        // gives spans 100-200, 200-500, 500-800 and 800-end. An item starting at
                        // 350 misses the first span and returns 200-500.
                        if ((sItemStart <= rangeStart && sItemStart + duration > rangeStart)
                            || (sItemStart > rangeStart && sItemStart < rangeEnd))
                        {
                            return new Tuple<long, long>(rangeStart, rangeEnd);
                        }
                    }
                }
            }

            return new Tuple<long, long>(0, 0);
        }

        /// <summary>
        /// Used when cloneVideo is false. It snaps both ends to the nearest boundary instead of
        /// taking the first span touched. For each overlapping audio item it lists boundary points:
        /// audio start, each enabled marker, audio end. It keeps the point closest to the item's
        /// start and the point closest to its end, with minimums carried across all overlapping
        /// audio items. Strict comparisons make ties keep the earlier point. Returns (0,0) when no
        /// audio overlaps.
        /// </summary>
        private static Tuple<long, long> QueryBeatMarkerRangeEx(long startInsertFrameTime, VisualItem item, List<AudioItem> audioItemsWithBeats)
        {
            long sItemStart = startInsertFrameTime + item.StartTime;
            long duration = item.Duration;
            long sItemEnd = sItemStart + duration;
            // Minimums start at long.MaxValue so the first point examined always wins.
            long nMinStartOffset = long.MaxValue;
            long nMinEndOffset = long.MaxValue;
            long artStart = 0;
            long artEnd = 0;
            int nStart = 0;
            int nEnd = 0;
            foreach (var audioItem in audioItemsWithBeats)
            {
                long audioItemStart = audioItem.StartTime;
                if (audioItemStart < sItemEnd && audioItemStart + audioItem.Duration > sItemStart)       // overlaps
                {
                    // 按照节拍顺序排序
                    List<Marker> markers = new List<Marker>();
                    foreach (Marker m in audioItem.BeatMarkerManager.ReadOnlyMarkers)
                    {
                        if (m.IsEnabled)
                            markers.Add(m);
                    }
                    markers.Sort((Marker item1, Marker item2) => { return item1.Position > item2.Position ? 1 : (item1.Position < item2.Position ? -1 : 0); });
                    List<long> rangePoints = new List<long>();
                    // Even with no enabled markers the list holds the audio start and end, so the
                    // item can still snap to the whole audio item.
                    rangePoints.Add(audioItemStart);
                    for (int i = 0; i < markers.Count; i++)
                    {
                        Marker m = markers[i];
                        long markerStart = m.Position + audioItemStart;
                        rangePoints.Add(markerStart);
                    }
                    rangePoints.Add(audioItemStart + audioItem.Duration);

                    for (int i = 0; i < rangePoints.Count; i++)
                    {
                        // Example: audio 0-1000 with markers at 300 and 600 gives points 0, 300,
                        // 600 and 1000. An item at 280-330 has 300 nearest to both its start (20
                        // away) and its end (30 away).
                        long ofsetStart = Math.Abs(sItemStart - rangePoints[i]);
                        if (ofsetStart < nMinStartOffset)
                        {
                            nMinStartOffset = ofsetStart;
                            artStart = rangePoints[i];
                            nStart = i;
                        }
                        long ofsetEnd = Math.Abs(sItemEnd - rangePoints[i]);
                        if (ofsetEnd < nMinEndOffset)
                        {
                            nMinEndOffset = ofsetEnd;
                            artEnd = rangePoints[i];
                            nEnd = i;
                        }
                    }
                    // When both ends land on the same point the span would be empty. The end then
                    // moves to the next point, or, at the last point, the start moves to the
                    // previous one; in the example above the result becomes 300-600.
                    if (nEnd == nStart)
                    {
                        if (nEnd != rangePoints.Count - 1)
                        {
                            nEnd += 1;
                            artEnd = rangePoints[nEnd];
                        }
                        else if (nStart != 0)
                        {
                            nStart -= 1;
                            artStart = rangePoints[nStart];
                        }
                    }
                }
            }

            return new Tuple<long, long>(artStart, artEnd);
        }

        /// <param name="startInsertFrameTime">TimelineTrack.Insert的startFrameTime</param>
        /// <param name="fitItems">处理后onSnapping的参数</param>
        /// <param name="cloneVideo">是否克隆Video</param>
        /// <returns>Track.Insert的addItems</returns>
        public static List<VisualItem> RebuildItemsBySnapToBeatMarker(long startInsertFrameTime, List<VisualItem> addItems, List<AudioItem> audioItemsWithBeats, out bool hasAdjustedDuration, out IList<VisualItem> fitItems, bool cloneVideo = true)
        {
            // Walks addItems in order and makes each item end where its beat span ends, returning
            // the items to insert, clones included. fitItems collects the items whose length now
            // follows a span. Items with no span are returned but left out of fitItems, and so are
            // items of other kinds that would need extending. addItems entries are changed in
            // place: each item's StartTime and length change, and later entries are shifted by
            // each length change.
            List<VisualItem> retItems = new List<VisualItem>();
            hasAdjustedDuration = false;
            fitItems = new List<VisualItem>();
            for (int i = 0; i < addItems.Count; i++)
            {
                VisualItem it = addItems[i];
                // When not cloning, each item after the first is first placed right after the
                // previous one, so shifts made for earlier items carry through the whole sequence.
                if (!cloneVideo && i > 0)
                {
                    it.StartTime = addItems[i - 1].StartTime + addItems[i - 1].Duration;
                }
                // Absolute end of the item in timeline time, for comparison with the span end
                // returned by the range query.
                long originItemEndTime = it.StartTime + startInsertFrameTime + it.Duration;
                Tuple<long, long> range; // FrameRange区间
                if (cloneVideo)
                {
                    range = QueryBeatMarkerRange(startInsertFrameTime, it, audioItemsWithBeats);
                }
                else
                {
                    range = QueryBeatMarkerRangeEx(startInsertFrameTime, it, audioItemsWithBeats);
                }

                // Equal bounds, including the (0,0) no-hit result, leave the item untouched.
                if (range.Item1 == range.Item2)
                {
                    retItems.Add(it);
                }
                else if (range.Item2 < originItemEndTime)
                {
                    // The span ends before the item, so offset is negative: the item's end is
                    // trimmed by it and every later item moves earlier by the same amount.
                    // Example: an item ending at 500 with span end 450 gives -50.
                    long offset = range.Item2 - originItemEndTime;
                    it.Trim(false, offset, false, 0);
                    for (int j = i + 1; j < addItems.Count; j++)
                    {
                         addItems[j].StartTime += offset;
                    }
                    retItems.Add(it);
                    fitItems.Add(it);
                }
                else if (range.Item2 > originItemEndTime)
                {
                    // The span ends after the item; how the gap is filled depends on the item
                    // kind.
                    hasAdjustedDuration = true;
                    long offset = range.Item2 - originItemEndTime;
                    if (it is VideoItem)
                    {
                        if (!cloneVideo)
                        {
                            // Without cloning, a video can only grow up to its RightOffset. The
                            // smaller value is used both for the trim and for shifting later
                            // items, so the item may still end before the span.
                            long rightOffset = it.RightOffset;
                            if (rightOffset < offset)
                                offset = rightOffset;
                            it.Trim(false, offset, false, 0);

                            retItems.Add(it);
                            fitItems.Add(it);
                            for (int j = i + 1; j < addItems.Count; j++)
                            {
                                addItems[j].StartTime += offset;
                            }

                        }
                        else
                        {
                            retItems.Add(it);
                            fitItems.Add(it);
                            // Clones are laid end to end after the item in relative time. Example:
                            // Duration 100 and offset 250 give two full clones and a remainder of
                            // 50. The last clone is trimmed with 50 - 100 = -50 to cover that
                            // remainder.
                            long cloneStartTime = it.StartTime + it.Duration;
                            long originDuration = it.Duration;
                            // A zero Duration would throw DivideByZeroException here.
                            long cloneCount = offset / originDuration;
                            long rightOffset = offset - cloneCount * originDuration;
                            for (int j = 0; j < cloneCount; j++)
                            {
                                var itClone = it.Clone() as VisualItem;
                                itClone.StartTime = cloneStartTime;
                                retItems.Add(itClone);
                                fitItems.Add(itClone);
                                cloneStartTime += itClone.Duration;
                            }
                            if (rightOffset > 0)
                            {
                                var retclone = it.Clone() as VisualItem;
                                retclone.Trim(false, rightOffset - originDuration, false, 0);
                                retclone.StartTime = cloneStartTime;
                                retItems.Add(retclone);
                                fitItems.Add(retclone);
                            }
                            // Later items move by the full offset, which equals the total length
                            // of the clones added.
                            for (int j = i + 1; j < addItems.Count; j++)
                            {
                                addItems[j].StartTime += offset;
                            }

                        }
                    }
                    else if (it is ImageItem || it is TextItem) // note: TextItem 0 length,need check
                    {
                        // Images and text are stretched by the offset instead of cloned.
                        it.Trim(false, offset, false, 0);
                        retItems.Add(it);
                        fitItems.Add(it);

                        for (int j = i + 1; j < addItems.Count; j++)
                        {
                            addItems[j].StartTime += offset;
                        }
                    }
                    else
                    {
                        // Any other kind keeps its length and is not reported in fitItems.
                        retItems.Add(it);
                    }
                }
                else
                {
                    // The item already ends exactly at the span end.
                    retItems.Add(it);
                    fitItems.Add(it);
                }
            }

            return retItems;
        }

        /// <summary>
        /// Fits a transition of the given type to sItem within the limits that
        /// TransitionItem.QueryLimitedTime reports. When an existing transition is passed, it is
        /// reused instead of transItem, and only its type, start and duration are reset. FadeIn and
        /// FadeOut do nothing when the limit query returns false. FadeOut and Cross do nothing when
        /// the fitted duration is not positive. With useTranstion false, only an existing
        /// transition is re-fitted; without one, the call returns at once.
        /// </summary>
        private static void ApplyTransition(SourceItem sItem, SourceItem preItem, TransitionType type, TransitionItem transItem, 
            TransitionItem existTransItem, bool ignoreExistTransTime = false, bool useTranstion = true)
        {
            
            if (!useTranstion)
            {
                if (existTransItem == null)
                    return;
            }
            
            switch (type)
            {
                case TransitionType.FadeIn:
                    {
                        long left = 0;
                        long right = 0;
                        if (TransitionItem.QueryLimitedTime(ref left, ref right, sItem, TransitionType.FadeIn, true, ignoreExistTransTime))
                        {
                            if (existTransItem != null)
                                transItem = existTransItem;
                            transItem.TransitionType = TransitionType.FadeIn;
                            transItem.StartTime = left;
                            // When an existing transition is reused, its own duration is the one
                            // clamped. A transition covering the whole item is halved: a 60-frame
                            // item with a 60-frame transition and room 0-100 ends up with 30.
                            transItem.Duration = Math.Min(transItem.Duration, right - left);
                            if (transItem.Duration == sItem.Duration)
                                transItem.Duration = transItem.Duration / 2;
                            sItem.FadeInTransition = transItem;
                        }
                    }
                    break;
                case TransitionType.FadeOut:
                    {
                        long left = 0;
                        long right = 0;

                        // FadeOut always passes false here, whatever ignoreExistTransTime says.
                        if (TransitionItem.QueryLimitedTime(ref left, ref right, sItem, TransitionType.FadeOut, true, false))
                        {
                            // Clamped using the new transItem's duration, before any existing
                            // transition replaces it.
                            long newTransDuration = Math.Min(transItem.Duration, right - left);
                            if (newTransDuration > 0)
                            {
                                if (existTransItem != null)
                                    transItem = existTransItem;
                                transItem.TransitionType = TransitionType.FadeOut;
                                // Placed to end at the item's end but never before the left limit:
                                // an item at 0-200 with duration 50 and left limit 0 gets start
                                // 150.
                                transItem.StartTime = Math.Max(left, sItem.StartTime + sItem.Duration - newTransDuration);
                                transItem.Duration = newTransDuration;
                                sItem.FadeOutTransition = transItem;
                            }
                        }
                    }
                    break;
                case TransitionType.Cross:

                    long left1 = 0;
                    long right1 = 0;
                    long left2 = 0;
                    long right2 = 0;
                    // Limits on each side of the cut are queried separately; the shorter span caps
                    // the cross length together with the new transition's duration.
                    TransitionItem.QueryLimitedTime(ref left1, ref right1, sItem, TransitionType.Cross, true, ignoreExistTransTime);
                    TransitionItem.QueryLimitedTime(ref left2, ref right2, sItem, TransitionType.Cross, false, ignoreExistTransTime);

                    long d1 = right1 - left1;
                    long d2 = right2 - left2;
                    long d = Math.Min(Math.Min(d1, d2), transItem.Duration);
                    // An existing fade-in wins; otherwise the previous item's fade-out object is
                    // reused for the cross.
                    if (existTransItem != null)
                        transItem = existTransItem;
                    else if (preItem != null && preItem.FadeOutTransition != null)
                        transItem = preItem.FadeOutTransition;


                    if (d > 0)
                    {
                        transItem.TransitionType = TransitionType.Cross;
                        transItem.Duration = d;
                        // Centered on the cut at sItem.StartTime and clamped to left1: an item
                        // starting at 1000 with d of 40 gets 980. The previous item's fade-out is
                        // cleared because the cross takes its place, and CrossItem points back to
                        // preItem, which may be null.
                        transItem.StartTime = Math.Max(left1, sItem.StartTime - d / 2);
                        if (preItem != null && preItem.FadeOutTransition != null)
                        {
                            preItem.FadeOutTransition = null;
                        }
                        transItem.CrossItem = preItem;
                        sItem.FadeInTransition = transItem;
                    }

                    break;
                default:
                    break;
            }

        }

        public static void ApplyRandomTransitions(List<VisualItem> items, double frameRate)
        {
            // Seeded from the current tick count, so repeated calls pick different random
            // transitions. Only the first and last list entries look outside the list. The first
            // checks whether the track's previous item ends exactly at its start; the last checks
            // whether the track's next item starts exactly at its end. Entries that are not
            // SourceItem are skipped.
            Random random = new Random((int)System.DateTime.Now.Ticks);
            foreach (var it in items)
            {
                SourceItem sItem = it as SourceItem;
                if (sItem != null)
                {
                    TransitionItem transitionItem = TimelineHelper.CreateRandomVideoTransition(random, frameRate);
                    // IndexOf returns the first occurrence, so an item listed twice is handled
                    // with the neighbours of its first position.
                    int index = items.IndexOf(it);
                    bool hasPreItem = false;
                    SourceItem preItem = null;
                    if (index == 0)
                    {
                        var prevSItem = sItem;
                        var t = sItem.FindParent<Track>();
                        if (t != null)
                        {
                            preItem = t.GetPreviousItem(prevSItem) as SourceItem;
                            if (preItem != null)
                            {
                                if (preItem.StartTime + preItem.Duration == sItem.StartTime)
                                    hasPreItem = true;
                            }
                        }
                    }
                    bool hasNextItem = false;
                    SourceItem nextItem = null;
                    if (index == items.Count - 1)
                    {
                        var next = sItem;
                        var t = sItem.FindParent<Track>();
                        if (t != null)
                        {
                            nextItem = t.GetNextItem(next) as SourceItem;
                            if (nextItem != null)
                            {
                                if (nextItem.StartTime == sItem.StartTime + sItem.Duration)
                                    hasNextItem = true;
                            }
                        }
                    }                

                    // Only a first item with no abutting predecessor gets a fade-in. Every other
                    // item gets a cross with its predecessor: the track's previous item at index
                    // 0, else the previous list entry, whatever gap lies between them.
                    if (index == 0 && !hasPreItem)
                    {
                        ApplyTransition(sItem, preItem, TransitionType.FadeIn, transitionItem, null);
                        if (index == items.Count - 1)
                        {
                            // The last item crosses into an abutting next track item, passing that
                            // item's fade-in for reuse, or otherwise gets a fade-out.
                            if (hasNextItem)
                            {
                                var fopTransition = TimelineHelper.CreateRandomVideoTransition(random, frameRate);
                                ApplyTransition(nextItem, sItem, TransitionType.Cross, fopTransition, nextItem.FadeInTransition);
                            }
                            else
                            {
                                var foTransition = TimelineHelper.CreateRandomVideoTransition(random, frameRate);
                                ApplyTransition(sItem, preItem, TransitionType.FadeOut, foTransition, null);
                            }
                        }
                    }
                    else
                    {
                        ApplyTransition(sItem, index == 0 ? preItem : items[index - 1] as SourceItem, TransitionType.Cross, transitionItem, index==0?sItem.FadeInTransition : null);
                        if (index == items.Count - 1)
                        {
                            if (hasNextItem)
                            {
                                var fopTransition = TimelineHelper.CreateRandomVideoTransition(random, frameRate);
                                ApplyTransition(nextItem, sItem, TransitionType.Cross, fopTransition, nextItem.FadeInTransition);
                            }
                            else
                            {
                                var foTransition = TimelineHelper.CreateRandomVideoTransition(random, frameRate);
                                ApplyTransition(sItem, preItem, TransitionType.FadeOut, foTransition, null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 将上次给sourceItem自动添加效果消除，以便打beatmarker重新处理关联
        /// </summary>
        /// <param name="items">目标对比item列表</param>
        public static void ReadjustTransition(List<VisualItem> items)
        {
            if (items == null) return;
            // Differs from ApplyRandomTransitions in three ways. Frame rate and the
            // snapping-transition setting come from EditingSolution. Existing fade-in and fade-out
            // transitions are passed in for reuse, with ignoreExistTransTime set. Gaps between
            // consecutive list items are checked instead of being assumed closed.
            Random random = new Random((int)System.DateTime.Now.Ticks);
            double frameRate = EditingSolution.Manager.CurrentItem.Setting.FrameRate.DoubleValue;
            // When this setting is off, only transitions already present are re-fitted and no new
            // ones are added.
            bool useTranstion = EditingSolution.Configuration.ConfirmDialog.UseTransitionsWhenSnappingClips;
            for (int i = 0; i < items.Count; i++)
            {
                // A random transition is created for every entry, including non-SourceItem entries
                // where it goes unused.
                TransitionItem transitionItem = TimelineHelper.CreateRandomVideoTransition(random, frameRate);
                SourceItem sItem = items[i] as SourceItem;
                if (sItem != null)
                {

                    bool hasPreItem = false;
                    SourceItem preItem = null;
                    if (i == 0)
                    {
                        var prevSItem = sItem;
                        var t = sItem.FindParent<Track>();
                        if (t != null)
                        {
                            preItem = t.GetPreviousItem(prevSItem) as SourceItem;
                            if (preItem != null)
                            {
                                if (preItem.StartTime + preItem.Duration == sItem.StartTime)
                                    hasPreItem = true;
                            }
                        }
                    }
                    bool hasNextItem = false;
                    SourceItem nextItem = null;
                    if (i == items.Count - 1)
                    {
                        var next = sItem;
                        var t = sItem.FindParent<Track>();
                        if (t != null)
                        {
                            nextItem = t.GetNextItem(next) as SourceItem;
                            if (nextItem != null)
                            {
                                 if (nextItem.StartTime == sItem.StartTime + sItem.Duration)
                                    hasNextItem = true;
                            }
                        }
                    }

                    // Fade-in when the item opens a run: it is first in the list without an
                    // abutting track predecessor, or it does not start where the previous list
                    // item ends. Example: items at 0-100 and 150-250 give the second a fade-in,
                    // while 0-100 and 100-200 give it a cross.
                    if (i == 0 && !hasPreItem ||  (i > 0 && items[i - 1].StartTime + items[i - 1].Duration != sItem.StartTime))
                    {
                        ApplyTransition(sItem, preItem, TransitionType.FadeIn, transitionItem, sItem.FadeInTransition, true,useTranstion);
                        // Closes a run when last in the list or followed by a gap. hasNextItem is
                        // only computed for the last entry, so a run closed by a gap inside the
                        // list always ends in a fade-out.
                        if (i == items.Count - 1 || (i < items.Count - 1 && sItem.StartTime + sItem.Duration != items[i+1].StartTime))
                        {
                            if (hasNextItem)
                            {
                                var fopTransition = TimelineHelper.CreateRandomVideoTransition(random, frameRate);
                                ApplyTransition(nextItem, sItem, TransitionType.Cross, fopTransition, nextItem.FadeInTransition, true, useTranstion);
                            }
                            else
                            {
                                var foTransition = TimelineHelper.CreateRandomVideoTransition(random, frameRate);
                                ApplyTransition(sItem, preItem, TransitionType.FadeOut, foTransition, sItem.FadeOutTransition, true, useTranstion);
                            }
                        }
                    }
                    else
                    {
                        ApplyTransition(sItem, i == 0 ? preItem : items[i - 1] as SourceItem, TransitionType.Cross, transitionItem, sItem.FadeInTransition, true, useTranstion);
                        if (i == items.Count - 1 || (i<items.Count - 1 && sItem.StartTime + sItem.Duration != items[i+1].StartTime))
                        {
                            if (hasNextItem)
                            {
                                var fopTransition = TimelineHelper.CreateRandomVideoTransition(random, frameRate);
                                ApplyTransition(nextItem, sItem, TransitionType.Cross, fopTransition, nextItem.FadeInTransition, true, useTranstion);
                            }
                            else
                            {
                                var foTransition = TimelineHelper.CreateRandomVideoTransition(random, frameRate);
                                ApplyTransition(sItem, preItem, TransitionType.FadeOut, foTransition, sItem.FadeOutTransition, true, useTranstion);
                            }
                        }
                    }
                }
            }
        }

        public static bool IsInNarrationTrack(AudioItem item)
        {
            // True only when the item's parent is an AudioTrack that is the NarrationTrack of its
            // owning Timeline; a null item or any other parent gives false.
            if (item != null && item.Parent is AudioTrack)
            {
                var track = item.Parent as AudioTrack;
                Timeline timeline = track.Parent as Timeline;
                if (timeline != null && track != null)
                {
                    if (track == timeline.NarrationTrack)
                        return true;
                }
            }
            return false;
        }

        public static void BeatDetectionReadjust(AudioItem item)
        {
            // Re-snaps the visual items tied to the audio item's track, then re-fits their
            // transitions with ReadjustTransition. For the music track, the track just before
            // MusicTrack in timeline.Tracks is re-snapped, so MusicTrack must not be the first
            // entry. For an audio track owned by a VideoTrack, that video track is re-snapped.
            // Items on any other audio track are left alone.
            if (item != null && item.Parent is AudioTrack)
            {
                var track = item.Parent as AudioTrack;
                Timeline timeline = track.Parent as Timeline;
                if (timeline != null && track != null && track == timeline.MusicTrack)
                {
                    int index = timeline.Tracks.IndexOf(timeline.MusicTrack);
                    ReadjustTransition(timeline.Tracks[index - 1].ReadjustToBeatMarkers(item));
                    return;
                }

                var videoTrack = track.Parent as VideoTrack;
                if (videoTrack != null && track != null)
                {
                    ReadjustTransition(videoTrack.ReadjustToBeatMarkers(item));
                }
            }

        }
    }
}     
