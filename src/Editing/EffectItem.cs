using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

using NEE;
using SelleVan.Assets.Interface;
using SelleVan.Common;
using SelleVan.Movie.Interface;
using SelleVan.Utilities.UndoRedo;

namespace SelleVan.Editing
{
    /// <summary>
    /// An effect on a clip (basic or custom) or on the effect track. It owns the engine effect object;
    /// its values are kept by the keyframes built from the effect's FX property configuration, the
    /// begin keyframe holding the values of an effect without keyframes (EffectProperty). Keyframe
    /// positions are frames inside the effect, mapped to the engine's 0..1 range.
    /// </summary>
    public class EffectItem : VisualItem, ICustomizableItem
    {
        #region private member
        private Guid _neeGuid = Guid.Empty;
        private NeTimelineEffect _neEffectCOM = null;
        /// <summary>
        /// False when the engine object was handed over by SetNeEffectCOM (basic effects share one).
        /// </summary>
        private bool _isOwnNeEffectCOM = true;
        private PropertySet _effectProperty;
        private KeyFrameSet _keyFrameSet;
        private EffectType _effectType = EffectType.Custom;
        private bool _isVisible = true;
        private bool _isKeyFrameEnable;
        private bool _isApplyToAll;
        private bool _isPropertyExpanded;
        private bool _isModified;
        private int _priority;
        private string _customName;
        private InterpolateMethod _interpolateMethod = InterpolateMethod.Linear;
        #endregion

        #region The constructor and destructor

        public EffectItem(AssetId assetID, Guid neeGuid, long startTime, long duration, double frameRate)
            : base(assetID, startTime, duration, frameRate)
        {
            _neeGuid = neeGuid;
            if (assetID != null && assetID.EffectAsset != null && !string.IsNullOrEmpty(assetID.EffectAsset.DraggingCustomName))
            {
                _customName = assetID.EffectAsset.DraggingCustomName;
            }
        }

        internal EffectItem(DataNode parent, double frameRate)
        {
            this.Parent = parent;
            this._frameRate = frameRate;
        }

        protected EffectItem(EffectItem effectItem)
            : base(effectItem)
        {
            _neeGuid = effectItem.NeeGuid;
            _effectType = effectItem.EffectType;
            _isVisible = effectItem.IsVisible;
            _isApplyToAll = effectItem.IsApplyToAll;
            _isPropertyExpanded = effectItem.IsPropertyExpanded;
            _isModified = effectItem._isModified;
            _priority = effectItem.Priority;
            _customName = effectItem.CustomName;
            _interpolateMethod = effectItem.InterpolateMethod;

            // Until its keyframes are built the source holds the effect's defaults, which a new
            // engine object has too. The end keyframe comes with IsKeyFrameEnable, so that the
            // copied one lands on it.
            if (effectItem._keyFrameSet != null)
            {
                this.IsKeyFrameEnable = effectItem.IsKeyFrameEnable;
                this.KeyFrameSet.CopyFromKeyFrames(effectItem.KeyFrameSet.KeyFrames);
            }
        }

        #endregion

        #region Properties

        public override ItemType ItemType
        {
            get { return ItemType.EffectItem; }
        }

        public override string Name
        {
            get
            {
                if (this.IsCustom)
                {
                    return this.CustomName;
                }

                return string.IsNullOrEmpty(base.Name) && this.EffectAsset != null ? this.EffectAsset.Name : base.Name;
            }
            set { base.Name = value; }
        }

        /// <summary>
        /// The effect lasts as long as the (zoomed) media it is put on, less its offsets.
        /// </summary>
        public override long Duration
        {
            get
            {
                long duration = (IsZoomed ? TotalFrameDuration : NativeMediaDuration) - LeftOffset - RightOffset;
                return (duration < 1) ? 1 : duration;
            }
            set
            {
                throw new InvalidOperationException("Setting the offset to change the duration of EffectItem");
            }
        }

