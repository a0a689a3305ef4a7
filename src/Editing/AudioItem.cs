/*
 * A timeline item that plays one audio stream of a media asset. Its Duration is computed from the
 * native frame count minus both trims, scaled by zoom, and cannot be assigned. The public
 * constructor reads the stream index and length from the asset, applies the offsets, and adds the
 * default audio level effect. For music, it folds the trims into the native length when the
 * seamless license limit is not positive. The fade helpers place keyframes on that audio level
 * effect. Changing the stream index swaps in a rebuilt item on the parent track. Noise reduction
 * effects queue or start a parse of the stream.
 */
using System;
using System.Collections.Generic;

using SelleVan.AssetsManager;
using SelleVan.Assets.Interface;
using SelleVan.Common;
using SelleVan.Editing.Serialization;
using SelleVan.Movie.Interface;
using SelleVan.Utilities.UndoRedo;


namespace SelleVan.Editing
{
    public class AudioItem : AVFileItem
    {
        /// <summary>
        /// A value of 0 means the duration has not been read from the asset yet.
        /// </summary>
        private long _audioStreamDuration = 0;
        /// <summary>
        /// Created on first access through BeatMarkerManager.
        /// </summary>
        private MarkerManager _beatMarkerManager = null;
        private bool _isWaveFormVisible = true;


        public override AssetType AssetType
        {
            get
            {
                // Audio taken from a video asset reports Audio; any other asset type, such as
                // Music, is passed through unchanged.
                if (AssetID != null && AssetID.Type != AssetType.Video)
                {
                    return AssetID.Type;
                }
                return AssetType.Audio;
            }
        }

        public override ItemType ItemType { get { return ItemType.AudioItem; } }

        public bool IsSeamless
        {
            get
            {
                // True only for music items when the license limitation value for seamless music
                // mode is positive.
                return (AssetType == AssetType.Music &&
                    LicenseHelper.GetLimitationValue(Ellemex.License.LicenseLimitationId.SeamlessMusicMode, false, false) > 0);
            }
        }

        public override long Duration
        {
            get 
            {
                // Example: 1000 native frames with a left trim of 100 and a right trim of 200
                // leave 700 frames; at zoom 1.5 the duration is 1050.
                long audioDuration = NativeMediaDuration - LeftOffset - RightOffset;
                long duration = 0;
                // A ratio of exactly 1 skips the multiplication. The other branch truncates toward
                // zero, and the result is floored at 1 frame.
                if (Math.Abs(ZoomRatio - 1.0) <= Double.Epsilon)
                {
                    duration = audioDuration;
                }
                else
                {
                    duration = (long)(audioDuration * ZoomRatio);
                }
                if (duration < 1)
                {
                    return 1;
                }
                return duration;
            }
            set 
            {
                // The length changes only through LeftOffset, RightOffset and ZoomRatio.
                throw new InvalidOperationException("Setting the offset to change the duration of AudioItem");
            }
        }

        public long AudioStreamDuration
        {
            get 
            {
                // The getter keeps asking the asset while the cached value is 0, so an asset whose
                // stream length is 0 is queried on every read.
                if (_audioStreamDuration == 0 && MediaAsset != null)
                {
                    _audioStreamDuration = MediaAsset.AudioStreamDuration;
                }

                return _audioStreamDuration;

            }
            internal set 
            { 
                _audioStreamDuration = value; 
            }
        }

        /// <summary>
        /// Left offset in frame count
        /// </summary>
        public override long LeftOffset
        {
            get
            {
                return base.LeftOffset;
            }
            set
            {
                // Assignment is forwarded to the base only when the value changes.
                if (_leftOffset != value)
                {
                    base.LeftOffset = value;
                }
            }
        }



        /// <summary>
        /// Right offset in frame count
        /// </summary>
        public override long RightOffset
        {
            get
            {
                return base.RightOffset;              
            }
            set
            {
                if (_rightOffset != value)
                {
                    base.RightOffset = value;
                }
            }
        }


        internal override AssetType SupportedEffectType
        {
            get
            {
                return AssetType.AudioEffect;
            }
        }

    
        public bool IsWaveFormVisible
        {
            get
            {
                return _isWaveFormVisible;
            }
            set
            {
                if (_isWaveFormVisible != value)
                {
                    _isWaveFormVisible = value;
                    NotifyPropertyChanged("IsWaveFormVisible");
                }
            }
        }

