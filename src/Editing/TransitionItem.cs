/*
 * Models one transition on a timeline, held under a SourceItem parent, as a fade-in, a fade-out or
 * a cross between that parent and a CrossItem. Changes to start time, duration, type, cross item
 * or parent recompute a cached cross ratio, the share of the transition that lies before the
 * parent's start; in cross mode during an active undo session they also ask the parent and cross
 * item to refresh their effect durations. ChangeDuration combines that ratio with MaxDuration and
 * QueryLimitedTime to trim each side so the cut keeps its relative position, while ChangeAlignment
 * moves the whole transition against the cut. The native transition object and its property set
 * are created lazily from the effect GUID, property edits notify the enclosing Timeline, and
 * custom property sets are saved and loaded by name through CustomEffectHelper.
 */
using System;
using System.ComponentModel;

using NEE;
using SelleVan.Assets.Interface;
using SelleVan.Common;
using SelleVan.Movie.Interface;
using SelleVan.Utilities.UndoRedo;
using SelleVan.AssetsManager;
using System.IO;
using System.Linq;

namespace SelleVan.Editing
{
    public class TransitionItem : VisualItem, ICustomizableItem
    {
        #region ICustomizableItem Members

        public override ItemType ItemType
        {
            get { return ItemType.TransitionItem; }
        }

        /// <summary>
        /// The setter acts only when the value differs from the backing field, so repeated
        /// assignments cause no side effects.
        /// </summary>
        public override long StartTime
        {
            get { return base.StartTime; }
            set
            {
                if (value != this._startTime)
                {
                    base.StartTime = value;

                    SourceItem sourceItem = this.Parent as SourceItem;
                    // In cross mode a move changes how far the transition overlaps both clips, so
                    // the parent and the cross item refresh their effect durations, but only while
                    // an undo session has started.
                    if (this.UndoHistory != null && this.UndoHistory.IsStarted && this.TransitionType == TransitionType.Cross)
                    {
                        if (sourceItem != null)
                        {
                            sourceItem.UpdateEffectsDuration();
                        }

                        if (this._crossItem != null)
                        {
                            this._crossItem.UpdateEffectsDuration();
                        }
                    }
                    // This has no effect while ChangeDuration holds _keepRatio, so the trims it
                    // issues do not shift the ratio it is working from.
                    this.UpdateCrossRatio();
                }
            }
        }

        public override long Duration
        {
            get { return base.Duration; }
            set
            {
                if (value != this._duration)
                {
                    base.Duration = value;

                    SourceItem sourceItem = this.Parent as SourceItem;
                    if (this.UndoHistory != null && this.UndoHistory.IsStarted && this.TransitionType == TransitionType.Cross)
                    {
                        if (sourceItem != null)
                        {
                            sourceItem.UpdateEffectsDuration();
                        }

                        if (this._crossItem != null)
                        {
                            this._crossItem.UpdateEffectsDuration();
                        }
                    }
                    // NativeMediaDuration tracks every accepted duration so the FrameRate setter
                    // can later reassign Duration from it.
                    this.NativeMediaDuration = this.Duration;
                    this.UpdateCrossRatio();
                }
            }
        }

        private System.Guid _neeGuid = System.Guid.Empty;
        public System.Guid NeeGuid
        {
            get
            {
                // Guid.Empty means not yet resolved; the GUID is copied from EffectAsset on first
                // read, and if there is no asset it stays empty, which also keeps NeTransitionCOM
                // from being created.
                if (this._neeGuid == System.Guid.Empty && this.EffectAsset != null)
                {
                    this._neeGuid = this.EffectAsset.NeeGuid;
                }

                return this._neeGuid;
            }
            internal set
            {
                this._neeGuid = value;
            }
        }

        public override string Name
        {
            get
            {
                if (this.IsCustom)
                {
                    return this.CustomName;
                }

                // Precedence is custom name, then a non-empty base name, then the effect asset's
                // name; with no asset the base value is returned even when null or empty.
                return string.IsNullOrEmpty(base.Name) ? (this.EffectAsset != null ? this.EffectAsset.Name : base.Name) : base.Name;
            }
            set { base.Name = value; }
        }