        public override long LeftOffset
        {
            get { return base.LeftOffset; }
            set
            {
                long offset = value - base.LeftOffset;
                if (offset != 0)
                {
                    bool isFollowing = IsKeyFrameFollowing;
                    // values at the new begin, read before the keyframes move
                    PropertySet beginValues = isFollowing && offset > 0 ? LoadValuesAt(offset) : null;
                    base.LeftOffset = value;
                    if (isFollowing)
                    {
                        _keyFrameSet.TrimLeftKeyFrames(offset, beginValues);
                        EnableKeyFramesInRange();
                    }
                    else
                    {
                        UpdateKeyFramePositions();
                    }
                }
            }
        }

        public override long RightOffset
        {
            get { return base.RightOffset; }
            set
            {
                long offset = value - base.RightOffset;
                if (offset != 0)
                {
                    bool isFollowing = IsKeyFrameFollowing;
                    // values at the new end, read before the keyframes move
                    PropertySet endValues = isFollowing && offset > 0 ? LoadValuesAt(_keyFrameSet.EndPosition - offset) : null;
                    base.RightOffset = value;
                    if (isFollowing)
                    {
                        _keyFrameSet.TrimRightKeyFrames(offset, endValues);
                        EnableKeyFramesInRange();
                    }
                    else
                    {
                        UpdateKeyFramePositions();
                    }
                }
            }
        }

        public override long NativeMediaDuration
        {
            get { return base.NativeMediaDuration; }
            internal set
            {
                long duration = Duration;
                base.NativeMediaDuration = value;
                UpdateKeyFramesToDuration(duration);
            }
        }

        public override long TotalFrameDuration
        {
            get { return base.TotalFrameDuration; }
            set
            {
                long duration = Duration;
                base.TotalFrameDuration = value;
                UpdateKeyFramesToDuration(duration);
            }
        }

        public Guid NeeGuid
        {
            get
            {
                if (_neeGuid == Guid.Empty && this.EffectAsset != null)
                {
                    _neeGuid = this.EffectAsset.NeeGuid;
                }

                return _neeGuid;
            }
            internal set
            {
                _neeGuid = value;
            }
        }

        public EffectType EffectType
        {
            get { return _effectType; }
            internal set { _effectType = value; }
        }

        public string CustomName
        {
            get
            {
                return _customName;
            }
            set
            {
                _customName = value;
                NotifyPropertyChanged("Name");
            }
        }

        public bool IsCustom
        {
            get { return !string.IsNullOrEmpty(_customName); }
        }