        /// <summary>
        /// Created lazily with the item's current undo history; a history attached later is not
        /// copied to an existing manager.
        /// </summary>
        public MarkerManager BeatMarkerManager
        {
            get
            {
                if (_beatMarkerManager == null)
                {
                    _beatMarkerManager = new MarkerManager();
                    _beatMarkerManager.UndoHistory = this.UndoHistory;
                }
                return _beatMarkerManager;
            }
            internal set
            {
                _beatMarkerManager = value;
            }
        }



        /// <summary>
        /// The base receives a duration of 0 because Duration is derived. NativeMediaDuration must
        /// be set before the offsets, and the offsets before LoadBasicEffects, which sizes the
        /// level effect from Duration.
        /// </summary>
        public AudioItem(AssetId assetID, long startTime, double frameRate, long leftOffset, long rightOffset) :
            base(assetID, startTime, 0, frameRate)
        {
            this.StreamIndex = assetID.MediaAsset.AudioStreamIndex;
            this.NativeMediaDuration = RefTime.DurationToFrameCount(assetID.MediaAsset.AudioStreamDuration, frameRate);

            this.LeftOffset = leftOffset;
            this.RightOffset = rightOffset;

            this.LoadBasicEffects();
            if (assetID.Type == AssetType.Music)
            {
                this.CheckSeamlessMusic();
            }

        }

        /// <summary>
        /// Sets only the parent and frame rate; the asset, offsets and effects are left at their
        /// defaults.
        /// </summary>
        internal AudioItem(DataNode parent, double frameRate) : base()
        {
            this.Parent = parent;
            _frameRate = frameRate;
        }

        /// <summary>
        /// The copy constructor takes the stream duration through the getter, so it may read it
        /// from the source's asset. Beat markers are cloned only when the source has some;
        /// otherwise the copy builds an empty manager on first use. Reading the source's
        /// BeatMarkerManager creates one on the source if it had none.
        /// </summary>
        protected AudioItem(AudioItem audioItem)
            : base(audioItem)
        {
            _audioStreamDuration = audioItem.AudioStreamDuration;
            _isWaveFormVisible = audioItem._isWaveFormVisible;

            if (audioItem.BeatMarkerManager.ReadOnlyMarkers.Count > 0)
            {
                _beatMarkerManager = (MarkerManager)audioItem.BeatMarkerManager.Clone();
            }
        }

        /// <summary>
        /// Without the seamless license (a value of 0 or less), the trims are folded into the
        /// native length. For example, native 1000 with offsets 100 and 200 becomes native 700 with
        /// both offsets at 0.
        /// </summary>
        public void CheckSeamlessMusic()
        {
            if (LicenseHelper.GetLimitationValue(Ellemex.License.LicenseLimitationId.SeamlessMusicMode, false, false) <= 0)
            {
                long nativedMedialDuration = NativeMediaDuration - LeftOffset - RightOffset;
                this.NativeMediaDuration = nativedMedialDuration;
                this.LeftOffset = 0;
                this.RightOffset = 0;
            }
        }

        /// <summary>
        /// add a fade in keyframe
        /// </summary>
        public void AddFadeIn()
        {   
            // Duration is in frames, so Duration / FrameRate is the length in seconds. Items
            // shorter than one second get no fade.
            if(this.BasicEffects == null || FrameRate <= 0)
            {
                return;
            }
            if (Duration / FrameRate < 1.0)
            {
                return;
            }

            // The fade-in ends one second in, with the frame rate rounded to whole frames, or half
            // a second in for items under two seconds. At 30 fps, a 45-frame item gets its
            // keyframe at frame 15.
            long keyframePosition = (long)(FrameRate + 0.5);
            if (Duration / FrameRate < 2.0)
            {
                keyframePosition = (long)(FrameRate / 2.0);
            }

            // Only the first AudioLevel effect is handled; the method returns after it, whether or
            // not a keyframe was placed.
            foreach(EffectItem effectItem in this.BasicEffects)
            {
                if(effectItem.EffectType == EffectType.AudioLevel)
                {
                    if (!effectItem.IsKeyFrameSupport)
                    {
                        return;
                    }

                    // The keyframe must fall strictly inside the effect's keyframe range, or
                    // nothing changes.
                    if (keyframePosition <= effectItem.KeyFrameSet.StartPosition || keyframePosition >= effectItem.KeyFrameSet.EndPosition)
                    {
                        return;
                    }

                    if (!effectItem.IsKeyFrameEnable)
                    {
                        effectItem.IsKeyFrameEnable = true;
                    }
                    // An existing keyframe at that position is reused; otherwise one is created
                    // and looked up again.
                    KeyFrame keyFrame = effectItem.KeyFrameSet.GetEnableKeyFrame(keyframePosition);
                    if (keyFrame == null)
                    {
                        effectItem.CreateKeyFrame(keyframePosition);
                        keyFrame = effectItem.KeyFrameSet.GetEnableKeyFrame(keyframePosition);
                    }
                    //also select new created keyframe
                    if (keyFrame != null)
                    {
                        keyFrame.IsSelected = true;
                    }

                    // Non-sticky keyframes before the fade point are collected first and removed
                    // afterwards, so the KeyFrames sequence is not changed while it is being
                    // enumerated.
                    List<KeyFrame> deleteKeyFrames = new List<KeyFrame>();
                    foreach (KeyFrame keyFrameItem in effectItem.KeyFrameSet.KeyFrames)
                    {
                        if (!keyFrameItem.IsSticky)
                        {
                            if (keyFrameItem.Position < keyframePosition)
                            {
                                deleteKeyFrames.Add(keyFrameItem);
                            }
                        }
                    }
                    foreach (KeyFrame deleteKeyFrame in deleteKeyFrames)
                    {
                        effectItem.RemoveKeyFrame(deleteKeyFrame);
                    }
                    deleteKeyFrames.Clear();
                    // The sticky keyframe at the start is set to 0, so the level ramps from 0 up
                    // to the new keyframe.
                    effectItem.KeyFrameSet.BeginStickyKeyFrame.Value = 0;
                    return;
                }
            }
            
            
        }