        private string _customName = null;
        public string CustomName
        {
            get
            {
                return this._customName;
            }
            set
            {
                this._customName = value;
                // Raises "Name" rather than "CustomName" because the Name getter returns the
                // custom name whenever one is set.
                base.NotifyPropertyChanged("Name");
            }
        }

        public bool IsCustom
        {
            // Any non-empty custom name counts; assigning null or an empty string makes Name fall
            // back to the base or asset name.
            get { return !string.IsNullOrEmpty(this._customName) ? true : false; }
        }

        private PropertySet _transitionProperty;
        public PropertySet TransitionProperty
        {
            get
            {
                if (this._transitionProperty == null)
                {
                    // Built on first access from the native transition's PropertyConfig, so it
                    // depends on NeTransitionCOM; the undo history is the one present at that
                    // moment and is not reassigned later.
                    this._transitionProperty = PropertySet.CreateTransitionPropertySet(((INeTimelineTransition)this.NeTransitionCOM).PropertyConfig, this);
                    this._transitionProperty.UndoHistory = UndoHistory;
                    // Subscribing here routes every later property edit to
                    // TransitionProperty_PropertyChanged, which raises a timeline change.
                    this._transitionProperty.PropertyChanged += new PropertyChangedEventHandler(TransitionProperty_PropertyChanged);
                }

                return this._transitionProperty;
            }
        }
        private bool _isVisible = true;

        public TransitionType TransitionType
        {
            get
            {
                return this._transitionType;
            }

            set
            {
                if (this._transitionType != value)
                {
                    // The old and new values are recorded for undo before the field changes.
                    ObjectUndoUnit.SetProperty(this, "TransitionType", this._transitionType, value);
                    this._transitionType = value;
                    // Switching type can start or end an overlap with the neighbouring clips, so
                    // the parent and cross item refresh their effect durations during an active
                    // undo session.
                    if (this.UndoHistory != null && this.UndoHistory.IsStarted)
                    {
                        SourceItem sourceItem = this.Parent as SourceItem;
                        if (sourceItem != null)
                        {
                            sourceItem.UpdateEffectsDuration();
                        }

                        if (this._crossItem != null)
                        {
                            this._crossItem.UpdateEffectsDuration(); ;
                        }
                    }
                    this.UpdateCrossRatio();
                }
            }
        }
        public AudioFadeType AudioFadeType
        {
            get
            {
                // Falls back to AudioFadeType.None when no effect asset is attached.
                return this.EffectAsset != null ? this.EffectAsset.AudioFadeType : AudioFadeType.None;
            }
        }

        private SourceItem _crossItem;
        public SourceItem CrossItem
        {
            get
            {
                return this._crossItem;
            }
            set
            {
                if (this._crossItem != value)
                {
                    // Recorded for undo, then the ratio is recomputed, although the ratio formula
                    // itself reads only the parent's start and not the cross item.
                    ObjectUndoUnit.SetProperty(this, "CrossItem", this._crossItem, value);
                    this._crossItem = value;
                    this.UpdateCrossRatio();
                }
            }
        }

        public override DataNode Parent
        {
            get
            {
                return base.Parent;
            }

            set
            {
                base.Parent = value;
                // A new parent changes the start time the cross ratio is measured from, so it is
                // recomputed after every assignment, even an unchanged one.
                this.UpdateCrossRatio();
            }
        }

        private bool _isPropertyExpanded;

        public bool IsPropertyExpanded
        {
            get { return this._isPropertyExpanded; }
            set 
            {
                if (this._isPropertyExpanded != value)
                {
                    this._isPropertyExpanded = value;
                    // Unlike IsVisible, this expansion state is not recorded in the undo history.
                    this.NotifyPropertyChanged("IsPropertyExpanded");
                }
            }
        }