        /// <summary>
        /// Whether the effect is applied; a hidden custom effect is left out of the engine timeline.
        /// </summary>
        public virtual bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible != value)
                {
                    ObjectUndoUnit.SetProperty(this, "IsVisible", _isVisible, value);
                    _isVisible = value;
                    NotifyPropertyChanged("IsVisible");
                }
            }
        }

        /// <summary>
        /// Turning keyframes on adds the end keyframe with the begin values; turning them off keeps
        /// the begin keyframe alone. In undo and redo the keyframe set replays its own changes.
        /// </summary>
        public bool IsKeyFrameEnable
        {
            get { return _isKeyFrameEnable; }
            set
            {
                if (_isKeyFrameEnable != value)
                {
                    ObjectUndoUnit.SetProperty(this, "IsKeyFrameEnable", _isKeyFrameEnable, value);
                    _isKeyFrameEnable = value;

                    if (UndoHistory == null || !UndoHistory.IsInUndoRedo)
                    {
                        if (value)
                        {
                            if (KeyFrameSet.EndStickyKeyFrame == null)
                            {
                                KeyFrameSet.AddStickyKeyFrame(KeyFrameSet.EndPosition);
                                KeyFrameSet.EndStickyKeyFrame.CopyFrom(KeyFrameSet.BeginStickyKeyFrame);
                            }
                        }
                        else
                        {
                            KeyFrameSet.RemoveAllKeyFrameExceptBegin();
                        }
                    }

                    NotifyPropertyChanged("IsKeyFrameEnable");
                }
            }
        }

        /// <summary>
        /// Sets the flag alone, for keyframes loaded from the engine with their end keyframe.
        /// </summary>
        internal bool IsKeyFrameEnableInternal
        {
            get { return _isKeyFrameEnable; }
            set { _isKeyFrameEnable = value; }
        }

        public bool IsKeyFrameSupport
        {
            get { return this.EffectProperty != null && this.EffectProperty.IsKeyFrameSupport; }
        }

        public bool IsApplyToAll
        {
            get { return _isApplyToAll; }
            set
            {
                if (_isApplyToAll != value)
                {
                    ObjectUndoUnit.SetProperty(this, "IsApplyToAll", _isApplyToAll, value);
                    _isApplyToAll = value;
                    NotifyPropertyChanged("IsApplyToAll");
                }
            }
        }

        public bool IsPropertyExpanded
        {
            get { return _isPropertyExpanded; }
            set
            {
                if (_isPropertyExpanded != value)
                {
                    _isPropertyExpanded = value;
                    NotifyPropertyChanged("IsPropertyExpanded");
                }
            }
        }

        public int Priority
        {
            get { return _priority; }
            set
            {
                if (_priority != value)
                {
                    _priority = value;
                    NotifyPropertyChanged("Priority");
                }
            }
        }

        public InterpolateMethod InterpolateMethod
        {
            get { return _interpolateMethod; }
            set
            {
                if (_interpolateMethod != value)
                {
                    ObjectUndoUnit.SetProperty(this, "InterpolateMethod", _interpolateMethod, value);
                    _interpolateMethod = value;
                    if (_keyFrameSet != null)
                    {
                        foreach (KeyFrame keyFrame in _keyFrameSet.KeyFrames)
                        {
                            if (keyFrame.PropertySet != null)
                            {
                                keyFrame.PropertySet.InterpolateMethod = value;
                            }
                        }
                    }
                    NotifyPropertyChanged("InterpolateMethod");
                }
            }
        }

        /// <summary>
        /// True when the effect differs from the effect as it comes: hidden, keyframed or with
        /// changed values (or marked so when read from the engine).
        /// </summary>
        public bool IsModified
        {
            get
            {
                return _isModified || !IsVisible || IsKeyFrameEnable
                    || (this.EffectProperty != null && this.EffectProperty.IsModified);
            }
            internal set { _isModified = value; }
        }

        /// <summary>
        /// The values of the effect at its begin, which are its values all along while keyframes are
        /// off. Setting null makes it be taken again from the begin keyframe.
        /// </summary>
        public PropertySet EffectProperty
        {
            get
            {
                if (_effectProperty == null && this.KeyFrameSet.BeginStickyKeyFrame != null)
                {
                    _effectProperty = this.KeyFrameSet.BeginStickyKeyFrame.PropertySet;
                }

                return _effectProperty;
            }
            internal set
            {
                _effectProperty = value;
            }
        }

        /// <summary>
        /// The keyframes of the effect, beginning with the begin keyframe at 0.
        /// </summary>
        public KeyFrameSet KeyFrameSet
        {
            get
            {
                if (_keyFrameSet == null)
                {
                    // built without history, so that the begin keyframe is not an undoable insert
                    _keyFrameSet = new KeyFrameSet(this);
                    _keyFrameSet.AddStickyKeyFrame(_keyFrameSet.StartPosition);
                    _keyFrameSet.PropertyChanged += KeyFrameSet_PropertyChanged;
                }

                if (_keyFrameSet.UndoHistory == null && this.UndoHistory != null)
                {
                    _keyFrameSet.UndoHistory = this.UndoHistory;
                }

                return _keyFrameSet;
            }
        }

        /// <summary>
        /// The engine effect object, created from NeeGuid when first needed.
        /// </summary>
        internal NeTimelineEffect NeEffectCOM
        {
            get
            {
                if (_neEffectCOM == null && this.NeeGuid != Guid.Empty)
                {
                    _neEffectCOM = new NeTimelineEffectClass
                    {
                        GUID = this.NeeGuid
                    } as NeTimelineEffect;
                    _isOwnNeEffectCOM = true;
                }

                return _neEffectCOM;
            }
        }

        /// <summary>
        /// The FX property configuration that holds the effect's values.
        /// </summary>
        internal virtual NFX.IFXPropertyConfig FXPropertyConfig
        {
            get
            {
                return this.NeEffectCOM == null ? null : ((INeTimelineEffect)this.NeEffectCOM).PropertyConfig;
            }
        }

        /// <summary>
        /// Keyframes other than the begin one follow the effect's length, except while undo or redo
        /// replays their own changes.
        /// </summary>
        private bool IsKeyFrameFollowing
        {
            get
            {
                return _keyFrameSet != null && _keyFrameSet.KeyFrames.Count > 1
                    && (UndoHistory == null || !UndoHistory.IsInUndoRedo);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Uses the given engine object (shared by the basic effects of a clip). With reset, the values
        /// and keyframes are taken again from it; otherwise the caller moves the keyframes over.
        /// </summary>
        internal void SetNeEffectCOM(NeTimelineEffect neEffectCOM, bool isReset = true)
        {
            if (_neEffectCOM != neEffectCOM)
            {
                _neEffectCOM = neEffectCOM;
                _isOwnNeEffectCOM = false;

                if (isReset)
                {
                    ReSetEffectProperty();
                }
            }
        }

        /// <summary>
        /// Drops the values and keyframes, to be built again from the FX property configuration.
        /// </summary>
        internal void ReSetEffectProperty()
        {
            if (_keyFrameSet != null)
            {
                _keyFrameSet.PropertyChanged -= KeyFrameSet_PropertyChanged;
                _keyFrameSet = null;
            }

            _effectProperty = null;
        }

        /// <summary>
        /// Takes EffectProperty again from the keyframes, after they have been moved to another
        /// configuration or given other values.
        /// </summary>
        internal void UpdateEffectPropery()
        {
            this.EffectProperty = null;
            NotifyPropertyChanged("EffectProperty");
        }

        /// <summary>
        /// Copies the values and keyframes of an engine effect into this effect.
        /// </summary>
        internal void CopyPropertyConfigFrom(NeTimelineEffect neEffect)
        {
            if (neEffect == null || this.FXPropertyConfig == null)
            {
                return;
            }

            NFX.IFXPropertyConfig config = ((INeTimelineEffect)neEffect).PropertyConfig;
            if (this.EffectType == EffectType.Custom)
            {
                this.FXPropertyConfig.CopyFrom(config);
            }
            else
            {
                uint index = (this.EffectType == EffectType.AudioLevel) ? 0 : (uint)this.EffectType;
                ((NFX.IFXPropertyConfigEx)this.FXPropertyConfig).GetDynamicPropertyManager(index)
                    .CopyFrom(((NFX.IFXPropertyConfigEx)config).GetDynamicPropertyManager(index));
            }

            ReSetEffectProperty();
            this.KeyFrameSet.LoadFromNee(this.FXPropertyConfig);
            _isKeyFrameEnable = this.KeyFrameSet.EndStickyKeyFrame != null;
            NotifyPropertyChanged("EffectProperty");
        }

        /// <summary>
        /// Maps a frame inside the effect (0 .. its last frame) to the engine's 0..1.
        /// </summary>
        internal double PositionToFX(long position)
        {
            long end = LastPosition;
            return end > 0 ? (double)position / end : 0.0;
        }

        /// <summary>
        /// Maps an engine position 0..1 to the nearest frame inside the effect.
        /// </summary>
        internal long FXToPosition(double position)
        {
            return (long)Math.Round(position * LastPosition);
        }

        /// <summary>
        /// Creates (or enables) a keyframe at the frame position inside the effect.
        /// </summary>
        public KeyFrame CreateKeyFrame(long position)
        {
            return this.KeyFrameSet.GetOrCreateKeyFrame(position);
        }

        public void RemoveKeyFrame(KeyFrame keyFrame)
        {
            this.KeyFrameSet.RemoveKeyFrame(keyFrame);
        }

        /// <summary>
        /// Keyframes are pasted at the timeline's current time, which must lie inside the effect.
        /// </summary>
        public bool CanInsertKeyframes(IList<KeyFrame> keyFrames)
        {
            if (keyFrames == null || keyFrames.Count == 0 || !this.IsKeyFrameSupport)
            {
                return false;
            }

            long position = CurrentPosition;
            return position >= this.KeyFrameSet.StartPosition && position <= this.KeyFrameSet.EndPosition;
        }

        /// <summary>
        /// Pastes copied keyframes so that the first lands at the current time and the others keep
        /// their distance to it; those falling outside the effect are left out.
        /// </summary>
        public void InsertKeyframes(IList<KeyFrame> keyFrames)
        {
            if (!CanInsertKeyframes(keyFrames))
            {
                return;
            }

            long first = long.MaxValue;
            foreach (KeyFrame keyFrame in keyFrames)
            {
                first = Math.Min(first, keyFrame.Position);
            }

            long offset = CurrentPosition - first;
            this.IsKeyFrameEnable = true;
            foreach (KeyFrame keyFrame in keyFrames)
            {
                long position = keyFrame.Position + offset;
                if (position >= this.KeyFrameSet.StartPosition && position <= this.KeyFrameSet.EndPosition)
                {
                    KeyFrame target = this.KeyFrameSet.GetOrCreateKeyFrame(position);
                    if (target != null)
                    {
                        target.CopyFrom(keyFrame);
                    }
                }
            }
        }

        /// <summary>
        /// The last frame inside the effect, as KeyFrameSet.EndPosition.
        /// </summary>
        private long LastPosition
        {
            get { return this.Duration > 1 ? this.Duration - 1 : this.Duration; }
        }

        /// <summary>
        /// The timeline's current time as a frame inside the effect.
        /// </summary>
        private long CurrentPosition
        {
            get
            {
                Timeline timeline = this.FindParent<Timeline>();
                return timeline != null ? timeline.CurrentTime - this.StartTime : 0;
            }
        }

        /// <summary>
        /// The values the engine gives at a frame inside the effect, or null outside it.
        /// </summary>
        private PropertySet LoadValuesAt(long position)
        {
            if (position <= 0 || position >= LastPosition || this.FXPropertyConfig == null)
            {
                return null;
            }

            return PropertySet.LoadReadOnlyPropertySet(this.EffectType, PositionToFX(position), this.FXPropertyConfig, this);
        }

        /// <summary>
        /// After a change of length the keyframes keep their places relative to the effect.
        /// </summary>
        private void UpdateKeyFramesToDuration(long oldDuration)
        {
            if (oldDuration != this.Duration)
            {
                if (IsKeyFrameFollowing)
                {
                    _keyFrameSet.UpdateKeyFramesToRelatived();
                    EnableKeyFramesInRange();
                }
                else
                {
                    UpdateKeyFramePositions();
                }
            }
        }

        /// <summary>
        /// In undo and redo the keyframes get their frames back in reverse order of the change of
        /// length; their engine positions are mapped again once the length is back.
        /// </summary>
        private void UpdateKeyFramePositions()
        {
            if (_keyFrameSet != null && UndoHistory != null && UndoHistory.IsInUndoRedo)
            {
                foreach (KeyFrame keyFrame in _keyFrameSet.KeyFrames)
                {
                    keyFrame.SetPosition(keyFrame.Position, true);
                }
            }
        }

        /// <summary>
        /// Keyframes moved back inside the effect take effect again; a disabled one left on an
        /// enabled one's frame goes.
        /// </summary>
        private void EnableKeyFramesInRange()
        {
            _keyFrameSet.MakePossibleKeyFrameEnable();
            _keyFrameSet.RemoveDisableInsideRange();
        }

        private void KeyFrameSet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Timeline timeline = this.FindParent<Timeline>();
            if (timeline != null)
            {
                timeline.NotifyTimelineChanged(new TimelineChangedEventArgs(TimelineChangeAction.EffectItemProperty));
            }
        }

        #endregion

        #region IClonableObjectSupport Members

        public override object Clone()
        {
            return new EffectItem(this);
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            ReSetEffectProperty();

            if (_neEffectCOM != null && _isOwnNeEffectCOM && Marshal.IsComObject(_neEffectCOM))
            {
                Marshal.ReleaseComObject(_neEffectCOM);
            }
            _neEffectCOM = null;

            base.Dispose(disposing);
        }
    }
}
