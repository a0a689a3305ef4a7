/*
 * Turns speed effects on timeline source items into zoom ratios and keeps the timeline consistent
 * when those ratios change. AddSpeedEffect, RemoveSpeedEffect and ReplaceSpeedEffect attach or
 * detach a caller's property-change handler on speed effects. They report a change type and the
 * new ratio, the reciprocal of the speed, through a callback. OnItemZoomRatioChanged reacts to a
 * zoom ratio change on an item: it shifts the items that follow by the change in duration, applies
 * the linked-audio behaviour chosen on the speed effect, and updates transitions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using SelleVan.Common;
using SelleVan.Editing;
using SelleVan.Movie.Interface;

namespace SelleVan.Editing.Internal
{
    static class ZoomRatioHelper
    {
        /// <summary>
        /// Reads the speed from the first property of a speed effect. A null or non-speed effect, a
        /// first property that is not a double, or a speed close to zero all give 1, so callers can
        /// divide 1 by the result without dividing by zero.
        /// </summary>
        internal static double GetEffectSpeedValue(EffectItem effectItem)
        {
            if (effectItem != null && ItemHelper.IsSpeedEffect(effectItem.NeeGuid))
            {
                FXPropertyDouble speedValue = effectItem.EffectProperty.Properties[0] as FXPropertyDouble;
                if (speedValue != null)
                {
                    double value = speedValue.Value;
                    if (!DoubleUtilities.AreClose(value, 0d))
                        return value;
                }
            }
            return 1;
        }

        /// <summary>
        /// Applies a linked-audio behaviour to the first of three cases that matches: an item with
        /// a LinkedItem, a composite holding audio items, or a PiP composite. Muting keeps the
        /// audio on its track but unlinks it. Separating removes the audio from its track in ripple
        /// mode and unlinks it. For a composite with audio items, only separating has an effect.
        /// </summary>
        private static void ProcessLinkedAudioBehavior(SourceItem sourceItem, LinkedAudioBehavior behavior)
        {
            if (sourceItem != null && sourceItem.LinkedItem != null)
            {
                if (behavior == LinkedAudioBehavior.MuteAudio)
                {
                    ItemHelper.MuteAudio(sourceItem.LinkedItem as AudioItem);

                    sourceItem.RemoveLinkedItem();
                }
                else if (behavior == LinkedAudioBehavior.SeparateFromVideoItem)
                {
                    // remove directly
                    var linkedAudioTrack = sourceItem.LinkedItem.FindParent<Track>();
                    // An item with no parent track is not removed but is still unlinked.
                    if (linkedAudioTrack != null)
                        linkedAudioTrack.Remove(sourceItem.LinkedItem, TrackOperateMode.Ripple, true);

                    sourceItem.RemoveLinkedItem();
                }
            }
            else if (sourceItem != null && sourceItem is CompositeItem && ((sourceItem as CompositeItem).AudioItems != null) && (sourceItem as CompositeItem).AudioItems.Count > 0)
            {
                if (behavior == LinkedAudioBehavior.SeparateFromVideoItem)
                {
                    // remove directly
                    var linkedAudioTrack = (sourceItem as CompositeItem).AudioItems[0].FindParent<Track>();
                    // The track of the first audio item is used to remove the whole list.
                    if (linkedAudioTrack != null)
                        linkedAudioTrack.Remove((sourceItem as CompositeItem).AudioItems, TrackOperateMode.Ripple, true);

                    (sourceItem as CompositeItem).RemoveAudioItemsAndLinks();
                }
            }
            else if (sourceItem != null && sourceItem is CompositeItem && (sourceItem as CompositeItem).GroupType == ItemGroupType.PiP)
            {
                // For a PiP composite, grouped audio is found by matching GroupID rather than
                // through a link.
                if (behavior == LinkedAudioBehavior.SeparateFromVideoItem || behavior == LinkedAudioBehavior.MuteAudio)
                {
                    var videoTrack = (sourceItem as CompositeItem).FindParent<Track>();

                    if (videoTrack != null)
                    {
                        var timeLine = videoTrack.FindParent<Timeline>();

                        if (timeLine != null)
                        {
                            // Video tracks are included because grouped audio can sit on a video
                            // track's own AudioTrack.
                            List<Track> tracks = timeLine.Tracks.Where(item => item is AudioTrack || item is VideoTrack).ToList();

                            if (tracks != null)
                            {
                                foreach (var track in tracks)
                                {
                                    // get AudioItems' Track, it may be an AudioTrack or VideoTrack
                                    Track audioTrack = track is AudioTrack ? track : (track as VideoTrack).AudioTrack;

                                    if (audioTrack != null)
                                    {
                                        // get the linked AudioItem
                                        List<VisualItem> linkedAudios = audioTrack.Items.Where(item => item.GroupID == (sourceItem as CompositeItem).GroupID).ToList();

                                        if (linkedAudios != null && linkedAudios.Count > 0)
                                        {
                                            foreach (var audio in linkedAudios)
                                            {
                                                if (behavior == LinkedAudioBehavior.MuteAudio)
                                                {
                                                    ItemHelper.MuteAudio(audio as AudioItem);
                                                }

                                                // Clearing GroupID and GroupType ungroups every
                                                // matched audio item, so muted audio stays on its
                                                // track but no longer belongs to the composite's
                                                // group.
                                                audio.GroupID = Guid.Empty;
                                                audio.GroupType = ItemGroupType.None;
                                            }

                                            // Separated audio is removed as one batch per track,
                                            // after all of it has been ungrouped.
                                            if (behavior == LinkedAudioBehavior.SeparateFromVideoItem)
                                            {
                                                audioTrack.Remove(linkedAudios, TrackOperateMode.Ripple, true);
                                            }
                                        }
                                    }
                                }
                                (sourceItem as CompositeItem).GroupType = ItemGroupType.None;
                                (sourceItem as CompositeItem).GroupID = Guid.Empty;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the items after a stretchable source item and updates its transitions when its
        /// zoom ratio changes. It does nothing for null arguments, for other senders, or while the
        /// item's undo history is running an undo or redo.
        /// </summary>
        internal static void OnItemZoomRatioChanged(object sender, ZoomRatioChangedEventArgs args)
        {
            if (sender == null || args == null)
                return;

            if (sender is IStretchableItem)
            {
                SourceItem item = sender as SourceItem;

                if (item.UndoHistory != null && item.UndoHistory.IsInUndoRedo)
                    return;

                // A missing OldDuration falls back to the current Duration, and a missing
                // NewDuration falls back to the old one, so an event without durations changes
                // nothing.
                if (args.Type == ZoomRatioChangedType.RemoveNormally || args.Type == ZoomRatioChangedType.RemoveByReplace)
                {
                    // speed effect either removed or replaced with another effect
                    long oldDuration = args.OldDuration.HasValue ? args.OldDuration.Value : item.Duration;

                    long newDuration = args.NewDuration.HasValue ? args.NewDuration.Value : oldDuration;

                    if (oldDuration != newDuration)
                    {
                        // In advanced mode, a normal removal pushes the next item only when the
                        // clip grew into it, and only by the overlap. Example: start 0, duration
                        // 100 growing to 150, next item at 120: the gap is 20, so
                        // residueMoveDuration is 50 - 20 = 30 and items from 120 move by 30.
                        if (item.FindParent<Timeline>().MovieMode == MovieMode.AdvancedMode && args.Type == ZoomRatioChangedType.RemoveNormally)
                        {
                            long moveDuration = newDuration - oldDuration;

                            if (moveDuration > 0)
                            {
                                VisualItem nextItem = (item.FindParent<Track>() as VideoTrack).GetNextItem(item);
                                if (nextItem != null && nextItem.StartTime < item.StartTime + item.Duration)
                                {
                                    long lengthBetweenItems = nextItem.StartTime - (item.StartTime + oldDuration);
                                    long residueMoveDuration = moveDuration - lengthBetweenItems;
                                    long start = nextItem.StartTime;
                                    TrackHelper.ShiftByZoomRatioChanged(item, start, residueMoveDuration);
                                }
                            }
                        }
                        else
                        {
                            // Otherwise the video track and its AudioTrack both shift from the
                            // next item's start by the full change. For example, a clip shrinking
                            // from 100 to 60 pulls later items 40 earlier.
                            VideoTrack oVideoTrack = item.FindParent<Track>() as VideoTrack;
                            VisualItem nextItem = oVideoTrack.GetNextItem(item);
                            if (nextItem != null)
                            {
                                long start = nextItem.StartTime;
                                TrackHelper.Shift(oVideoTrack, start, newDuration - oldDuration);
                                TrackHelper.Shift(oVideoTrack.AudioTrack, start, newDuration - oldDuration);
                            }
                        }
                        // Transitions are updated by the duration change whichever branch ran.
                        ItemHelper.UpdateSourceItemTransitions(item, newDuration - oldDuration);
                    }
                }
                else
                {
                    // speed effect changed
                    EffectItem speedEffect = item.CustomEffects.FirstOrDefault(item2 => ItemHelper.IsSpeedEffect(item2.NeeGuid));

                    // Add or modify case: nothing happens unless the item's custom effects include
                    // a speed effect.
                    if (speedEffect != null)
                    {
                        // The speed options come from the second property, while
                        // GetEffectSpeedValue reads the speed itself from the first.
                        FXPropertySpeed speedValue = speedEffect.EffectProperty.Properties[1] as FXPropertySpeed;

                        long oldDuration = args.OldDuration.HasValue ? args.OldDuration.Value : item.Duration;

                        long newDuration = args.NewDuration.HasValue ? args.NewDuration.Value : oldDuration;

                        // The linked-audio behaviour runs when the effect is added or when the
                        // option was changed. The flag is then cleared so the next change does not
                        // run it again.
                        if (args.Type == ZoomRatioChangedType.Add || speedValue.IsLinkedAudioBehaviorChanged)
                        {
                            ProcessLinkedAudioBehavior(item, speedValue.LinkedAudioBehavior);
                            speedValue.IsLinkedAudioBehaviorChanged = false;
                        }

                        TrackOperateMode mode = speedValue.FillMode;
                        // Ripple with the auto-fill-gap option set is handled as AutoFillGap.
                        if (speedValue.IsAutoFillGap && mode == TrackOperateMode.Ripple)
                        {
                            mode = TrackOperateMode.AutoFillGap;
                        }

                        // Items after the old end move by the change. For example, start 10 with
                        // duration 100 becoming 50 gives clipBase 110 and moveDuration -50.
                        if (mode == TrackOperateMode.AutoFillGap)
                        {
                            long clipBase = item.StartTime + oldDuration;
                            long moveDuration = newDuration - oldDuration;

                            TrackHelper.ShiftByZoomRatioChanged(item, clipBase, moveDuration);
                        }
                        else if (mode == TrackOperateMode.Ripple || mode == TrackOperateMode.PullWithTransition)
                        {
                            // Ripple and PullWithTransition shift nothing here. They only drop a
                            // cross transition on the next item when this item no longer ends
                            // exactly where the next one starts. Other modes skip this step.
                            VideoTrack track = item.FindParent<Track>() as VideoTrack;
                            if (track != null)
                            {
                                SourceItem nextItem = track.GetNextItem(item) as SourceItem;
                                if (nextItem != null && nextItem.FadeInTransition != null)
                                {
                                    if (nextItem.FadeInTransition.TransitionType == TransitionType.Cross)
                                    {
                                        if (item.StartTime + item.Duration != nextItem.StartTime)
                                        {
                                            nextItem.FadeInTransition = null;
                                        }
                                    }
                                }
                            }
                        }
                        ItemHelper.UpdateSourceItemTransitions(item, newDuration - oldDuration);
                    }
                }
            }
        }

        /// <summary>
        /// For a speed effect, subscribes the handler to the effect itself and, only when the
        /// effect is visible, to its EffectProperty. It then reports Add with ratio 1 / speed, so a
        /// speed of 0.5 gives 2. A non-speed effect just takes oldZoomRatio.
        /// </summary>
        internal static void AddSpeedEffect(EffectItem item, double oldZoomRatio, PropertyChangedEventHandler handler, Action<ZoomRatioChangedType, double> updateZoomRatio)
        {
            if (ItemHelper.IsSpeedEffect(item.NeeGuid))
            {
                if (handler != null)
                    item.PropertyChanged += handler;

                if (item.IsVisible)
                {
                    if (handler != null)
                        item.EffectProperty.PropertyChanged += handler;

                    if (updateZoomRatio != null)
                    {
                        double newZoomRatio = 1 / GetEffectSpeedValue(item);

                        updateZoomRatio(ZoomRatioChangedType.Add, newZoomRatio);
                    }
                }
            }
            else
            {
                item.ZoomRatio = oldZoomRatio;
            }
        }

        /// <summary>
        /// Undoes AddSpeedEffect for a speed effect using the same visibility test. When the effect
        /// is visible and a callback is given, it resets the effect's ratio to 1 and reports
        /// RemoveNormally with 1. Non-speed effects are left as they are.
        /// </summary>
        internal static void RemoveSpeedEffect(EffectItem item, PropertyChangedEventHandler handler, Action<ZoomRatioChangedType, double> updateZoomRatio)
        {
            if (ItemHelper.IsSpeedEffect(item.NeeGuid))
            {
                if (handler != null)
                    item.PropertyChanged -= handler;

                if (item.IsVisible)
                {
                    if (handler != null)
                        item.EffectProperty.PropertyChanged -= handler;

                    if (updateZoomRatio != null)
                    {
                        item.ZoomRatio = 1;
                        updateZoomRatio(ZoomRatioChangedType.RemoveNormally, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Swaps effects in one pass: the new effect is subscribed as in AddSpeedEffect, the old
        /// one unsubscribed as in RemoveSpeedEffect, and one change type is reported. The callback
        /// fires only when the new effect is a visible speed effect or a speed effect is replaced
        /// by a non-speed effect.
        /// </summary>
        internal static void ReplaceSpeedEffect(EffectItem newItem, EffectItem oldItem, double oldZoomRatio, PropertyChangedEventHandler handler, Action<ZoomRatioChangedType, double> updateZoomRatio)
        {
            // Stays 1 unless the new effect is a visible speed effect, and is the ratio reported
            // when speed goes away.
            double newZoomRatio = 1d;
            bool bUpdateZoomRatio = false;
            bool bNewIsSpeedEffect = false;
            bool bOldIsSpeedEffect = false;
            // Modify remains when both effects are speed effects and the new ratio is not close to
            // 1.
            ZoomRatioChangedType type = ZoomRatioChangedType.Modify;

            if (ItemHelper.IsSpeedEffect(newItem.NeeGuid))
            {
                if (handler != null)
                    newItem.PropertyChanged += handler;

                if (newItem.IsVisible)
                {
                    if (handler != null)
                        newItem.EffectProperty.PropertyChanged += handler;

                    newZoomRatio = 1 / GetEffectSpeedValue(newItem);
                    bUpdateZoomRatio = true;
                }
                bNewIsSpeedEffect = true;
            }
            else
            {
                newItem.ZoomRatio = oldZoomRatio;
            }

            if (ItemHelper.IsSpeedEffect(oldItem.NeeGuid))
            {
                if (handler != null)
                    oldItem.PropertyChanged -= handler;

                if (oldItem.IsVisible)
                {
                    if (handler != null)
                        oldItem.EffectProperty.PropertyChanged -= handler;

                    oldItem.ZoomRatio = 1;
                }
                bOldIsSpeedEffect = true;
            }

            // Speed replaced by a non-speed effect: the new effect's ratio is overwritten with 1,
            // replacing the oldZoomRatio set above, and a removal is reported.
            if (!bNewIsSpeedEffect && bOldIsSpeedEffect)
            {
                newItem.ZoomRatio = newZoomRatio;
                bUpdateZoomRatio = true;
                type = ZoomRatioChangedType.RemoveByReplace;
            }
            else if (bNewIsSpeedEffect && !bOldIsSpeedEffect)
            {
                type = ZoomRatioChangedType.Add;
            }
            else if (bNewIsSpeedEffect && bOldIsSpeedEffect && DoubleUtilities.AreClose(newZoomRatio, 1d))
            {
                // A speed effect replaced by one whose ratio is 1 is treated as a removal.
                type = ZoomRatioChangedType.RemoveByReplace;
            }

            if (bUpdateZoomRatio && updateZoomRatio != null)
            {
                updateZoomRatio(type, newZoomRatio);
            }
        }
    }
}