        public bool IsVisible
        {
            get { return this._isVisible; }
            set
            {
                if(this._isVisible != value)
                {
                    // Visibility changes are undoable and raise "IsVisible".
                    ObjectUndoUnit.SetProperty(this, "IsVisible", this._isVisible, value);
                    this._isVisible = value;
                    this.NotifyPropertyChanged("IsVisible");
                }
            }
        }

        public override double FrameRate
        {
            get
            {
                return base.FrameRate;
            }
            internal set
            {
                // Non-positive rates and rates that DoubleUtilities.AreMoreClose treats as equal
                // to the current one are ignored.
                if (value > 0 && !DoubleUtilities.AreMoreClose(this._frameRate, value))
                {
                    // IsFrameRateChanging stays true while Duration is reassigned from
                    // NativeMediaDuration after the base rate changes, then is cleared.
                    this.IsFrameRateChanging = true;

                    base.FrameRate = value;
                    this.Duration = NativeMediaDuration;

                    this.IsFrameRateChanging = false;
                }
            }
        }
        #endregion

        private NeTimelineTransition _neTransitionCOM = null;
        internal NeTimelineTransition NeTransitionCOM
        {
            get
            {
                // Created once, and only after NeeGuid has resolved to a non-empty GUID; the
                // native object receives that GUID.
                if (this._neTransitionCOM == null && this.NeeGuid != System.Guid.Empty)
                {
                    this._neTransitionCOM = new NeTimelineTransitionClass();
                    ((INeTimelineTransition)this._neTransitionCOM).GUID = this.NeeGuid;

                    // For capsule effects the property set is built straight away; because
                    // _neTransitionCOM is already assigned, the nested read of NeTransitionCOM
                    // inside TransitionProperty returns this same object instead of creating
                    // another.
                    if (AssetsManager.EffectGuids.IsCapsuleEffect(this.NeeGuid))
                    {
                        this.TransitionProperty.EmptyInvoke();
                    }
                }

                return this._neTransitionCOM;
            }
            set
            {
                this._neTransitionCOM = value;
            }
        }

        #region private member
        private TransitionType _transitionType;
        #endregion

        #region The constructor and destructor

        public TransitionItem(AssetId assetID, long startTime, long duration, double frameRate)
            : base(assetID, startTime, duration, frameRate)
        {
            // A name carried by the dragged effect asset becomes the custom name, so Name shows it
            // immediately.
            if (!string.IsNullOrEmpty(assetID.EffectAsset.DraggingCustomName))
            {
                this._customName = assetID.EffectAsset.DraggingCustomName;
            }
        }

        /// <summary>
        /// Assigning Parent through the property also runs UpdateCrossRatio; the frame rate goes
        /// straight into the field, skipping the setter's checks and duration update.
        /// </summary>
        internal TransitionItem(DataNode parent, double frameRate)
        {
            this.Parent = parent;
            this._frameRate = frameRate;
        }

        /// <summary>
        /// Copies fields directly so the clone adds no undo entries; the cross item and cross ratio
        /// are not copied.
        /// </summary>
        protected TransitionItem(TransitionItem transition)
            : base(transition)
        {
            this._transitionType = transition.TransitionType;
            this._isVisible = transition.IsVisible;
            this._customName = transition.CustomName;

            // Reading TransitionProperty on the new item creates its own property set, then copies
            // the source's values into it.
            this.TransitionProperty.CopyFrom(transition.TransitionProperty);
        }
        #endregion

        private void TransitionProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TimelineChangedEventArgs timelineChangedEventArgs = new TimelineChangedEventArgs(TimelineChangeAction.EffectItemProperty);
            // Every property edit is reported to the enclosing Timeline as an EffectItemProperty
            // change.
            this.FindParent<Timeline>().NotifyTimelineChanged(timelineChangedEventArgs);
        }

        /// <summary>
        /// Set only for the duration of ChangeDuration so that the trims it makes do not rewrite
        /// _crossRatio.
        /// </summary>
        private bool _keepRatio;
        /// <summary>
        /// Fraction of the duration lying before the parent's start: 0 means the transition starts
        /// at the parent's start, 1 means it ends there.
        /// </summary>
        private double _crossRatio;