        /// <summary>
        /// add a fade out keyframe
        /// </summary>
        public void AddFadeOut()
        {
            if (this.BasicEffects == null || FrameRate <= 0)
            {
                return;
            }

            if (Duration / FrameRate < 1.0)
            {
                return;
            }
            
            // The position mirrors the fade-in from the end. At 30 fps, a 300-frame item gets
            // frame 270, and a 45-frame item gets 45 - 15 = 30.
            long keyframePosition = Duration - (long)(FrameRate + 0.5);
            if (Duration / FrameRate < 2.0)
            {
                keyframePosition = Duration - (long)(FrameRate / 2.0);
            }

            foreach (EffectItem effectItem in this.BasicEffects)
            {
                if (effectItem.EffectType == EffectType.AudioLevel)
                {
                    if (!effectItem.IsKeyFrameSupport)
                    {
                        return;
                    }

                    if (keyframePosition <= effectItem.KeyFrameSet.StartPosition || keyframePosition >= effectItem.KeyFrameSet.EndPosition)
                    {
                        return;
                    }

                    if (!effectItem.IsKeyFrameEnable)
                    {
                        effectItem.IsKeyFrameEnable = true;
                    }
                    KeyFrame keyFrame = effectItem.KeyFrameSet.GetEnableKeyFrame(keyframePosition);
                    if (keyFrame == null)
                    {
                        effectItem.CreateKeyFrame(keyframePosition);
                        keyFrame = effectItem.KeyFrameSet.GetEnableKeyFrame(keyframePosition);
                    }
                    //also select new created keyframe
                    if (keyFrame != null)
                    {
                        keyFrame.IsSelected = true;
                    }

                    // This time, non-sticky keyframes after the fade point are removed, and the
                    // sticky end keyframe is set to 0.
                    List<KeyFrame> deleteKeyFrames = new List<KeyFrame>();
                    foreach (KeyFrame keyFrameItem in effectItem.KeyFrameSet.KeyFrames)
                    {
                        if (!keyFrameItem.IsSticky)
                        {
                            if (keyFrameItem.Position > keyframePosition)
                            {
                                deleteKeyFrames.Add(keyFrameItem);
                            }
                        }
                    }
                    foreach (KeyFrame deleteKeyFrame in deleteKeyFrames)
                    {
                        effectItem.RemoveKeyFrame(deleteKeyFrame);
                    }
                    deleteKeyFrames.Clear();
                    effectItem.KeyFrameSet.EndStickyKeyFrame.Value = 0;
                    return;
                }
            }


        }

