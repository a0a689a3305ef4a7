/*
 * Edits timeline tracks in place by changing item start times, durations and transitions. Shift
 * and OverwriteShift move every item at or after a start time. A left OverwriteShift then calls
 * CheckOverlap, which trims, cuts or pushes neighbours according to a TrackOperateMode.
 * ShiftByZoomRatioChanged goes through ShiftWithGroupedPiPs, which moves PiP group partners on
 * other tracks through Move before overwrite-shifting the video track, and then shifts the linked
 * audio track. The two ApplyTransition overloads may first clear existing transitions, then walk
 * the items in collection order, choosing per item between standalone fades and cross transitions
 * by whether it touches its neighbours. ProcessItemCollectionChanged rewires handlers and shared
 * state when a track's items change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager;
using SelleVan.Common;
using SelleVan.Editing;
using SelleVan.Editing.Extensions;
using AssetConfiguration = SelleVan.Assets.AssetConfiguration;

namespace SelleVan.Editing.Internal
{
    /// <summary>
    /// Holds no fields; all state lives in the tracks and items passed in.
    /// </summary>
    internal static class TrackHelper
    {
        /// <summary>
        /// Move items in the track
        /// </summary>
        /// <param name="track">The track</param>
        /// <param name="startTime">Start time</param>
        /// <param name="shiftOffset">The offset which the items will be moved. Shift right if it's larger than 0, otherwise shift left.</param>
        internal static void Shift(Track track, long startTime, long shiftOffset)
        {
            // A null track or a zero offset does nothing. Only items starting at or after
            // startTime move. Example: startTime 100 and offset -30 move an item at 150 to 120 and
            // leave an item at 80 alone. Overlaps created by a left shift are left in place here;
            // OverwriteShift resolves them.
            if (track != null && shiftOffset != 0)
            {
                foreach (VisualItem item in track.Items)
                {
                    if (item.StartTime >= startTime)
                    {
                        item.StartTime = item.StartTime + shiftOffset;
                    }
                }
            }
        }

        /// <summary>
        /// Move items in the track. Shift items if their distance with previous item less than the offset. Overwrite intersected items if shift left
        /// </summary>
        /// <param name="track">The track</param>
        /// <param name="startTime">Start time</param>
        /// <param name="shiftOffset">The offset which the items will be moved. Shift right if it's larger than 0, otherwise shift left.</param>
        internal static void OverwriteShift(Track track, long startTime, long shiftOffset)
        {
            // A right shift only widens the gap before the moved items, so it matches Shift. A
            // left shift can push the first moved item into the one before it, so each moved item
            // is passed to CheckOverlap.
            if (track != null && shiftOffset != 0)
            {
                if (shiftOffset > 0)
                {
                    foreach (VisualItem item in track.Items)
                    {
                        if (item.StartTime >= startTime)
                        {
                            item.StartTime = item.StartTime + shiftOffset;
                        }
                    }
                }
                else
                {
                    // Indexing is used so the item is read fresh at each position. Example:
                    // previous item ends at 500, item starts at 520, offset -50. The item moves to
                    // 470, CheckOverlap computes an overlap of 30 and calls Trim(false, -30, ...)
                    // on the previous item.
                    for (int i = 0; i < track.Items.Count; i++)
                    {
                        VisualItem item = track.Items[i];
                        if (item.StartTime >= startTime)
                        {
                            item.StartTime = item.StartTime + shiftOffset;
                            // The clip at the right of the specified can overlap with the previous item.
                            CheckOverlap(track, item, TrackOperateMode.Overwrite);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check whether the check item overlapped with its neighbor, then trim them off if they overlapped
        /// </summary>
        /// <param name="track">Track contains the check item</param>
        /// <param name="checkItem">The check item</param>
        /// <param name="mode">Trim mode</param>
        internal static void CheckOverlap(Track track, VisualItem checkItem, TrackOperateMode mode)
        {
            // Both neighbours are looked up before anything changes. In Ripple mode the
            // previous-overlap branch trims checkItem itself, and the next-overlap test then reads
            // checkItem's updated start and duration.
            if (track != null && checkItem != null)
            {
                VisualItem prevItem = track.GetPreviousItem(checkItem);
                VisualItem nextItem = track.GetNextItem(checkItem);

                // Overlap means the previous item's end (start plus duration) lies past
                // checkItem's start. Example: previous 0..100 and checkItem at 80 give overlapDur
                // 20. Ends that merely touch are not an overlap.
                if (prevItem != null && prevItem.StartTime + prevItem.Duration > checkItem.StartTime)
                {
                    // Previous overlap
                    long overlapDur = prevItem.StartTime + prevItem.Duration - checkItem.StartTime;
                    // Ripple cuts the overlap from the front of checkItem (Trim with true and the
                    // positive overlap). Overwrite shortens the tail of the previous item (Trim
                    // with false and the negated overlap). A mode other than these three leaves
                    // both items unchanged.
                    if (mode == TrackOperateMode.Ripple)
                    {
                        checkItem.Trim(true, overlapDur, false, 0);
                    }
                    else if (mode == TrackOperateMode.Overwrite)
                    {
                        prevItem.Trim(false, -overlapDur, false, 0);
                    }
                    else if (mode == TrackOperateMode.Insert)
                    {
                        // Insert cuts the previous item at checkItem's start, then shifts right,
                        // by checkItem's duration, every item starting at or after the previous
                        // item's resulting end.
                        track.Cut(prevItem, checkItem.StartTime);
                        Shift(track, prevItem.StartTime + prevItem.Duration, checkItem.Duration);
                    }
                }

                // Same test against the next item, using checkItem's end. Example: checkItem
                // 80..180 and next item at 150 give overlapDur 30.
                if (nextItem != null && checkItem.StartTime + checkItem.Duration > nextItem.StartTime)
                {
                    // Next overlap
                    long overlapDur = checkItem.StartTime + checkItem.Duration - nextItem.StartTime;

                    // Ripple shortens checkItem's tail by the overlap, and Overwrite trims the
                    // overlap off the next item's head. Insert shifts the next item and every
                    // later one right by exactly the overlap. In the example the next item then
                    // starts at 180, checkItem's end, while checkItem stays put because it starts
                    // before 150.
                    if (mode == TrackOperateMode.Ripple)
                    {
                        checkItem.Trim(false, -overlapDur, false, 0);
                    }
                    else if (mode == TrackOperateMode.Overwrite)
                    {
                        nextItem.Trim(true, overlapDur, false, 0);
                    }
                    else if (mode == TrackOperateMode.Insert)
                    {
                        Shift(track, nextItem.StartTime, overlapDur);
                    }
                }
            }
        }

        /// <summary>
        /// Only move item
        /// </summary>
        /// <param name="moveItem">Item to move</param>
        /// <param name="moveOffset">Move offset</param>
        /// <param name="mode">TrackOperateMode, only Overwrite is valid</param>
        internal static void Move(VisualItem moveItem, long moveOffset, TrackOperateMode mode)
        {
            // A null item, a zero offset or an item with no parent Track does nothing. The mode
            // argument is not read; the fallback below always passes Overwrite.
            if (moveItem != null && moveOffset != 0)
            {
                Track track = moveItem.FindParent<Track>();
                if (track != null)
                {
                    // The track's IsItemsLocked flag is set to false before the item moves, and
                    // this method does not set it back.
                    track.IsItemsLocked = false;

                    VisualItem prevItem = track.GetPreviousItem(moveItem);
                    VisualItem nextItem = track.GetNextItem(moveItem);

                    bool isMovingPossible;

                    // A right move fits when the item's new end is at or before the next item's
                    // start. A left move fits when the new start is at or after the previous
                    // item's end. Example: item 100..200 with the next item at 260: offset 60 ends
                    // at 260 and fits, offset 61 does not.
                    if (moveOffset > 0)
                    {
                        isMovingPossible = nextItem == null || (nextItem != null && moveItem.StartTime + moveItem.Duration + moveOffset <= nextItem.StartTime);
                    }
                    else
                    {
                        isMovingPossible = prevItem == null || (prevItem != null && prevItem.StartTime + prevItem.Duration <= moveItem.StartTime + moveOffset);
                    }

                    // A move that fits only changes StartTime. Otherwise Track.Move is called in
                    // Overwrite mode to place the item over its neighbour.
                    if (isMovingPossible)
                    {
                        moveItem.StartTime = moveItem.StartTime + moveOffset;
                    }
                    else
                    {
                        track.Move(null, moveItem, moveOffset, TrackOperateMode.Overwrite);
                    }
                }
            }
        }

        /// <summary>
        /// For Shift With Grouped PiPs
        /// </summary>
        /// <param name="videoTrack">The video track</param>
        /// <param name="shiftStartTime">Start time</param>
        /// <param name="shiftOffset"> The offset to shift</param>
        internal static void ShiftWithGroupedPiPs(VideoTrack videoTrack, long shiftStartTime, long shiftOffset)
        {
            // Only PiP-grouped items on this video track at or after the start time drive the
            // grouped moves. Their partners anywhere on the timeline are moved by the same offset,
            // then the whole video track is overwrite-shifted.
            if (videoTrack != null && shiftOffset != 0)
            {
                // Where is deferred, so Count() and the foreach below each rerun the filter over
                // the track's current items and start times.
                IEnumerable<VisualItem> shiftItems = videoTrack.Items.Where(item => item.StartTime >= shiftStartTime && item.GroupType == ItemGroupType.PiP);

                if (shiftItems != null && shiftItems.Count() > 0)
                {
                    Timeline timeline = videoTrack.FindParent<Timeline>();

                    // With a right shift the matching items are visited from last to first, so the
                    // group furthest along in collection order is moved first; a left shift keeps
                    // collection order.
                    if (shiftOffset > 0)
                    {
                        shiftItems = shiftItems.Reverse();
                    }

                    foreach (VisualItem pipItem in shiftItems)
                    {
                        // Partners are items on any track of the timeline with the same GroupType
                        // and GroupID. The matches are gathered with ToList before any of them is
                        // moved. The PiP item itself is skipped because OverwriteShift below moves
                        // it with the rest of its track.
                        foreach (VisualItem shiftItem in timeline.AllTrackItems.Where((vItem) => { return vItem.GroupType == pipItem.GroupType && vItem.GroupID == pipItem.GroupID; }).ToList())
                        {
                            if (shiftItem != pipItem)
                            {
                                Move(shiftItem, shiftOffset, TrackOperateMode.Overwrite);
                            }
                        }
                    }
                }

                // Runs even when no PiP items matched, so the video track is always shifted.
                OverwriteShift(videoTrack, shiftStartTime, shiftOffset);
            }
        }

        /// <summary>
        /// Shifts the source item's video track, together with its grouped PiP partners, and then
        /// that track's AudioTrack, by the same offset from the same start time. Nothing happens
        /// unless the item sits on a VideoTrack.
        /// </summary>
        internal static void ShiftByZoomRatioChanged(SourceItem sourceItem, long shiftStartTime, long shiftOffset)
        {
            if (sourceItem != null && shiftOffset != 0)
            {
                VideoTrack videoTrack = sourceItem.FindParent<Track>() as VideoTrack;

                if (videoTrack != null)
                {
                    ShiftWithGroupedPiPs(videoTrack, shiftStartTime, shiftOffset);
                    OverwriteShift(videoTrack.AudioTrack, shiftStartTime, shiftOffset);
                }
            }
        }

        /// <summary>
        /// SelectedToAll and SelectedToEmpty need a transition to copy and throw
        /// ArgumentNullException without one. RandomToAll and RandomToEmpty build a random
        /// transition for each use instead. The ToAll types first clear every source item's fade-in
        /// and fade-out. The ToEmpty types keep existing transitions, because each slot below is
        /// only filled while it is null.
        /// </summary>
        internal static void ApplyTransition(VideoTrack videoTrack, ApplyTransitionType type, TransitionItem transitionItem)
        {
            if (videoTrack == null)
            {
                return;
            }

            if (type == ApplyTransitionType.SelectedToAll || type == ApplyTransitionType.SelectedToEmpty)
            {
                if (transitionItem == null)
                {
                    throw new ArgumentNullException("transitionItem", "transitionItem == null");
                }
            }

            bool isRandomTransition = type == ApplyTransitionType.RandomToAll || type == ApplyTransitionType.RandomToEmpty;

            if (type == ApplyTransitionType.SelectedToAll || type == ApplyTransitionType.RandomToAll)
            {
                // Clear all SourceItem's transitions
                foreach (VisualItem item in videoTrack.Items)
                {
                    SourceItem sourceItem = item as SourceItem;
                    if (sourceItem != null)
                    {
                        sourceItem.FadeInTransition = null;
                        sourceItem.FadeOutTransition = null;
                    }
                }
            }

            TransitionItem nextTransitionItem = transitionItem;

            // Items are visited by index. A SourceItem that occurs more than once in the
            // collection is handled only at its first position.
            IList<VisualItem> processed = new List<VisualItem>(videoTrack.Items.Count);

            // One generator, seeded from the clock's ticks cut to int, serves every random pick in
            // this call.
            Random rnd = new Random((int)DateTime.Now.Ticks);

            for (int i = 0; i < videoTrack.Items.Count; i++)
            {
                // In random mode a new template is drawn at every index, including non-source
                // items. Its duration is VideoTransitionDuration seconds in 100-nanosecond units,
                // passed through ItemHelper.ToFrameDuration at the track's frame rate.
                if (isRandomTransition)
                {
                    nextTransitionItem = new TransitionItem(
                            LibraryHelper.GetRandomVideoTransition(rnd), 0,
                            ItemHelper.ToFrameDuration(AssetConfiguration.VideoTransitionDuration * TimeConstants.HundredNanosecondsPerSecond, videoTrack.FrameRate),
                            videoTrack.FrameRate);
                }

                SourceItem item = videoTrack.Items[i] as SourceItem;
                if (item != null && !processed.Contains(item))
                {
                    #region Set the next transition
                    // Each item receives a Clone of the template; the template object itself is
                    // never assigned to an item.
                    TransitionItem usedTransition = nextTransitionItem.Clone() as TransitionItem;
                    // An item that is first, or does not start exactly where the previous
                    // collection entry ends, gets standalone fades. One that abuts its predecessor
                    // gets a cross transition. Example: previous entry 0..300 and item at 300 take
                    // the cross branch, while an item at 310 takes the fade branch.
                    if (i == 0 || (i > 0 && videoTrack.Items[i - 1].StartTime + videoTrack.Items[i - 1].Duration != item.StartTime))
                    {
                        // No transition item is no Cross transition
                        if (item.FadeInTransition == null)
                        {
                            long suggestedStartTime = 0;
                            long suggestedEndTime = 0;
                            // When QueryLimitedTime returns false no fade-in is set. Otherwise the
                            // fade starts at the suggested start, and its length is capped by the
                            // suggested span and by half the item. Example: template 1000, span
                            // 800 and item 1200 give min(1000, 800, 600) = 600.
                            if (TransitionItem.QueryLimitedTime(ref suggestedStartTime, ref suggestedEndTime, item, TransitionType.FadeIn, true, false))
                            {
                                usedTransition.TransitionType = TransitionType.FadeIn;
                                usedTransition.StartTime = suggestedStartTime;
                                usedTransition.Duration = Math.Min(usedTransition.Duration, suggestedEndTime - suggestedStartTime);
                                usedTransition.Duration = Math.Min(usedTransition.Duration, item.Duration / 2);

                                if (usedTransition.Duration == item.Duration)
                                {
                                    // The use has added a new source to the Video Track, and the new source will replace the selected source, 
                                    // then the transition won't be shown if the transition's duration == source's duration.
                                    usedTransition.Duration = usedTransition.Duration / 2;
                                }

                                item.FadeInTransition = usedTransition;
                            }
                        }

                        // A fade-out is considered only when the item is last or does not end
                        // exactly where the next collection entry starts. A join with an abutting
                        // next item is left to that item's cross transition.
                        if (i == videoTrack.Items.Count - 1 || (i < videoTrack.Items.Count - 1 && item.StartTime + item.Duration != videoTrack.Items[i + 1].StartTime))
                        {
                            if (item.FadeOutTransition == null)
                            {
                                // A fresh random template is drawn so the fade-out can differ from
                                // the fade-in.
                                if (isRandomTransition)
                                {
                                    nextTransitionItem = new TransitionItem(
                                        LibraryHelper.GetRandomVideoTransition(rnd), 0,
                                        ItemHelper.ToFrameDuration(AssetConfiguration.VideoTransitionDuration * TimeConstants.HundredNanosecondsPerSecond, videoTrack.FrameRate),
                                        videoTrack.FrameRate);
                                }

                                TransitionItem fadeOutTransitionItem = nextTransitionItem.Clone() as TransitionItem;
                                long suggestedStartTime = 0;
                                long suggestedEndTime = 0;
                                if (TransitionItem.QueryLimitedTime(ref suggestedStartTime, ref suggestedEndTime, item, TransitionType.FadeOut, true, false))
                                {
                                    // Capped like the fade-in, and a cap of zero leaves the slot
                                    // empty. The start is placed at the item's end minus the
                                    // length, but never before the suggested start. Example: item
                                    // 1000..2000, length 400 and suggested start 1500 give
                                    // max(1500, 1600) = 1600.
                                    long actualDuration = Math.Min(fadeOutTransitionItem.Duration, suggestedEndTime - suggestedStartTime);
                                    // The transition's length equal half source's length at most because of it is shown reverse with the fade in transition
                                    actualDuration = Math.Min(actualDuration, item.Duration / 2);
                                    if (actualDuration > 0)
                                    {
                                        fadeOutTransitionItem.TransitionType = TransitionType.FadeOut;
                                        fadeOutTransitionItem.StartTime = Math.Max(suggestedStartTime, item.StartTime + item.Duration - actualDuration);
                                        fadeOutTransitionItem.Duration = actualDuration;
                                        item.FadeOutTransition = fadeOutTransitionItem;
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        #region Set Cross transition
                        // Two spans are queried for the cross, with true and with false as the
                        // fourth argument. The first is then capped at half the previous item's
                        // length, the second at half this item's length.
                        if (item.FadeInTransition == null)
                        {
                            long prevSuggestedStartTime = 0;
                            long prevSuggestedEndTime = 0;
                            long longSuggestedStartTime = 0;
                            long longSuggestedEndTime = 0;
                            TransitionItem.QueryLimitedTime(ref prevSuggestedStartTime, ref prevSuggestedEndTime, item, TransitionType.Cross, true, false);
                            TransitionItem.QueryLimitedTime(ref longSuggestedStartTime, ref longSuggestedEndTime, item, TransitionType.Cross, false, false);
                            long prevCrossDuration = prevSuggestedEndTime - prevSuggestedStartTime;
                            long longCrossDuration = longSuggestedEndTime - longSuggestedStartTime;

                            // Make sure the Cross transition's length less than or equal to the forward item's length
                            SourceItem prevItem = null;
                            Track track = item.FindParent<Track>();
                            if (track != null)
                            {
                                prevItem = track.GetPreviousItem(item) as SourceItem;
                                if (prevItem != null)
                                {
                                    prevCrossDuration = Math.Min(prevCrossDuration, prevItem.Duration / 2);
                                }
                            }

                            // Make sure the Cross transition's length less than or equal to the backward item's length
                            longCrossDuration = Math.Min(longCrossDuration, item.Duration / 2);

                            if (prevItem != null)
                            {
                                // With a SourceItem before it, the cross is limited by half of
                                // each item, by the template duration and by twice the smaller
                                // span. Example: items of 2000 and 1200, template 1000, spans 700
                                // and 400. Crossable is min(1000, 600, 1000) = 600 and the aligned
                                // length is min(800, 600) = 600. It starts 300 before the item
                                // unless the suggested start is later, so it is centred on the
                                // join.
                                long crossable = Math.Min(prevItem.Duration / 2, item.Duration / 2);
                                crossable = Math.Min(crossable, usedTransition.Duration);
                                long alignedCrossDuration = Math.Min(2 * Math.Min(prevCrossDuration, longCrossDuration), crossable);

                                usedTransition.TransitionType = TransitionType.Cross;
                                usedTransition.Duration = alignedCrossDuration;
                                usedTransition.StartTime = Math.Max(prevSuggestedStartTime, item.StartTime - alignedCrossDuration / 2);

                                // CrossItem is the collection entry just before this item, read by
                                // index; it is null when that entry is not a SourceItem.
                                SourceItem prevSourceItem = videoTrack.Items[i - 1] as SourceItem;
                                // The CrossItem will be used to render thumbnail for the transition
                                usedTransition.CrossItem = prevSourceItem;

                                item.FadeInTransition = usedTransition;
                            }
                            else
                            {
                                // With no SourceItem predecessor found through the parent track,
                                // the half-length caps on the previous item do not apply. The
                                // length is the smallest of both spans and the template, and the
                                // cross is set only when that is positive.
                                long crossDuration = Math.Min(Math.Min(prevCrossDuration, longCrossDuration), usedTransition.Duration);

                                if (crossDuration > 0)
                                {
                                    usedTransition.TransitionType = TransitionType.Cross;
                                    usedTransition.Duration = crossDuration;
                                    usedTransition.StartTime = Math.Max(prevSuggestedStartTime, item.StartTime - crossDuration / 2);
                                    SourceItem prevSourceItem = videoTrack.Items[i - 1] as SourceItem;
                                    usedTransition.CrossItem = prevSourceItem;
                                    item.FadeInTransition = usedTransition;
                                }
                            }
                        }

                        // Fade-out here follows the same rules as in the standalone branch above.
                        if (i == videoTrack.Items.Count - 1 || (i < videoTrack.Items.Count - 1 && item.StartTime + item.Duration != videoTrack.Items[i + 1].StartTime))
                        {
                            if (item.FadeOutTransition == null)
                            {
                                if (isRandomTransition)
                                {
                                    nextTransitionItem = new TransitionItem(
                                    LibraryHelper.GetRandomVideoTransition(rnd), 0,
                                    ItemHelper.ToFrameDuration(AssetConfiguration.VideoTransitionDuration * TimeConstants.HundredNanosecondsPerSecond, videoTrack.FrameRate),
                                    videoTrack.FrameRate);
                                }

                                TransitionItem fadeOutTransitionItem = nextTransitionItem.Clone() as TransitionItem;
                                long suggestedStartTime = 0;
                                long suggestedEndTime = 0;
                                if (TransitionItem.QueryLimitedTime(ref suggestedStartTime, ref suggestedEndTime, item, TransitionType.FadeOut, true, false))
                                {
                                    long actualDuration = Math.Min(fadeOutTransitionItem.Duration, suggestedEndTime - suggestedStartTime);
                                    // The transition's length equal half source's length at most because of it is shown reverse with the fade in transition
                                    actualDuration = Math.Min(actualDuration, item.Duration / 2);
                                    if (actualDuration > 0)
                                    {
                                        fadeOutTransitionItem.TransitionType = TransitionType.FadeOut;
                                        fadeOutTransitionItem.StartTime = Math.Max(suggestedStartTime, item.StartTime + item.Duration - actualDuration);
                                        fadeOutTransitionItem.Duration = actualDuration;
                                        item.FadeOutTransition = fadeOutTransitionItem;
                                    }
                                }
                            }
                        }
                        #endregion
                    }

                    // Marks the item so a later duplicate position skips it.
                    processed.Add(item);
                }
            }
        }

        /// <summary>
        /// Same argument checks as the video overload, but the audio version chooses by the given
        /// transition's AudioFadeType. FadeIn only adds fade-ins, FadeOut only adds fade-outs, and
        /// any other type only adds cross transitions at joins. Random mode can add all three
        /// kinds.
        /// </summary>
        internal static void ApplyTransition(AudioTrack audioTrack, ApplyTransitionType type, TransitionItem transitionItem)
        {
            if (audioTrack == null)
            {
                return;
            }

            if (type == ApplyTransitionType.SelectedToAll || type == ApplyTransitionType.SelectedToEmpty)
            {
                if (transitionItem == null)
                {
                    throw new ArgumentNullException("transitionItem", "transitionItem == null");
                }
            }

            bool isRandomTransition = type == ApplyTransitionType.RandomToAll || type == ApplyTransitionType.RandomToEmpty;

            SourceItem current = null;
            SourceItem prev = null;
            SourceItem next = null;

            // For the ToAll types only the slots the chosen type would fill are cleared. FadeIn
            // clears each fade-in plus any fade-out whose TransitionType is not FadeOut, and
            // FadeOut does the mirror. Other types clear the cross pair at each join where the
            // previous source ends exactly at this one's start. With a null transition
            // (RandomToAll) both slots are cleared.
            if (type == ApplyTransitionType.SelectedToAll || type == ApplyTransitionType.RandomToAll)
            {
                foreach (VisualItem item in audioTrack.Items)
                {
                    current = item as SourceItem;
                    if (current != null)
                    {
                        if (transitionItem == null)
                        {
                            current.FadeInTransition = null;
                            current.FadeOutTransition = null;
                        }
                        else if (transitionItem.AudioFadeType == SelleVan.Assets.Interface.AudioFadeType.FadeIn)
                        {
                            current.FadeInTransition = null;
                            if (current.FadeOutTransition != null && current.FadeOutTransition.TransitionType != TransitionType.FadeOut)
                            {
                                current.FadeOutTransition = null;
                            }
                        }
                        else if (transitionItem.AudioFadeType == SelleVan.Assets.Interface.AudioFadeType.FadeOut)
                        {
                            current.FadeOutTransition = null;
                            if (current.FadeInTransition != null && current.FadeInTransition.TransitionType != TransitionType.FadeIn)
                            {
                                current.FadeInTransition = null;
                            }
                        }
                        else if (prev != null && (prev.StartTime + prev.Duration == current.StartTime))
                        {
                            current.FadeInTransition = null;
                            prev.FadeOutTransition = null;
                        }
                    }
                    // prev follows current even when current is null, so a non-source entry
                    // between two sources stops cross clearing at that point.
                    prev = current;
                }
            }

            // The neighbours are reset so the second pass starts without carrying over the last
            // item from the clearing pass.
            prev = null;
            current = null;
            next = null;

            Random rnd = new Random((int)DateTime.Now.Ticks);

            long fadeInVVoDur, fadeOutVVoDur, crossVVoDur;
            for (int i = 0; i < audioTrack.Items.Count; i++)
            {
                if (i > 0)
                {
                    prev = audioTrack.Items[i - 1] as SourceItem;
                }

                current = audioTrack.Items[i] as SourceItem;

                if (i < audioTrack.Items.Count - 1)
                {
                    next = audioTrack.Items[i + 1] as SourceItem;
                }
                else
                {
                    next = null;
                }

                if (current != null)
                {
                    // Room for a fade-in is the item's length, cut to the distance from its start
                    // to its own fade-out start and to the next item's fade-in start. Example:
                    // item 1000..3000 with a fade-out at 2600 gives min(2000, 1600) = 1600.
                    fadeInVVoDur = current.Duration;
                    if (current.FadeOutTransition != null)
                    {
                        fadeInVVoDur = Math.Min(fadeInVVoDur, current.FadeOutTransition.StartTime - current.StartTime);
                    }

                    if (next != null && next.FadeInTransition != null)
                    {
                        fadeInVVoDur = Math.Min(fadeInVVoDur, next.FadeInTransition.StartTime - current.StartTime);
                    }

                    // Room for a fade-out is the item's length minus what its fade-in reaches into
                    // it, and nothing if the next item already crosses into this one. Example:
                    // item 1000..3000 with a fade-in at 1000..1500 gives 3000 - 1000 - 500 = 1500.
                    fadeOutVVoDur = current.Duration;
                    if (current.FadeInTransition != null)
                    {
                        fadeOutVVoDur = Math.Min(fadeOutVVoDur, (current.StartTime + current.Duration) - current.FadeInTransition.StartTime - current.FadeInTransition.Duration);
                    }

                    if (next != null && next.FadeInTransition != null && next.FadeInTransition.TransitionType == TransitionType.Cross)
                    {
                        fadeOutVVoDur = 0;
                    }

                    // Room on the previous item for a cross is zero when there is no previous
                    // source or it already fades out. Otherwise it is the previous item's length
                    // less the part its own fade-in uses.
                    crossVVoDur = 0;
                    if (prev != null && prev.FadeOutTransition == null)
                    {
                        crossVVoDur = prev.Duration;
                        if (prev.FadeInTransition != null)
                        {
                            crossVVoDur = Math.Min(crossVVoDur, (prev.StartTime + prev.Duration) - prev.FadeInTransition.StartTime - prev.FadeInTransition.Duration);
                        }
                    }



                    #region Set FadeIn or Cross Transition
                    if (current.FadeInTransition == null)
                    {
                        // No Cross Transition
                        if (prev == null || (prev != null && prev.StartTime + prev.Duration != current.StartTime))
                        {
                            // The fade starts at the item's start. Its length is the given
                            // transition's duration, or CreateFadeInTransition's default in random
                            // mode, capped by the fade-in room.
                            if ((isRandomTransition || (transitionItem != null && transitionItem.AudioFadeType == SelleVan.Assets.Interface.AudioFadeType.FadeIn)) && fadeInVVoDur > 0)
                            {
                                TransitionItem fadeInTransition = TimelineHelper.CreateFadeInTransition(current.FrameRate);
                                fadeInTransition.TransitionType = TransitionType.FadeIn;
                                fadeInTransition.StartTime = current.StartTime;
                                long transDuration = transitionItem != null ? transitionItem.Duration : fadeInTransition.Duration;
                                fadeInTransition.Duration = Math.Min(transDuration, fadeInVVoDur);
                                current.FadeInTransition = fadeInTransition;
                            }
                        }
                        else
                        {
                            // Set Cross Transition
                            if ((isRandomTransition && (prev != null && prev.FadeOutTransition != null)) || (transitionItem != null && transitionItem.AudioFadeType == SelleVan.Assets.Interface.AudioFadeType.FadeIn))
                            {
                                if (fadeInVVoDur > 0)
                                {
                                    TransitionItem fadeInTransition = TimelineHelper.CreateFadeInTransition(current.FrameRate);
                                    fadeInTransition.TransitionType = TransitionType.FadeIn;
                                    fadeInTransition.StartTime = current.StartTime;
                                    long transDuration = transitionItem != null ? transitionItem.Duration : fadeInTransition.Duration;
                                    fadeInTransition.Duration = Math.Min(transDuration, fadeInVVoDur);
                                    current.FadeInTransition = fadeInTransition;
                                }
                            }
                            else if (fadeInVVoDur > 0 && crossVVoDur > 0)
                            {
                                TransitionItem crossTransition = null;
                                if (isRandomTransition)
                                {
                                    crossTransition = TimelineHelper.CreateRandomFadeTransition(rnd, current.FrameRate);
                                }
                                else if (transitionItem != null && transitionItem.AudioFadeType != SelleVan.Assets.Interface.AudioFadeType.FadeIn && transitionItem.AudioFadeType != SelleVan.Assets.Interface.AudioFadeType.FadeOut)
                                {
                                    // CrossFade
                                    crossTransition = transitionItem.Clone() as TransitionItem;
                                }

                                if (crossTransition != null)
                                {
                                    crossTransition.TransitionType = TransitionType.Cross;
                                    // The half-length is the smaller of half the template and both
                                    // rooms. The cross starts that far before the join and lasts
                                    // twice as long. Example: template 1000, fade-in room 800 and
                                    // cross room 300 give a half of 300, a start 300 before the
                                    // item and a length of 600.
                                    long crossDuration = Math.Min(crossTransition.Duration / 2, Math.Min(fadeInVVoDur, crossVVoDur));
                                    crossTransition.StartTime = current.StartTime - crossDuration;
                                    crossTransition.Duration = crossDuration * 2;

                                    current.FadeInTransition = crossTransition;
                                    // The previous source is recorded as the other side of the
                                    // cross.
                                    current.FadeInTransition.CrossItem = prev;
                                }
                            }
                        }
                    }
                    #endregion

                    #region Set FadeOut Transition
                    if (current.FadeOutTransition == null)
                    {
                        // A fade-out is considered when the item has no next source, does not end
                        // exactly at the next item's start, or abuts a next item whose fade-in is
                        // not a CrossFade. That fade-in is whatever it holds before the next item
                        // is visited.
                        if (next == null || (next != null && next.StartTime != current.StartTime + current.Duration || (next != null && next.StartTime == current.StartTime + current.Duration && next.FadeInTransition != null && next.FadeInTransition.AudioFadeType != SelleVan.Assets.Interface.AudioFadeType.CrossFade)))
                        {
                            if ((isRandomTransition || (transitionItem != null && transitionItem.AudioFadeType == SelleVan.Assets.Interface.AudioFadeType.FadeOut)) && fadeOutVVoDur > 0)
                            {
                                TransitionItem fadeOutTransition = TimelineHelper.CreateFadeOutTransition(current.FrameRate);
                                fadeOutTransition.TransitionType = TransitionType.FadeOut;
                                long transDuration = transitionItem != null ? transitionItem.Duration : fadeOutTransition.Duration;
                                fadeOutTransition.Duration = Math.Min(transDuration, fadeOutVVoDur);
                                // Placed flush with the item's end: start is the end minus the
                                // capped length.
                                fadeOutTransition.StartTime = (current.StartTime + current.Duration) - fadeOutTransition.Duration;
                                current.FadeOutTransition = fadeOutTransition;
                            }
                        }
                        else if (transitionItem != null && transitionItem.AudioFadeType == SelleVan.Assets.Interface.AudioFadeType.FadeOut && fadeOutVVoDur > 0)
                        {
                            TransitionItem fadeOutTransition = TimelineHelper.CreateFadeOutTransition(current.FrameRate);
                            fadeOutTransition.TransitionType = TransitionType.FadeOut;
                            long transDuration = transitionItem != null ? transitionItem.Duration : fadeOutTransition.Duration;
                            fadeOutTransition.Duration = Math.Min(transDuration, fadeOutVVoDur);
                            fadeOutTransition.StartTime = (current.StartTime + current.Duration) - fadeOutTransition.Duration;
                            current.FadeOutTransition = fadeOutTransition;
                        }
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Keeps items in step with the track that holds them. Removed items lose the duration and
        /// zoom handlers, release their asset reference and lower the timeline's
        /// InsertedSourceCount when they are video track items. Added items get the reverse, plus
        /// the track's UndoHistory, Parent and FrameRate, which are then pushed down to their
        /// effects, transitions and beat markers.
        /// </summary>
        internal static void ProcessItemCollectionChanged(Track track, IList newItems, IList oldItems)
        {
            //if track.Name is  "TEMP_MOVIE_WIZARD_TRACK", don't trigger ZoomRatioHelper.OnItemZoomRatioChanged, otherwise it will cause exceptions.
            bool shouldTriggerZoomRatioChange = true;
            // The zoom handler is skipped on both removal and addition for this track, so its
            // subscribe and unsubscribe calls stay paired.
            if (track != null && track.Name == "TEMP_MOVIE_WIZARD_TRACK")
            {
                shouldTriggerZoomRatioChange = false;
            }

            if (track != null)
            {
                if (oldItems != null && oldItems.Count > 0)
                {
                    // Remove events
                    foreach (VisualItem item in oldItems)
                    {
                        // Removing a handler that was never attached does nothing in C#.
                        item.DurationChanged -= track.OnItemDurationChanged;

                        // UpdateAssetReference is called with false for removed items and with
                        // true for added ones.
                        item.UpdateAssetReference(false);

                        if (item is IVideoTrackItem)
                        {
                            track.OwnerTimeline.InsertedSourceCount -= 1;
                        }

                        IStretchableItem stretchableItem = item as IStretchableItem;
                        if (stretchableItem != null && shouldTriggerZoomRatioChange)
                        {
                            stretchableItem.ZoomRatioChanged -= ZoomRatioHelper.OnItemZoomRatioChanged;
                        }
                    }
                }


                if (newItems != null && newItems.Count > 0)
                {
                    // Add events
                    foreach (VisualItem item in newItems)
                    {
                        item.DurationChanged += track.OnItemDurationChanged;
                        // The item's UndoHistory and FrameRate are set first, because its effects
                        // and transitions copy them from the item below.
                        item.UndoHistory = track.UndoHistory;
                        item.Parent = track;
                        item.FrameRate = track.FrameRate;
                        item.UpdateAssetReference(true);

                        SourceItem sItem = item as SourceItem;
                        if (sItem != null)
                        {
                            foreach (EffectItem eItem in sItem.BasicEffects)
                            {
                                eItem.FrameRate = item.FrameRate;
                                eItem.UndoHistory = item.UndoHistory;
                            }

                            foreach (EffectItem eItem in sItem.CustomEffects)
                            {
                                eItem.FrameRate = item.FrameRate;
                                eItem.UndoHistory = item.UndoHistory;
                            }

                            if (sItem.FadeInTransition != null)
                            {
                                sItem.FadeInTransition.FrameRate = item.FrameRate;
                                sItem.FadeInTransition.UndoHistory = item.UndoHistory;
                            }

                            if (sItem.FadeOutTransition != null)
                            {
                                sItem.FadeOutTransition.FrameRate = item.FrameRate;
                                sItem.FadeOutTransition.UndoHistory = item.UndoHistory;
                            }
                        }

                        if (item is IVideoTrackItem)
                        {
                            track.OwnerTimeline.InsertedSourceCount += 1;
                        }

                        IStretchableItem stretchableItem = item as IStretchableItem;
                        if (stretchableItem != null && shouldTriggerZoomRatioChange)
                        {
                            stretchableItem.ZoomRatioChanged += ZoomRatioHelper.OnItemZoomRatioChanged;
                        }

                        // Audio items also hand the track's undo history on to their
                        // BeatMarkerManager.
                        if (item is AudioItem)
                        {
                            (item as AudioItem).BeatMarkerManager.UndoHistory = item.UndoHistory;
                        }
                    }
                }
            }
        }
    }
}