        public void UpdateCrossRatio()
        {
            SourceItem sourceItem = this.Parent as SourceItem;
            // Recomputed only for a cross transition under a SourceItem with positive duration and
            // no ChangeDuration in progress; otherwise the previous value, initially 0, is kept.
            if (!this._keepRatio && this.TransitionType == TransitionType.Cross
                && sourceItem != null && this.Duration > 0)
            {
                // Within one time unit of the midpoint the ratio snaps to exactly 0.5; for example
                // start 100, parent start 130 and duration 61 give |60 - 61| = 1, so 0.5 rather
                // than 30/61.
                if (Math.Abs((sourceItem.StartTime - this.StartTime) * 2 - this.Duration) <= 1)
                {
                    this._crossRatio = 0.5;
                }
                else
                {
                    // Example: start 100, parent start 115, duration 60 gives 15 / 60 = 0.25.
                    this._crossRatio = (double)(sourceItem.StartTime - this.StartTime) / this.Duration;
                }
            }
        }

        public void ChangeDuration(long duration)
        {
            // Blocks UpdateCrossRatio while the Trim calls below move start and duration, so the
            // ratio used for splitting stays fixed.
            this._keepRatio = true;

            long maxDuration = this.MaxDuration;
            // The request is capped at MaxDuration; a larger request yields a negative trim
            // offset, which lengthens the item.
            long newDuration = duration > maxDuration ? maxDuration : duration;

            SourceItem sourceItem = this.Parent as SourceItem;
            if (sourceItem != null)
            {
                if (this.TransitionType == TransitionType.FadeIn)
                {
                    // A fade-in keeps its start and changes length at the other end; a fade-out
                    // does the reverse.
                    this.Trim(false, this.Duration - newDuration);
                }
                else if (this.TransitionType == TransitionType.FadeOut)
                {
                    this.Trim(true, this.Duration - newDuration);
                }
                else if (this.TransitionType == TransitionType.Cross)
                {
                    // Ratio 0 means the transition starts at the cut, so only the far side is
                    // trimmed; ratio 1 means it ends at the cut, so only the near side is trimmed.
                    if (this._crossRatio == 0.0)
                    {
                        this.Trim(false, this.Duration - newDuration);
                    }
                    else if (this._crossRatio == 1.0)
                    {
                        this.Trim(true, this.Duration - newDuration);
                    }
                    else if (this._crossRatio > 0.0 && this._crossRatio < 1.0)
                    {
                        long leftTrim = 0;
                        long rightTrim = 0;
                        // At the cap, splitting by the ratio could exceed one side's room, so the
                        // tighter side is pinned to its full range and the other side gets the
                        // remainder.
                        if (newDuration == maxDuration)
                        {
                            // QueryLimitedTime overwrites these only when it succeeds; if it fails
                            // they stay 1 and 1, which gives a range of 0.
                            long minTime = 1;
                            long maxTime = 1;
                            QueryLimitedTime(ref minTime, ref maxTime, sourceItem, this.TransitionType, true);
                            long leftRange = maxTime - minTime;

                            QueryLimitedTime(ref minTime, ref maxTime, sourceItem, this.TransitionType, false);
                            long rightRange = maxTime - minTime;

                            // Example: left range 40, right range 60, ratio 0.5 gives 40/100 =
                            // 0.4, not above 0.5, so the left side gets all 40 and the right side
                            // gets newDuration - 40.
                            if (((double)leftRange / (double)(leftRange + rightRange)) > this._crossRatio)
                            {
                                rightTrim = this.StartTime + this.Duration - sourceItem.StartTime - rightRange;
                                leftTrim = sourceItem.StartTime - this.StartTime - (newDuration - rightRange);
                            }
                            else
                            {
                                leftTrim = sourceItem.StartTime - this.StartTime - leftRange;
                                rightTrim = this.StartTime + this.Duration - sourceItem.StartTime - (newDuration - leftRange);
                            }
                        }
                        else
                        {
                            // Example: start 100, parent start 130, duration 60, ratio 0.5, new
                            // duration 40 gives leftTrim 30 - 20 = 10 and rightTrim 30 - 20 = 10,
                            // leaving the span 110 to 150.
                            leftTrim = sourceItem.StartTime - this.StartTime - (long)(newDuration * this._crossRatio);
                            rightTrim = this.StartTime + this.Duration - sourceItem.StartTime - (newDuration - (long)(newDuration * this._crossRatio));
                        }

                        // Zero offsets are skipped; the left trim runs before the right one, and
                        // both offsets were computed from the positions before either trim.
                        if (leftTrim != 0)
                        {
                            this.Trim(true, leftTrim);
                        }
                        if (rightTrim != 0)
                        {
                            this.Trim(false, rightTrim);
                        }
                    }
                }
            }

            // Restores normal ratio tracking after all trims have been applied.
            this._keepRatio = false;
        }