        /// <summary>
        /// Nothing happens when the index is unchanged or the item is not inside an AudioTrack.
        /// </summary>
        public void ChangeAudioStreamIndex(int newIndex)
        {
            if (this.StreamIndex == newIndex)
            {
                return;
            }
            AudioTrack audioTrack = FindParent<AudioTrack>();
            if (audioTrack == null)
            {
                return;
            }

            if (this.MediaAsset != null)
            {
                // The new index is written to the shared media asset first, because the AudioItem
                // constructor reads the stream index and length from it.
                this.MediaAsset.AudioStreamIndex = newIndex;
                // Only the asset, start time, offsets, selection and link carry over. The
                // constructor gives the new item fresh basic effects.
                AudioItem item = new AudioItem(this.AssetID, StartTime, FrameRate, LeftOffset, RightOffset);
                item.IsSelected = true;
                // The link to the source item is broken in both directions before removal and
                // restored to the new item after insertion.
                SourceItem original = LinkedItem;
                if (original != null)
                {
                    original.LinkedItem = null;
                    LinkedItem = null;
                }
                // The new item is inserted in Forced mode after this one is removed.
                audioTrack.Remove(this, TrackOperateMode.Forced, true);
                audioTrack.Insert(item, TrackOperateMode.Forced);
                if (original != null)
                {
                    original.LinkedItem = item;
                    item.LinkedItem = original;
                }
            }

        }

        public override object Clone()
        {
            return new AudioItem(this);
        }


        /// <summary>
        /// Adds the audio level effect only when no basic effects exist, spanning the item's
        /// current start and Duration.
        /// </summary>
        internal override void LoadBasicEffects()
        {
            if (this.BasicEffects.Count == 0)
            {
                AssetId effectAssetID = LibraryHelper.GetEffectAssetId(EffectGuids.AudioLevelEffect, -1);
                EffectItem item = new BasicEffectItem(effectAssetID, EffectGuids.AudioLevelEffect, this.StartTime, this.Duration, FrameRate, NVResources.Strings.EditingAudioLevel, EffectType.AudioLevel);
                this.AddBasicEffect(item);
            }

            
        }


        public override bool AddCustomEffect(EffectItem effectItem)
        {
            // Nothing extra happens unless the base accepts the effect.
            if (base.AddCustomEffect(effectItem))
            {
                if (EffectGuids.IsNoiseReductionEffct(effectItem.NeeGuid))
                {
                    // While loading, each file name and stream index pair is queued at most once
                    // in NeedParseAudios instead of being parsed right away.
                    if (EditingSolution.CurrentStatus == Editing.Interface.EditingStatus.IsInLoading)
                    {
                        bool isDuplicated = false;
                        foreach (var pair in EditingSolution.NeedParseAudios)
                        {
                            if (pair.Key == this.FullName && pair.Value == this.StreamIndex)
                            {
                                isDuplicated = true;
                                break;
                            }
                        }

                        if (!isDuplicated)
                        {
                            EditingSolution.NeedParseAudios.Add(new KeyValuePair<string, int>(this.FullName, this.StreamIndex));

                        }
                    }
                    else
                    {
                        // Outside loading the stream is parsed asynchronously. The callback undoes
                        // the latest history step without keeping it for redo; when it runs is up
                        // to the parser.
                        AudioStreamParser.Instance.RunAsync(this.FullName, this.StreamIndex, () =>
                        {
                            UndoHistory.UndoWithoutRedo();
                        });
                    }


                }
                return true;
            }

            return false;
        }

        public override void ResetAssetID(AssetId assetID)
        {
            IMediaAsset mediaAsset = assetID.MediaAsset;

            // A new asset without an audio stream length above 0 is ignored entirely, and the item
            // keeps its old asset.
            if (mediaAsset != null && mediaAsset.AudioStreamDuration > 0)
            {
                if (this.MediaAsset != null)
                {
                    // NativeMediaDuration is recomputed only when there was no previous asset or
                    // the stream lengths differ.
                    if (this.MediaAsset.AudioStreamDuration != mediaAsset.AudioStreamDuration)
                    {
                        this.NativeMediaDuration = RefTime.DurationToFrameCount(mediaAsset.AudioStreamDuration, FrameRate);
                    }
                }
                else 
                {
                    this.NativeMediaDuration = RefTime.DurationToFrameCount(mediaAsset.AudioStreamDuration, FrameRate);
                }
                
                // The stream index and full name are taken from the new asset before the base
                // switches the asset ID.
                this.StreamIndex = mediaAsset.AudioStreamIndex;
                this.FullName = mediaAsset.FullName;
                base.ResetAssetID(assetID);
            }
        }


        protected override void OnPostTrim(bool isLeftTrim, long offset)
        {
            // Beat markers are trimmed only if their manager was ever created, using the Duration
            // read at this point.
            if (_beatMarkerManager != null)
            {
                _beatMarkerManager.TrimMarkers(isLeftTrim, offset, Duration);
            }
            base.OnPostTrim(isLeftTrim, offset);
        }
    }
}
