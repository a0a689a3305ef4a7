/*
 * Static helpers for editing timeline items. They convert between frame counts and media durations
 * and classify where a transition sits inside its audio item. They adjust a source item's time
 * span for gaps under cross transitions or for the timeline's workspace marks, and shift or trim
 * fades after a move. Other helpers mute audio, pair linkage items as they are rebuilt, and rebind
 * basic-effect keyframes to a property manager from the effect's COM object. Most methods walk up
 * to the parent Track or Timeline with FindParent, and the ref-parameter methods change only the
 * passed values, not the item. The linkage handler keeps static state between calls in a list of
 * weak references.
 */
using SelleVan.Assets;
using SelleVan.AssetsManager;
using SelleVan.Assets.Interface;
using SelleVan.Common;
using NFX;
using NEE;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SelleVan.Editing.Internal
{
    internal static class ItemHelper
    {
        internal static bool IsSpeedEffect(Guid guid)
        {
            return EffectGuids.IsFastSlowMotion(guid);
        }

        /// <summary>
        /// Extension that turns a frame count into a media-time duration at the given frame rate
        /// via RefTime; ToFrameDuration below does the reverse conversion.
        /// </summary>
        internal static long ToMediaDuration(this long frameDuration, double frameRate)
        {
            return RefTime.FrameCountToDuration(frameDuration, frameRate);
        }

        internal static long ToFrameDuration(this long mediaDuration, double frameRate)
        {
            return RefTime.DurationToFrameCount(mediaDuration, frameRate);
        }

        /// <summary>
        /// Returns -1 when the transition is null or has no AudioItem ancestor, otherwise 1 if it
        /// starts where the audio item starts, 2 if it ends where the audio item ends, else 3. A
        /// transition covering the whole item yields 1 because the start test runs first. Example:
        /// audio 100..200, transition start 150 duration 50 ends at 200, so 2.
        /// </summary>
        internal static int GetSubIdFromTransitionItem(this TransitionItem transitionItem)
        {
            int subId = -1;
            if (transitionItem != null)
            {
                AudioItem ai = transitionItem.FindParent<AudioItem>();
                if (ai != null)
                {
                    var startTime = transitionItem.StartTime;
                    var ts = ai.StartTime;
                    if (startTime == ts)
                    {
                        subId = 1;
                    }
                    else if (startTime + transitionItem.Duration == ts + ai.Duration)
                    {
                        subId = 2;
                    }
                    else
                    {
                        subId = 3;
                    }
                }
            }
            return subId;
        }

        /// <summary>
        /// Handle transition length.
        /// </summary>
        /// <param name="sourceItem">The source item.</param>
        /// <param name="startTime">Start time.</param>
        /// <param name="duration">Duration.</param>
        internal static void HandleTransitionLength(SourceItem sourceItem, ref long startTime, ref long duration)
        {
            // Widens the caller's startTime/duration to include hidden media
            // (LeftOffset/RightOffset) lying under a cross transition; the item itself is never
            // modified. Null item leaves both values unchanged.
            if (sourceItem != null)
            {
                Timeline timeline = sourceItem.FindParent<Timeline>();

                // Without an enabled workspace the bounds become 0 and long.MaxValue, so they
                // never limit the gap.
                long MarkIn = (timeline != null && timeline.IsWorkspaceEnabled) ? timeline.MarkIn : 0;
                long MarkOut = (timeline != null && timeline.IsWorkspaceEnabled) ? timeline.MarkOut : long.MaxValue;

                // Left widening needs a fade-in that crosses another item, a fade type other than
                // FadeInAndFadeOut, and hidden media before the item's start.
                if (sourceItem.FadeInTransition != null && sourceItem.FadeInTransition.CrossItem != null && sourceItem.FadeInTransition.AudioFadeType != AudioFadeType.FadeInAndFadeOut && sourceItem.LeftOffset > 0)
                {
                    bool bGapAtLeft = true;
                    SourceItem sourceItemLeft = null;
                    if (sourceItem.FindParent<Track>() != null)
                    {
                        sourceItemLeft = sourceItem.FindParent<Track>().GetPreviousItem(sourceItem) as SourceItem;
                    }
                    // If the previous item on the track comes from the same asset, no left
                    // widening is done.
                    if (sourceItemLeft != null && sourceItemLeft.AssetID == sourceItem.AssetID)
                    {
                        bGapAtLeft = false;
                    }

                    if (bGapAtLeft)
                    {
                        // Gap runs back from the item start to the latest of MarkIn, the media
                        // start (StartTime - LeftOffset) and the fade-in start. Example: StartTime
                        // 100, LeftOffset 30, fade-in start 80, MarkIn 0 gives max 80, gap 20, so
                        // startTime -20 and duration +20.
                        long gapAtLeft = sourceItem.StartTime - Math.Max(MarkIn, Math.Max(sourceItem.StartTime - sourceItem.LeftOffset, sourceItem.FadeInTransition.StartTime));
                        if (gapAtLeft > 0)
                        {
                            // Only these four item kinds are widened; any other SourceItem type
                            // leaves the values as they were.
                            if (sourceItem is VideoItem || sourceItem is AudioItem || sourceItem is CompositeItem || sourceItem is PlaceholderItem)
                            {
                                startTime = startTime - gapAtLeft;
                                duration = duration + gapAtLeft;
                            }
                        }
                    }
                }

                SourceItem sourceItemRight = null;
                if (sourceItem.FindParent<Track>() != null)
                {
                    sourceItemRight = sourceItem.FindParent<Track>().GetNextItem(sourceItem) as SourceItem;
                }
                // Right widening is driven by the next item's fade-in when it crosses back to this
                // item, with the same fade-type rule, and needs hidden media after the item's end.
                if (sourceItemRight != null && sourceItemRight.FadeInTransition != null && sourceItemRight.FadeInTransition.CrossItem == sourceItem && sourceItemRight.FadeInTransition.AudioFadeType != AudioFadeType.FadeInAndFadeOut && sourceItem.RightOffset > 0)
                {
                    bool bGapAtRight = true;
                    if (sourceItem.AssetID == sourceItemRight.AssetID)
                    {
                        bGapAtRight = false;
                    }
                    if (bGapAtRight)
                    {
                        long sourceItemEndTime = sourceItem.StartTime + sourceItem.Duration;
                        // Gap is the earliest of MarkOut, the next fade-in's end and the media end
                        // (end + RightOffset), minus the item end. Example: end 200, RightOffset
                        // 50, transition ends 230 gives 230 - 200 = 30 added to duration;
                        // startTime stays.
                        long gapAtRight = Math.Min(MarkOut, Math.Min(sourceItemRight.FadeInTransition.StartTime + sourceItemRight.FadeInTransition.Duration, (sourceItemEndTime + sourceItem.RightOffset))) - sourceItemEndTime;
                        if (gapAtRight > 0)
                        {
                            if (sourceItem is VideoItem || sourceItem is AudioItem || sourceItem is CompositeItem || sourceItem is PlaceholderItem)
                            {                                
                                duration = duration + gapAtRight;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mute audio.
        /// </summary>
        /// <param name="audioItem">Audio item.</param>
        internal static void MuteAudio(AudioItem audioItem)
        {
            if (audioItem != null)
            {
                // Looks up the audio-level effect among BasicEffects; without one the item is left
                // as is.
                EffectItem effectItem = audioItem.BasicEffects.FirstOrDefault(item => item.NeeGuid == EffectGuids.AudioLevelEffect);
                if (effectItem != null)
                {
                    // Keyframing is turned off and the first effect property is set to its
                    // minimum, so one lowest level applies to the whole item.
                    effectItem.IsKeyFrameEnable = false;
                    FXPropertyDouble fxPropDouble = effectItem.EffectProperty.Properties[0] as FXPropertyDouble;
                    fxPropDouble.Value = fxPropDouble.Min;
                }
            }
        }

        /// <summary>
        /// Update source item transitions.
        /// </summary>
        /// <param name="sourceItem">Source item.</param>
        /// <param name="moveOffset">Move offset.</param>
        internal static void UpdateSourceItemTransitions(SourceItem sourceItem, long moveOffset)
        {
            // A null item or zero offset leaves the transitions untouched.
            if (sourceItem != null && moveOffset != 0)
            {
                if (sourceItem.FadeOutTransition != null)
                {
                    long newFadeOutStartTime = sourceItem.FadeOutTransition.StartTime + moveOffset;
                    // The fade-out may not begin before this bound: the end of the fade-in, or the
                    // item start when there is no fade-in.
                    long fadeOutEndTime = sourceItem.FadeInTransition != null ? sourceItem.FadeInTransition.StartTime + sourceItem.FadeInTransition.Duration : sourceItem.StartTime;
                    // Moved fade-out entirely before the bound is removed; one straddling it is
                    // head-trimmed and starts at the bound; otherwise it simply moves. Example:
                    // bound 120, fade-out at 90 length 40, offset +10 gives start 100, end 140, so
                    // trim 20 and start at 120.
                    if (newFadeOutStartTime + sourceItem.FadeOutTransition.Duration <= fadeOutEndTime)
                    {
                        sourceItem.FadeOutTransition = null;
                    }
                    else if (newFadeOutStartTime < fadeOutEndTime)
                    {
                        sourceItem.FadeOutTransition.Trim(true, fadeOutEndTime - newFadeOutStartTime, false, 0);
                        sourceItem.FadeOutTransition.StartTime = fadeOutEndTime;
                    }
                    else
                    {
                        sourceItem.FadeOutTransition.StartTime = newFadeOutStartTime;
                    }
                }

                // If the fade-in now reaches past the item's end, it is trimmed by the overrun.
                // Example: item ends 300, fade-in ends 320, trim 20.
                if (sourceItem.FadeInTransition != null && sourceItem.StartTime + sourceItem.Duration < sourceItem.FadeInTransition.StartTime + sourceItem.FadeInTransition.Duration)
                {
                    long offset = (sourceItem.FadeInTransition.StartTime + sourceItem.FadeInTransition.Duration) - (sourceItem.StartTime + sourceItem.Duration);
                    sourceItem.FadeInTransition.Trim(false, offset, false, 0);
                }
            }
        }

        
        /// <summary>
        /// Handle media time.
        /// </summary>
        /// <param name='sourceItem'>
        /// The source item.
        /// </param>
        /// <param name='mediaStartFrameTime'>
        /// Media startFrameTime.
        /// </param>
        /// <param name='mediaFrameDuration'>
        /// Media frameDuration.
        /// </param>
        internal static void HandleMediaTimeMarkInMarkOut(SourceItem sourceItem, ref long mediaStartFrameTime, ref long mediaFrameDuration)
        {
            // Acts only when the parent timeline has an enabled workspace. Cases are tested in
            // order: item spans both marks, item crosses MarkIn, item ends past MarkOut. The new
            // duration comes from sourceItem.Duration, not the passed mediaFrameDuration.
            if (sourceItem != null)
            {
                Timeline timeline = sourceItem.FindParent<Timeline>();
                if (timeline != null && timeline.IsWorkspaceEnabled)
                {
                    long MarkIn = timeline.MarkIn;
                    long MarkOut = timeline.MarkOut;

                    if (sourceItem.StartTime < MarkIn && (sourceItem.StartTime + sourceItem.Duration) > MarkOut)
                    {
                        // Both ends cut. Example: item 50..250, MarkIn 100, MarkOut 200 gives gap
                        // 100, media start +50, duration 100.
                        long gapDuration = MarkIn - sourceItem.StartTime + (sourceItem.StartTime + sourceItem.Duration - MarkOut);
                        mediaStartFrameTime = mediaStartFrameTime + MarkIn - sourceItem.StartTime;
                        mediaFrameDuration = sourceItem.Duration - gapDuration;
                    }
                    else if (sourceItem.StartTime < MarkIn && (sourceItem.StartTime + sourceItem.Duration) > MarkIn)
                    {
                        // Head cut only. Example: item 50..150, MarkIn 100 gives media start +50,
                        // duration 50.
                        long gapDuration = MarkIn - sourceItem.StartTime;
                        mediaStartFrameTime = mediaStartFrameTime + MarkIn - sourceItem.StartTime;
                        mediaFrameDuration = sourceItem.Duration - gapDuration;
                    }
                    else if ((sourceItem.StartTime + sourceItem.Duration) > MarkOut)
                    {
                        // Tail cut only, so the media start is kept. Example: item 150..250,
                        // MarkOut 200 gives duration 50.
                        long gapDuration = (sourceItem.StartTime + sourceItem.Duration) - MarkOut;
                        mediaFrameDuration = sourceItem.Duration - gapDuration;
                    }
                }
            }
        }
        
        /// <summary>
        /// Items still waiting for a linkage partner, held weakly so the list does not keep them
        /// alive; collected entries are removed during the next scan.
        /// </summary>
        private static List<WeakReference> PreLinkageItems = new List<WeakReference>();

#region handle rebuild item public event.

        /// <summary>
        /// The incoming item replaces a pending entry with the same BuddyItem. If the two buddies
        /// are each other's LinkedItem, it links with that entry and the entry is removed.
        /// Otherwise it is added as pending. Items whose BuddyItem is null never match an entry.
        /// </summary>
        internal static void OnLinkageItemChanged(object sender, LinkageItemChangedEventArgs e)
        {
            SourceItem sourceItem = e.SourceItem;
            bool foundItem = false;
            for (int i = 0; i < PreLinkageItems.Count; i++)
            {
                WeakReference target = PreLinkageItems[i];
                SourceItem preSourceItem = target.Target as SourceItem;
                if (preSourceItem == null) // weakreference被回收
                {
                    PreLinkageItems.Remove(target); // 去除引用
                    // Steps back so the element that shifted into this slot after removal is still
                    // checked.
                    i--;
                }
                else if (preSourceItem.BuddyItem != null && sourceItem.BuddyItem != null)
                {
                    if (preSourceItem.BuddyItem == sourceItem.BuddyItem && preSourceItem != sourceItem) // 通过buddyItem比较相同后，替换成可用item
                    {
                        PreLinkageItems[i] = new WeakReference(sourceItem);
                        foundItem = true;
                        break;
                    }
                    else if (preSourceItem.BuddyItem.LinkedItem == sourceItem.BuddyItem && preSourceItem.BuddyItem == sourceItem.BuddyItem.LinkedItem) // 相互匹配，关联起来
                    {
                        // Both items point at each other and drop their buddy, so neither can be
                        // matched again through the pending list.
                        sourceItem.LinkedItem = preSourceItem;
                        sourceItem.BuddyItem = null;

                        preSourceItem.LinkedItem = sourceItem;
                        preSourceItem.BuddyItem = null;

                        foundItem = true;
                        PreLinkageItems.Remove(target);
                        break;
                    }

                }

            }
            if (!foundItem)
            {
                PreLinkageItems.Add(new WeakReference(sourceItem));
            }
        }

        /// <summary>
        /// Two effect items count as equal when they are the same reference or have the same
        /// Priority; a single null never equals a non-null item.
        /// </summary>
        internal class EffectPriorityEqualityComparer : IEqualityComparer<EffectItem>
        {
            public bool Equals(EffectItem x, EffectItem y)
            {
                if (object.ReferenceEquals(x, y))
                {
                    return true;
                }

                if (x == null || y == null)
                {
                    return false;
                }

                if (x.Priority != y.Priority)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// A constant hash puts every item in one bucket, so hash-based lookups fall back to
            /// Equals and stay consistent with the Priority-only equality.
            /// </summary>
            public int GetHashCode(EffectItem obj)
            {
                return 0;
            }
        }
#endregion

        /// <summary>
        /// Rebinds every keyframe of a non-custom basic effect to one COM object's dynamic property
        /// manager; AudioLevel maps to manager type 0, other types use their enum value. Visible:
        /// managers from NeEffectCOM, then NeEffectCOMInvisible is cleared. Hidden: managers from
        /// NeEffectCOMInvisible, and NeEffectCOM's manager is reset from a fresh effect with the
        /// same GUID. Exceptions in the try blocks are swallowed.
        /// </summary>
        internal static void ResetBasicEffectFxPropertyConfig(bool isVisible, BasicEffectItem basicEffectItem)
        {
            if (basicEffectItem != null && basicEffectItem.EffectType != EffectType.Custom)
            {
                uint manaType = (uint)(basicEffectItem.EffectType == EffectType.AudioLevel ? 0 : basicEffectItem.EffectType);
                if (isVisible) //以NeEffectCOMInvisible的reset为准
                {
                    try
                    {
                        IFXDynamicPropertyManager propMan = ((IFXPropertyConfigEx)basicEffectItem.NeEffectCOM.PropertyConfig).GetDynamicPropertyManager(manaType);
                        foreach (KeyFrame keyFrame in basicEffectItem.KeyFrameSet.KeyFrames)
                        {
                            if (keyFrame.IsEnable)
                            {
                                // Enabled keyframes are switched off around the assignment and
                                // back on; disabled ones only receive the manager.
                                keyFrame.IsEnable = false;
                                keyFrame.PropertySet.FXPropertyManager = propMan;
                                keyFrame.IsEnable = true;
                            }
                            else
                            {
                                keyFrame.PropertySet.FXPropertyManager = propMan;
                            }
                        }
                    }
                    catch { }
                    // 先赋值，才会更新属性
                    basicEffectItem.NeEffectCOMInvisible = null;
                    // Runs even when the try block above threw, so the invisible object is always
                    // cleared in the visible case.
                    basicEffectItem.UpdateEffectPropery();
                }
                else //以NeEffectCOM的reset为准，确保当前的NeEffectCOM有此效果的属性配置副本
                {
                    try
                    {
                        IFXDynamicPropertyManager propMan = ((IFXPropertyConfigEx)basicEffectItem.NeEffectCOMInvisible.PropertyConfig).GetDynamicPropertyManager(manaType);
                        foreach (KeyFrame keyFrame in basicEffectItem.KeyFrameSet.KeyFrames)
                        {
                            if (keyFrame.IsEnable)
                            {
                                keyFrame.IsEnable = false;
                                keyFrame.PropertySet.FXPropertyManager = propMan;
                                keyFrame.IsEnable = true;
                            }
                            else
                            {
                                keyFrame.PropertySet.FXPropertyManager = propMan;
                            }
                        }

                        // 打副本
                        IFXDynamicPropertyManager cusPropMan = ((IFXPropertyConfigEx)basicEffectItem.NeEffectCOM.PropertyConfig).GetDynamicPropertyManager(manaType);
                        IFXDynamicPropertyManager initPropMan;
                        // A temporary effect created with the same GUID supplies the initial
                        // property values; it is released right after the copy when it is a COM
                        // object.
                        NeTimelineEffectClass tempEeCom = new NeTimelineEffectClass();
                        tempEeCom.GUID = basicEffectItem.NeeGuid;
                        initPropMan = ((IFXPropertyConfigEx)tempEeCom.PropertyConfig).GetDynamicPropertyManager(manaType);
                        cusPropMan.CopyFrom(initPropMan);

                        if (Marshal.IsComObject(tempEeCom)) Marshal.ReleaseComObject(tempEeCom);

                        // 先赋值，才会更新属性
                        basicEffectItem.UpdateEffectPropery();
                    }
                    catch { }
                }
            }
        }

        // 通过引用来拷贝，确保MergeSourceItem时同一个basicEffect对应的eeCom.PropertyConfig和NeEffectMgr合并后还是指向同一份
        // 内部会全部关键帧覆盖，带上当前时间轴值
        internal static void CopyBasicEffectFxPropertyConfig(BasicEffectItem toEffect, NEE.NeTimelineEffect neTimelineEffectCOM)
        {
            // Null arguments or a custom effect do nothing. The manager is taken from NeEffectCOM
            // when IsVisible, otherwise NeEffectCOMInvisible, and every keyframe is rebound to it;
            // exceptions are swallowed.
            if (toEffect != null && toEffect.EffectType != EffectType.Custom && neTimelineEffectCOM != null)
            {
                uint manaType = (uint)(toEffect.EffectType == EffectType.AudioLevel ? 0 : toEffect.EffectType); // AudioLevel是Fx的Type=0
                // 打副本
                try
                {
                    IFXDynamicPropertyManager eeComPropMgr = ((IFXPropertyConfigEx)(toEffect.IsVisible ? toEffect.NeEffectCOM : toEffect.NeEffectCOMInvisible).PropertyConfig).GetDynamicPropertyManager(manaType);
                    foreach (KeyFrame keyFrame in toEffect.KeyFrameSet.KeyFrames)
                    {
                        if (keyFrame.IsEnable)
                        {
                            keyFrame.IsEnable = false;
                            keyFrame.PropertySet.FXPropertyManager = eeComPropMgr;
                            keyFrame.IsEnable = true;
                        }
                        else
                        {
                            keyFrame.PropertySet.FXPropertyManager = eeComPropMgr;
                        }
                    }
                    // 先赋值，才会更新属性
                    toEffect.UpdateEffectPropery();
                }
                catch { }
            }
        }
    }
}