        public void ChangeAlignment(TransitionAlignment alignment)
        {
            SourceItem sourceItem = this.Parent as SourceItem;

            // Only a cross transition with both a SourceItem parent and a cross item can be
            // aligned; otherwise nothing changes.
            if (this.TransitionType == TransitionType.Cross && sourceItem != null && this._crossItem != null)
            {
                if (TransitionAlignment.CutCenter == alignment)
                {
                    // Centers on the cross item's end; integer halving puts any odd unit after the
                    // cut, e.g. a cut at 200 and duration 51 give the span 175 to 226.
                    long halfDuration = this.Duration / 2;
                    long newStartTime = this._crossItem.StartTime + this._crossItem.Duration - halfDuration;

                    SourceItem nextSourceItem = sourceItem.FindParent<Track>().GetNextItem(sourceItem) as SourceItem;
                    // The upper bound is the parent's end, lowered to the next item's fade-in
                    // start and to the parent's fade-out start when they exist.
                    long maxTime = sourceItem.StartTime + sourceItem.Duration;
                    if (nextSourceItem != null && nextSourceItem.FadeInTransition != null)
                    {
                        maxTime = Math.Min(maxTime, nextSourceItem.FadeInTransition.StartTime);
                    }
                    if (sourceItem.FadeOutTransition != null)
                    {
                        maxTime = Math.Min(maxTime, sourceItem.FadeOutTransition.StartTime);
                    }

                    // The lower bound is the end of the cross item's fade-in, or the cross item's
                    // start when it has none.
                    long minTime = this.CrossItem.FadeInTransition != null ?
                                        this.CrossItem.FadeInTransition.StartTime + this.CrossItem.FadeInTransition.Duration :
                                        this.CrossItem.StartTime;

                    // If the centered span does not fit between the bounds, the start time is left
                    // unchanged.
                    if (newStartTime >= minTime && newStartTime + this.Duration <= maxTime)
                    {
                        this.StartTime = newStartTime;
                    }
                }
                else if (TransitionAlignment.CutStart == alignment)
                {
                    // Starting at the cut is allowed when the duration fits before the first later
                    // transition: the parent's own fade-out, or else the next item's fade-in, or
                    // else the parent's end.
                    if (sourceItem.FadeOutTransition != null && this.Duration <= sourceItem.FadeOutTransition.StartTime - sourceItem.StartTime)
                    {
                        this.StartTime = sourceItem.StartTime;
                        return;
                    }

                    SourceItem nextSourceItem = sourceItem.FindParent<Track>().GetNextItem(sourceItem) as SourceItem;
                    if (sourceItem.FadeOutTransition == null && nextSourceItem != null && nextSourceItem.FadeInTransition != null && this.Duration <= nextSourceItem.FadeInTransition.StartTime - sourceItem.StartTime)
                    {
                        this.StartTime = sourceItem.StartTime;
                        return;
                    }

                    if ((nextSourceItem == null || nextSourceItem.FadeInTransition == null) &&
                        sourceItem.FadeOutTransition == null && this.Duration <= sourceItem.Duration)
                    {
                        this.StartTime = sourceItem.StartTime;
                    }
                }
                else if (TransitionAlignment.CutEnd == alignment)
                {
                    // Places the end of the transition at the cross item's end, accepted only if
                    // the start does not fall before the cross item's start or the end of its
                    // fade-in.
                    long newStartTime = this._crossItem.StartTime + this._crossItem.Duration - this.Duration;

                    if ((this._crossItem.FadeInTransition == null && newStartTime >= this._crossItem.StartTime) ||
                        (this._crossItem.FadeInTransition != null && newStartTime >= this._crossItem.FadeInTransition.StartTime + this._crossItem.FadeInTransition.Duration))
                    {
                        this.StartTime = newStartTime;
                    }
                }
            }
        }

        /// <summary>
        /// Never reports less than the current Duration, and reports exactly Duration when the
        /// parent is not a SourceItem or the time query fails.
        /// </summary>
        public long MaxDuration
        {
            get
            {
                long result = this.Duration;
                SourceItem sourceItem = this.Parent as SourceItem;
                if (sourceItem != null)
                {
                    long minTime = 1;
                    long maxTime = 1;
                    // For fade types isLeftSide is ignored, so this single query gives the whole
                    // range; for a cross it gives the previous item's room.
                    QueryLimitedTime(ref minTime, ref maxTime, sourceItem, this.TransitionType, true);

                    long totalMax = maxTime - minTime;
                    if (this.TransitionType == TransitionType.Cross)
                    {
                        QueryLimitedTime(ref minTime, ref maxTime, sourceItem, this.TransitionType, false);

                        // Ratio 0 uses only the right side's room, ratio 1 keeps only the left
                        // side's, and anything between is limited by whichever side fills first.
                        if (this._crossRatio == 0)
                        {
                            totalMax = maxTime - minTime;
                        }
                        else if (this._crossRatio != 1 && this._crossRatio > 0 && this._crossRatio < 1)
                        {
                            long left = totalMax;
                            long right = maxTime - minTime;
                            // Example: left 40, right 60, ratio 0.25 gives 0.4 > 0.25, so 60 /
                            // 0.75 = 80, which splits as 20 before the cut and 60 after, both
                            // within range.
                            if (((double)left / (double)(left + right)) > this._crossRatio)
                            {
                                totalMax = (long)(right / (1 - this._crossRatio));
                            }
                            else
                            {
                                // Example: left 40, right 60, ratio 0.5 gives 40 / 0.5 = 80, split
                                // as 40 and 40.
                                totalMax = (long)(left / this._crossRatio);
                            }
                        }
                    }

                    if (totalMax > this.Duration)
                    {
                        result = totalMax;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Returns false and leaves both refs untouched when there is no item, no parent track, or
        /// an unhandled type; ignoreExist makes most existing neighbouring transitions not narrow
        /// the range.
        /// </summary>
        public static bool QueryLimitedTime(ref long minTime, ref long maxTime, SourceItem sourceItem, TransitionType type, bool isLeftSide, bool ignoreExist = false)
        {
            SourceItem currentVideo = sourceItem;

            if (currentVideo == null)
            {
                return false;
            }

            Track track = currentVideo.FindParent<Track>();
            if (track == null)
            {
                return false;
            }

            SourceItem previousVideo = track.GetPreviousItem(currentVideo) as SourceItem;
            SourceItem nextVideo = track.GetNextItem(currentVideo) as SourceItem;

            switch (type)
            {
                case TransitionType.FadeIn:
                    minTime = currentVideo.StartTime;
                    // A fade-in may run from the item's start up to the earliest of its own
                    // fade-out start, the next item's fade-in start and its end.
                    long x = !ignoreExist && currentVideo.FadeOutTransition != null ?
                                currentVideo.FadeOutTransition.StartTime :
                                currentVideo.StartTime + currentVideo.Duration;

                    long y = !ignoreExist && nextVideo != null && nextVideo.FadeInTransition != null ?
                                nextVideo.FadeInTransition.StartTime :
                                currentVideo.StartTime + currentVideo.Duration;

                    maxTime = Math.Min(x, y);
                    return true;
                case TransitionType.FadeOut:
                    // A fade-out may start after the item's fade-in ends, never before the item's
                    // start, and run to the item's end; ignoreExist does not affect this case.
                    minTime = currentVideo.FadeInTransition != null ?
                                Math.Max(currentVideo.FadeInTransition.StartTime + currentVideo.FadeInTransition.Duration, currentVideo.StartTime) :
                                currentVideo.StartTime;
                    maxTime = currentVideo.StartTime + currentVideo.Duration;
                    return true;
                case TransitionType.Cross:
                    // The left side of a cross uses the previous item's room after its fade-in;
                    // with no previous item, it falls through to the current item's range.
                    if (isLeftSide && previousVideo != null)
                    {
                        minTime = previousVideo.FadeInTransition != null ?
                                    Math.Max(previousVideo.FadeInTransition.StartTime + previousVideo.FadeInTransition.Duration, previousVideo.StartTime) :
                                    previousVideo.StartTime;
                        maxTime = previousVideo.StartTime + previousVideo.Duration;
                    }
                    else
                    {
                        minTime = currentVideo.StartTime;
                        if (currentVideo.FadeOutTransition != null)
                        {
                            // The right side ends at the item's fade-out start, or otherwise at
                            // the earlier of the next item's fade-in start and the item's end.
                            maxTime = !ignoreExist ? currentVideo.FadeOutTransition.StartTime : currentVideo.StartTime + currentVideo.Duration;
                        }
                        else
                        {
                            maxTime = !ignoreExist && nextVideo != null && nextVideo.FadeInTransition != null ?
                                    Math.Min(nextVideo.FadeInTransition.StartTime, currentVideo.StartTime + currentVideo.Duration) :
                                    currentVideo.StartTime + currentVideo.Duration;
                        }
                    }
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Internal wrapper over base.NotifyPropertyChanged so code elsewhere in the assembly can
        /// raise change notifications for this item.
        /// </summary>
        internal void NotifyPropertyChangedEx(string propertyName)
        {
            base.NotifyPropertyChanged(propertyName);
        }

        public void SaveMyProperties(string effectName)
        {
            try
            {
                var path = CustomEffectHelper.GetEffectPath(this.EffectAsset.Type, this.EffectAsset.NeeGuid, effectName, this.EffectAsset.Name);
                // Existence is checked before saving so that only a name not yet on disk is
                // registered with the effect asset.
                bool effectExists = File.Exists(path);

                CustomEffectHelper.SaveProperties(path, this.TransitionProperty);

                if (!effectExists)
                {
                    this.EffectAsset.AddCustomEffect(effectName);
                }

                // Setting CustomName raises a Name change, so the item then shows the saved name;
                // any failure is logged and rethrown.
                this.CustomName = effectName;
            }
            catch (Exception e)
            {
                NVTrace.ExceptionOutput(e);
                throw;
            }
        }

        public void LoadMyProperties()
        {
            try
            {
                // The dragging name is cleared first, even if loading later fails.
                this.EffectAsset.DraggingCustomName = null;
                // The path is built from Name, which is the custom name when one is set; a null
                // result leaves the current properties untouched, and errors are logged but not
                // rethrown.
                var property = CustomEffectHelper.LoadMyProperties(CustomEffectHelper.GetEffectPath(this.EffectAsset.Type, this.EffectAsset.NeeGuid, this.Name, this.EffectAsset.Name));
                if (property != null)
                {
                    this.TransitionProperty.Deserialize(property.EffectProperty);
                }
            }
            catch (Exception e)
            {
                NVTrace.ExceptionOutput(e);
            }
        }

        #region IClonableObjectSupport Members

        public override object Clone()
        {
            // Uses the copy constructor, which creates a separate property set with the copied
            // values.
            return new TransitionItem(this);
        }
        #endregion

        protected override void TrimImpl(bool leftTrim, long offset)
        {
            // After the base trim, Duration shrinks by the offset, or grows when it is negative,
            // and runs through the Duration setter's cross bookkeeping.
            base.TrimImpl(leftTrim, offset);

            this.Duration = this.Duration - offset;
        }
    }

    
}
