/*
 * SourceItem is the abstract base for timeline items that carry effects and transitions. It owns
 * two effect lists (basic and custom), optional fade-in and fade-out transitions, and links to a
 * partner item. When start time, trim, slip, frame rate or asset change, the new timing is pushed
 * to the effects and transitions through the UpdateAttachedItems* family and
 * UpdateEffectsDuration. Custom-effect edits are paired with ListUndoUnit calls that pass this
 * item as the IUndoableList target, and its explicit interface members apply inserts, removals and
 * moves straight to the custom list. The private EffectItemCollection copies the item's timing
 * onto each added effect and reports every change back to the item and its timeline.
 */
using SelleVan.Assets;
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager;
using SelleVan.Common;
using SelleVan.Editing.Internal;
using SelleVan.Editing.Serialization;
using SelleVan.NVResources;
using SelleVan.Utilities.UndoRedo;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Threading;
using NEE;

namespace SelleVan.Editing
{
    /// <summary>
    /// Implements IUndoableList&lt;VisualItem&gt; over the custom effect list only. Each of its
    /// explicit members works on _customEffects by index, and basic effects never take part in list
    /// undo.
    /// </summary>
    public abstract class SourceItem : VisualItem, IUndoableList<VisualItem>
    {
        /// <summary>
        /// Default transform effects. LoadBasicEffects fills this list with five entries in a fixed
        /// order (anchor point, position, scale, rotation, opacity) that share one NeEffectCOM, and
        /// code elsewhere pairs entries by that index order.
        /// </summary>
        private EffectItemCollection _basicEffects;
        /// <summary>
        /// User-added effects. Every add, remove, replace and move done through the public methods
        /// is paired with a ListUndoUnit call carrying the effect and its index. Priorities here
        /// are always renumbered after the basic effects by UpdateCustomEffectsPriority.
        /// </summary>
        private EffectItemCollection _customEffects;
        private TransitionItem _fadeInTransitionItem;
        private TransitionItem _fadeOutTransitionItem;
        /// <summary>
        /// Partner item. Setting it through LinkedItem also recomputes LinkageOffset, and
        /// RemoveLinkedItem clears both sides.
        /// </summary>
        private SourceItem _linkedItem;
        /// <summary>
        /// Set by the copy constructor to the item being copied when that item had a link, and
        /// disposed with this item when Dispose runs with disposing true.
        /// </summary>
        private SourceItem _buddyItem;
        private LabelType _label;
        private Serialization.SourceItem _serialSourceItem;
        /// <summary>
        /// True only while the copy constructor adds cloned custom effects. An override of the
        /// virtual AddCustomEffect can check it to tell a clone copy from a normal add.
        /// </summary>
        protected bool _isCloning;
        private bool _showPillarBoxThumbnail;

        /// <summary>
        /// Plain value with no undo entry or change notification. When positive,
        /// UpdateAttachedItemsLeft sets effect start times to StartTime, and
        /// UpdateAttachedItemsRight sets them to this offset itself.
        /// </summary>
        public long PlaceholderOffset
        {
            get { return this._placeholderOffset; }
            set { this._placeholderOffset = value; }
        } private long _placeholderOffset;

        public ReadOnlyObservableCollection<EffectItem> ReadOnlyBaseEffects
        {
            get
            {
                // The wrapper is built on first use and then reused. ReadOnlyObservableCollection
                // is a live view, so later adds and removes on _basicEffects show through it.
                if (this._readOnlyBaseEffects == null)
                {
                    this._readOnlyBaseEffects = new ReadOnlyObservableCollection<EffectItem>(this._basicEffects);
                }
                return this._readOnlyBaseEffects;
            }
        } private ReadOnlyObservableCollection<EffectItem> _readOnlyBaseEffects;

        public ReadOnlyObservableCollection<EffectItem> ReadOnlyCustomEffects
        {
            get
            {
                // Same lazy pattern as ReadOnlyBaseEffects, but over the custom list, so callers
                // can watch custom effects without being able to change them.
                if (this._readOnlyCustomEffects == null)
                {
                    this._readOnlyCustomEffects = new ReadOnlyObservableCollection<EffectItem>(this._customEffects);
                }
                return this._readOnlyCustomEffects;
            }
        } private ReadOnlyObservableCollection<EffectItem> _readOnlyCustomEffects;

        public TransitionItem FadeInTransition
        {
            get { return this._fadeInTransitionItem; }
            set
            {
                // Order of steps: the undo call gets the old and new value while the field still
                // holds the old one. Then the field changes, the new transition adopts this item's
                // UndoHistory and becomes its child, cross durations are refreshed, and the
                // property change is raised last.
                if (this._fadeInTransitionItem != value)
                {
                    ObjectUndoUnit.SetProperty(
                        this,
                        "FadeInTransition",
                        this._fadeInTransitionItem,
                        value);
                    // The old transition is kept so that clearing a cross transition can still
                    // reach the neighbour it was attached to.
                    TransitionItem oldFadeInTransition = this._fadeInTransitionItem;
                    this._fadeInTransitionItem = value;

                    if (this._fadeInTransitionItem != null)
                    {
                        this._fadeInTransitionItem.UndoHistory = this.UndoHistory;
                        this._fadeInTransitionItem.Parent = this;
                    }

                    // Effect ranges are recomputed only when an UndoHistory exists and IsStarted
                    // is true. Outside that state, assigning the transition leaves every effect
                    // range unchanged.
                    if (this.UndoHistory != null && this.UndoHistory.IsStarted)
                    {
                        // On clearing, the old transition's CrossItem refreshes its effects. On
                        // setting, the new transition's CrossItem does. If the relevant transition
                        // has no CrossItem, only this item's own effects are refreshed.
                        if (value == null && oldFadeInTransition != null && oldFadeInTransition.CrossItem != null)
                        {
                            oldFadeInTransition.CrossItem.UpdateEffectsDuration();
                        }
                        else if (value != null && value.CrossItem != null)
                        {
                            value.CrossItem.UpdateEffectsDuration();
                        }

                        this.UpdateEffectsDuration();
                    }

                    this.NotifyPropertyChanged("FadeInTransition");
                }
            }
        }

        public TransitionItem FadeOutTransition
        {
            get { return this._fadeOutTransitionItem; }
            set
            {
                // Follows the same undo, adopt and notify order as FadeInTransition. A fade-out
                // has no cross partner, and this setter does not call UpdateEffectsDuration.
                if (this._fadeOutTransitionItem != value)
                {
                    ObjectUndoUnit.SetProperty(
                        this,
                        "FadeOutTransition",
                        this._fadeOutTransitionItem,
                        value);
                    this._fadeOutTransitionItem = value;

                    if (this._fadeOutTransitionItem != null)
                    {
                        this._fadeOutTransitionItem.UndoHistory = this.UndoHistory;
                        this._fadeOutTransitionItem.Parent = this;
                    }

                    this.NotifyPropertyChanged("FadeOutTransition");
                }
            }
        }

        public SourceItem LinkedItem
        {
            get
            {
                return _linkedItem;
            }
            set
            {
                // Only the link on this side is written here. A two-way link needs the setter
                // called on both items, as RemoveLinkedItem does when clearing.
                if (_linkedItem != value)
                {                    
                    ObjectUndoUnit.SetProperty(
                    this,
                    "LinkedItem",
                    this._linkedItem,
                    value);

                    _linkedItem = value;
                    NotifyPropertyChanged("LinkedItem");

                    if (value != null)
                    {
                        // LinkageOffset holds this item's start relative to its partner. For
                        // example, this item at 500 and the partner at 200 gives 300. Clearing the
                        // link resets it to 0.
                        LinkageOffset = StartTime - value.StartTime;
                    }
                    else
                    {
                        LinkageOffset = 0;
                    }
                }
            }
        }

        public virtual LabelType Label
        {
            get
            {
                return this._label;
            }
            set
            {
                // An unchanged label records no undo entry and raises no notification.
                if (this._label != value)
                {
                    ObjectUndoUnit.SetProperty(
                        this,
                        "Label",
                        this._label,
                        value);
                    this._label = value;
                    NotifyPropertyChanged("Label");
                }
            }
        }

        public override long StartTime
        {
            get
            {
                return base.StartTime;
            }
            set
            {
                // _startTime is compared rather than the getter, so assigning the current value
                // does nothing at all.
                if (this._startTime != value)
                {
                    // The offset must be taken before base.StartTime changes. Moving from 100 to
                    // 160 gives 60, and UpdateAttachedItemsStart uses that value to shift the
                    // transitions.
                    long offset = value - base.StartTime;
                    base.StartTime = value;

                    // Attached effects and transitions follow the move only when there is no
                    // UndoHistory, when one is started, or while loading or applying a movie
                    // theme. In any other state only the item itself moves.
                    if (this.UndoHistory == null
                        || this.UndoHistory.IsStarted
                        || EditingSolution.CurrentStatus == Interface.EditingStatus.IsInLoading
                        || EditingSolution.CurrentStatus == Interface.EditingStatus.IsInApplyingMovieTheme)
                    {
                        UpdateAttachedItems(true, false, false, offset);
                    }

                    // 需要通知，确保交叉点字幕等类型跟着位置移动
                    if (_fadeInTransitionItem != null)
                    {
                        // Raised even when the attached items were not updated above, so listeners
                        // of both transitions always hear of the move.
                        _fadeInTransitionItem.NotifyPropertyChangedEx("StartTime");
                    }

                    // 需要通知，确保交叉点字幕等类型跟着位置移动
                    if (_fadeOutTransitionItem != null)
                    {
                        _fadeOutTransitionItem.NotifyPropertyChangedEx("StartTime");
                    }
                }
            }
        }

        internal SourceItem BuddyItem
        {
            get { return this._buddyItem; }
            set { this._buddyItem = value; }
        }

        /// <summary>
        /// Written only by the LinkedItem setter in this class, so it goes stale if StartTime
        /// changes afterwards.
        /// </summary>
        public long LinkageOffset { get; set; }

        /// <summary>
        /// backward compatibility
        /// </summary>
        internal ObservableCollection<EffectItem> BasicEffects
        {
            // Exposes the mutable collection, so direct adds still go through
            // EffectItemCollection's change handling but record no undo entry.
            get { return this._basicEffects; }
        }

        /// <summary>
        /// backward compatibility
        /// </summary>
        internal ObservableCollection<EffectItem> CustomEffects
        {
            get { return this._customEffects; }
        }

        internal Serialization.SourceItem SerialSourceItem
        {
            get
            {
                return this._serialSourceItem;
            }
            set
            {
                // Assigns only a different reference. There is no notification or undo either way.
                if (this._serialSourceItem != value)
                {
                    this._serialSourceItem = value;
                }
            }
        }

        /// <summary>
        /// Derived items override this. CanPasteKeyframes and PasteKeyframes skip every copied
        /// effect whose AssetType shares no flag with this value.
        /// </summary>
        internal virtual AssetType SupportedEffectType
        {
            get
            {
                return AssetType.None;
            }
        }

        /// <summary>
        /// True when any custom effect has the pillar-box filler NeeGuid, whatever its visibility.
        /// </summary>
        public bool IsExistPillarBoxEffect => IsExistEffect(EffectGuids.PillarBoxFiller);

        /// <summary>
        /// Uses IsEffectItemVisiable, which scans from the end of the list, so it reads the last
        /// matching effect.
        /// </summary>
        public bool IsBlackBarFillerVisible => IsExistPillarBoxEffect && IsEffectItemVisiable(EffectGuids.PillarBoxFiller);

        public bool ShowPillarBoxThumbnail
        {
            get { return _showPillarBoxThumbnail; }
            set { _showPillarBoxThumbnail = value; }
        }
        // 有Pillarbox效果，并可见
        public bool IsExistVisiablePillarBoxEffect
        {
            get
            {
                // Unlike IsBlackBarFillerVisible, this scans from the front and returns the
                // IsVisible of the first matching effect. The two answers differ only when the
                // list holds more than one filler.
                if (_customEffects != null && _customEffects.Count > 0)
                {
                    foreach (EffectItem effect in _customEffects)
                    {
                        if(effect.NeeGuid.Equals(EffectGuids.PillarBoxFiller))
                        {
                            return effect.IsVisible;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Frame rate
        /// only SourceItem and derived class can user change it
        /// </summary>
        public override double FrameRate
        {
            get
            {
                return base.FrameRate;
            }
            internal set
            {
                // Rates that DoubleUtilities.AreMoreClose treats as equal are ignored, so tiny
                // floating differences cause no cascade.
                if (!DoubleUtilities.AreMoreClose(this._frameRate, value))
                {
                    // IsFrameRateChanging is true only around the base setter.
                    // UpdateAttachedItemsStart checks it to skip moving transitions while the rate
                    // is being applied.
                    this.IsFrameRateChanging = true;
                    base.FrameRate = value;
                    this.IsFrameRateChanging = false;

                    // After the item itself changes rate, every basic and custom effect and both
                    // transitions are given the same rate, so their frame-based times stay in step
                    // with the item.
                    foreach (EffectItem effectItem in this.BasicEffects)
                    {
                        effectItem.FrameRate = value;
                    }

                    foreach (EffectItem effectItem in this.CustomEffects)
                    {
                        effectItem.FrameRate = value;
                    }

                    if (this.FadeInTransition != null)
                    {
                        this.FadeInTransition.FrameRate = value;
                    }

                    if (this.FadeOutTransition != null)
                    {
                        this.FadeOutTransition.FrameRate = value;
                    }

                    // Duration is announced after all children carry the new rate, so listeners
                    // never see a mix of old and new rates.
                    this.NotifyPropertyChanged("Duration");
                }
            }
        }

        public double AspectRatio { get => this._aspectRatio; set => this._aspectRatio = value; }
        /// <summary>
        /// Starts at -1, and nothing in this class changes it except the setter.
        /// </summary>
        private double _aspectRatio = -1;
        
        protected SourceItem(
                AssetId assetID,
                long startTime,
                long duration,
                double frameRate)
            : base(assetID, startTime, duration, frameRate)
        {
            // Both effect collections must exist before anything can add or read effects, which is
            // why every constructor calls this first.
            this.CreateEffectsCollection();
        }

        protected SourceItem()
        {
            this.CreateEffectsCollection();
        }

        /// <summary>
        /// Copy constructor. The label, the non-cross transitions, the basic effect settings, the
        /// audio stream index and clones of the custom effects are copied. The link itself is not
        /// copied: the source is stored as the buddy instead.
        /// </summary>
        protected SourceItem(SourceItem sourceItem)
            : base(sourceItem)
        {
            this.CreateEffectsCollection();

            this._label = sourceItem.Label;
            if (sourceItem.LinkedItem != null)
            {
                // Move/Copy Handle 中的buddy
                this._buddyItem = sourceItem;
            }

            if (sourceItem.FadeOutTransition != null)
            {
                // Cloned transitions are assigned to the fields directly, bypassing the setters.
                // No undo entry is recorded and UndoHistory is not set on them here.
                this._fadeOutTransitionItem = sourceItem.FadeOutTransition.Clone() as TransitionItem;
                this._fadeOutTransitionItem.Parent = this;
            }

            // Only a fade-in whose type is FadeIn is copied. A Cross fade-in refers to a
            // neighbouring item and is left behind.
            if (sourceItem.FadeInTransition != null
                && sourceItem.FadeInTransition.TransitionType == TransitionType.FadeIn)
            {
                this._fadeInTransitionItem = sourceItem.FadeInTransition.Clone() as TransitionItem;
                this._fadeInTransitionItem.Parent = this;
            }

            // LoadBasicEffects builds the default basic set, and the loop then pairs entries with
            // the source's list by index. This relies on the source holding at least as many basic
            // effects, in the same order.
            this.LoadBasicEffects();
            for (int i = 0; i < this.BasicEffects.Count; ++i)
            {
                EffectItem input = this.BasicEffects[i];
                EffectItem source = sourceItem.BasicEffects[i];

                input.ZoomRatio = source.ZoomRatio;
                input.Description = source.Description;
                input.LeftOffset = source.LeftOffset;
                input.RightOffset = source.RightOffset;
                input.IsKeyFrameEnable = source.IsKeyFrameEnable;
                input.InterpolateMethod = source.InterpolateMethod;
                input.IsPropertyExpanded = source.IsPropertyExpanded;
                input.KeyFrameSet.CopyFromKeyFrames(source.KeyFrameSet.KeyFrames);
                // Called after all fields and keyframes are copied, so the effect property
                // reflects the copied state.
                input.UpdateEffectPropery();
            }

            var sourceAudioItem = sourceItem as AudioItem;
            if (sourceAudioItem != null)
            {
                // The stream index is copied only when both source and copy are AudioItem.
                var audioItem = this as AudioItem;
                if (audioItem != null)
                {
                    audioItem.StreamIndex = sourceAudioItem.StreamIndex;
                }
            }

            this._isCloning = true;
            // Clones go through AddCustomEffect, so the duplicate check, conflict replacement and
            // ListUndoUnit recording all apply to copied effects as well.
            foreach (EffectItem input in sourceItem.CustomEffects)
            {
                this.AddCustomEffect((EffectItem)input.Clone());
            }
            this._isCloning = false;
        }

        internal virtual void AddBasicEffect(EffectItem effectItem)
        {
            // Plain add with no undo entry. EffectItemCollection still initializes the effect's
            // timing and calls UpdateEffectsDuration.
            this._basicEffects.Add(effectItem);
        }

        internal virtual void AddBasicEffects(IList<EffectItem> effectItems)
        {
            foreach (EffectItem effectItem in effectItems)
            {
                this._basicEffects.Add(effectItem);
            }
        }

        //Decide whether can add the same effect
        protected virtual bool CanAddCustomEffect(EffectItem effectItem)
        {
            // Refuses an effect when any custom effect already has an AssetID equal to it under
            // ==. AddCustomEffect then returns false.
            return !this._customEffects.Any(item => item.AssetID == effectItem.AssetID);
        }

        public virtual bool AddCustomEffect(EffectItem effectItem)
        {
            // A refused duplicate returns false before the list or the undo history is touched.
            if (!CanAddCustomEffect(effectItem))
                return false;

            int insertIndex = -1;
            List<int> needRemoveIndexes = new List<int>();
            // Collects the index of every existing effect that
            // LibraryHelper.NotAllowExistAtSameTime says cannot coexist with the new one. The new
            // effect takes the slot of the first such effect.
            for (int i = 0; i < this._customEffects.Count; ++i)
            {
                if (LibraryHelper.NotAllowExistAtSameTime(this._customEffects[i].AssetID, effectItem.AssetID))
                {
                    needRemoveIndexes.Add(i);
                }
            }

            if (0 < needRemoveIndexes.Count)
            {
                insertIndex = needRemoveIndexes[0];
            }

            // With no conflicts, the effect is appended, and ListInsert gets Count - 1, the index
            // it landed at. For example, in a list of 3 the new effect goes to index 3.
            if (insertIndex == -1)
            {
                this._customEffects.Add(effectItem);
                ListUndoUnit<VisualItem>.ListInsert(this, effectItem, this._customEffects.Count - 1);
                UpdateCustomEffectsPriority();
            }
            else
            {
                // Conflicts are removed from the highest index down, so earlier indexes stay
                // valid. For [A,B,C] with B and C in conflict with D: remove 2, remove 1, insert D
                // at 1, giving [A,D].
                for (int i = needRemoveIndexes.Count - 1; i >= 0; --i)
                {
                    var toRemoveEffect = this._customEffects[needRemoveIndexes[i]];
                    this._customEffects.RemoveAt(needRemoveIndexes[i]);
                    // Each removal is paired with its own ListRemoveAt entry in the same order the
                    // list changed, followed by the ListInsert for the new effect.
                    ListUndoUnit<VisualItem>.ListRemoveAt(this,toRemoveEffect, needRemoveIndexes[i]);
                }

                this._customEffects.Insert(insertIndex, effectItem);
                ListUndoUnit<VisualItem>.ListInsert(this, effectItem, insertIndex);
                UpdateCustomEffectsPriority();
            }

            return true;
        }


        public virtual EffectItem GetCustomEffect(AssetId id)
        {
            // Returns the first custom effect with an equal AssetID, or null. Basic effects are
            // not searched.
            foreach (EffectItem customEffect in this._customEffects)
            {
                if (customEffect.AssetID == id)
                {
                    return customEffect;
                }
            }

            return null;
        }

        public virtual EffectItem GetCustomEffect(Guid effectGuid)
        {
            // Matches on the NeeGuid. Several effects can share a NeeGuid, and only the first is
            // returned.
            foreach (EffectItem customEffect in this._customEffects)
            {
                if (customEffect.NeeGuid.Equals(effectGuid))
                {
                    return customEffect;
                }
            }

            return null;
        }

        public bool IsExistEffect(Guid effectGuid)
        {
            if (_customEffects != null && _customEffects.Count > 0)
            {
                foreach (EffectItem effect in _customEffects)
                {
                    if (effect.NeeGuid.Equals(effectGuid))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool IsExistStablizeVideo(ref Guid stablizeGuid, ref string stablizeName)
        {
            // The ref arguments are written only when a stabilize effect is found. On false the
            // caller's values are left as they were.
            if (_customEffects != null && _customEffects.Count > 0)
            {
                foreach (EffectItem effect in _customEffects)
                {
                    if (EffectGuids.IsStablizeVideo(effect.NeeGuid))
                    {
                        stablizeGuid = effect.NeeGuid;
                        stablizeName = effect.Name;
                        return true;
                    }
                }
            }
            return false;
        }

        //replace the effect
        public virtual bool ReplaceEffect(EffectItem newItem)
        {
            // Finds the first custom effect with the same AssetID. When there is none, the method
            // returns true without changing anything.
            int index = -1;
            for (int i = 0; i < this._customEffects.Count; ++i)
            {
                if (this._customEffects[i].AssetID == newItem.AssetID)
                {
                    index = i;
                    break;
                }
            }

            if (index != -1)
            {
                // A custom new effect with the same CustomName as the existing one returns false,
                // as does a non-custom new effect replacing a non-custom one. Only the remaining
                // cases replace.
                if (newItem.IsCustom)
                {
                    if (this._customEffects[index].CustomName == newItem.CustomName)
                    {
                        return false;
                    }
                }
                else if (!this._customEffects[index].IsCustom)
                {
                    return false;
                }

                EffectItem oldItem = this._customEffects[index];
                // The undo pair is a removal followed by an insert at the same index. The indexer
                // assignment raises a Replace change, which initializes the new effect's timing.
                ListUndoUnit<VisualItem>.ListRemoveAt(this, oldItem, index);

                this._customEffects[index] = newItem;
                ListUndoUnit<VisualItem>.ListInsert(this, newItem, index);
                UpdateCustomEffectsPriority();
            }

            return true;

        }

        //remove with effect item
        public virtual bool RemoveCustomEffect(EffectItem effectItem)
        {
            try
            {
                // An effect not in the list gives IndexOf -1, and RemoveAt(-1) throws
                // ArgumentOutOfRangeException. That is caught and returns false with no undo entry
                // and no renumbering.
                int index = this._customEffects.IndexOf(effectItem);
                this._customEffects.RemoveAt(index);
                // The undo entry is recorded after the removal and uses the index the effect held
                // before it.
                ListUndoUnit<VisualItem>.ListRemoveAt(this, effectItem,index);
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
            catch (ArgumentNullException)
            {
                return false;
            }

            UpdateCustomEffectsPriority();

            return true;
        }

        //remove with effect id
        public void RemoveCustomEffect(Guid neeEffectId)
        {
            if (this._customEffects != null)
            {
                // Walks backwards so that removing an entry does not shift any index still to be
                // visited. Every effect with the given NeeGuid is removed, each with its own undo
                // entry.
                for (int index = this._customEffects.Count - 1; index >= 0; --index)
                {
                    if (this._customEffects[index].NeeGuid.Equals(neeEffectId))
                    {
                        this.RemoveCustomEffect(this._customEffects[index]);
                    }
                }
            }
        }

        public bool IsEffectItemVisiable(Guid neeEffectId)
        {
            if(_customEffects != null)
            {
                // Scans from the end, so when several effects share the NeeGuid the last one
                // decides. A missing effect counts as not visible.
                for(var index = _customEffects.Count - 1; index>= 0; index--)
                {
                    if(_customEffects[index].NeeGuid.Equals(neeEffectId))
                    {
                        return _customEffects[index].IsVisible;
                    }
                }
            }
            return false;
        }

        //Remove All custom effect 
        public virtual void RemoveAllCustomEffects()
        {
            // The snapshot must be taken before Clear, since the list is empty afterwards.
            // ListClear receives the removed effects as VisualItem.
            var removePairs = new List<VisualItem>(new List<EffectItem>(this._customEffects).Cast<VisualItem>()).ToList();

            ListUndoUnit<VisualItem>.ListClear(this, removePairs);
            // Clear raises a Reset change, which EffectItemCollection passes through its default
            // case. No per-item callback and no timeline notification happen here.
            this._customEffects.Clear();

            UpdateCustomEffectsPriority();
        }

        public virtual void RemoveAllBasicEffects()
        {
            // Basic effects are cleared without an undo entry. GetBasicEffectByType reloads the
            // defaults the next time it finds the list empty.
            this._basicEffects.Clear();
        }

        /// <summary>
        /// Do not support BasicEffect
        /// </summary>
        /// <param name="oldIndex"></param>
        /// <param name="newIndex"></param>
        public virtual void MoveCustomEffect(int oldIndex, int newIndex)
        {
            // Both indexes must lie in 0..Count-1, and either one out of range throws. Basic
            // effects cannot be moved through this method.
            if (oldIndex < 0 || oldIndex >= this._customEffects.Count ||
                newIndex < 0 || newIndex >= this._customEffects.Count)
            {
                throw new ArgumentOutOfRangeException("oldIndex", "oldIndex or newIndex is incorrect!");
            }

            VisualItem visualItem = this._customEffects[oldIndex];
            this._customEffects.Move(oldIndex, newIndex);
            // ListMove takes newIndex before oldIndex, the same order as the IUndoableList Move
            // member below, which swaps them back for ObservableCollection.Move.
            ListUndoUnit<VisualItem>.ListMove(this, newIndex, oldIndex);

            this.UpdateCustomEffectsPriority();
        }

        public bool CanPasteKeyframes(IDictionary<EffectItem, IList<KeyFrame>> copyKeyframes)
        {
            var ret = false;
            // Returns true at the first copied effect that could be pasted here, and false only
            // when none qualifies. ret is overwritten for each pair, so an earlier false does not
            // stick.
            foreach (KeyValuePair<EffectItem, IList<KeyFrame>> pair in copyKeyframes)
            {
                //the item type is not match to the source item type
                if ((pair.Key.AssetType & this.SupportedEffectType) <= 0)
                {
                    continue;
                }

                // base effect
                int index = this.GetBasicEffectIndex(pair.Key);
                // A copied effect is matched first against basic effects by name, then against
                // custom effects. Only the matched effect's CanInsertKeyframes decides.
                if (index >= 0)
                {
                    ret = this.BasicEffects[index].CanInsertKeyframes(pair.Value);
                }
                else
                {
                    //custom effect
                    index = this.GetCustomEffectIndex(pair.Key);
                    if (index >= 0)
                    {
                        ret = this.CustomEffects[index].CanInsertKeyframes(pair.Value);
                    }
                    else
                    {
                        //if current time is in the item range then allow to paste this keyframes
                        long relativeCurrentTime = this.FindParent<Timeline>().CurrentTime - this.StartTime;
                        // With no matching effect, pasting is allowed when the playhead is inside
                        // the item. StartTime 1000, Duration 500 and CurrentTime 1300 gives 300,
                        // which is in 0..500, so the answer is true. Both ends count.
                        if (relativeCurrentTime >= 0 && relativeCurrentTime <= this.Duration)
                        {
                            ret = true;
                        }
                    }
                }
                
                if (ret)
                {
                    return ret;
                }
            }

            return ret;
        }

        public void PasteKeyframes(IDictionary<EffectItem, IList<KeyFrame>> copyKeyframes)
        {
            // Uses the same matching as CanPasteKeyframes but applies every qualifying pair rather
            // than stopping at the first.
            foreach (KeyValuePair<EffectItem, IList<KeyFrame>> pair in copyKeyframes)
            {
                //the item type is not match to the source item type
                if ((pair.Key.AssetType & this.SupportedEffectType) <= 0)
                {
                    continue;
                }

                //base effect
                int index = this.GetBasicEffectIndex(pair.Key);
                if (index >= 0)
                {
                    this.BasicEffects[index].InsertKeyframes(pair.Value);
                }
                else
                {
                    //custom effect
                    index = this.GetCustomEffectIndex(pair.Key);
                    if (index >= 0)
                    {
                        this.CustomEffects[index].InsertKeyframes(pair.Value);
                    }
                    else
                    {
                        //if current time is in the item range then allow to paste this keyframes
                        long relativeCurrentTime = this.FindParent<Timeline>().CurrentTime - this.StartTime;
                        if (relativeCurrentTime >= 0 && relativeCurrentTime <= this.Duration)
                        {
                            // A missing effect is created to span the whole item, with the copied
                            // effect's AssetID and NeeGuid and its CustomName when custom.
                            EffectItem newEffect
                                = new EffectItem(
                                pair.Key.AssetID,
                                pair.Key.NeeGuid,
                                this.StartTime,
                                this.Duration,
                                this.FrameRate);
                            if (pair.Key.IsCustom)
                            {
                                newEffect.CustomName = pair.Key.CustomName;
                            }

                            // Keyframes are inserted only if AddCustomEffect accepted the effect.
                            // A refused duplicate means those keyframes are dropped.
                            if (this.AddCustomEffect(newEffect))
                            {
                                newEffect.InsertKeyframes(pair.Value);
                            }
                        }
                    }
                }
            }
        }

        internal void CopyEffectsFrom(SourceItem sourceItem, bool basicEffectOnly = true)
        {
            if(sourceItem != null)
            {
                bool needTrim = true;

                // durationDiff is the source's length at normal speed minus this item's length. A
                // zoomed source with Duration 200 and ZoomRatio 2 counts as 100, so against a
                // Duration of 150 the diff is -50.
                long durationDiff = (sourceItem.IsZoomed ? (long)(sourceItem.Duration / sourceItem.ZoomRatio) : sourceItem.Duration) - this.Duration;

                // A negative diff trims this item itself by durationDiff, and the clones are then
                // left untrimmed. A positive diff, such as 250 against 150 giving 100, instead
                // trims each clone by -100.
                if(durationDiff < 0)
                {
                    needTrim = false;
                    this.Trim(false, durationDiff, false, 0);
                }

               foreach(EffectItem baseEffectItem in sourceItem.BasicEffects)
                {
                    EffectItem effectItem = baseEffectItem.Clone() as EffectItem;
                    // Clones are detached from undo history before being trimmed. Only their
                    // keyframe data is read, and the basic clones are never added.
                    effectItem.UndoHistory = null;

                    if (needTrim && durationDiff != 0)
                    {
                        effectItem.Trim(false, -durationDiff, false, 0);
                    }

                    foreach (EffectItem item in this.BasicEffects)
                    {
                        // Basic effects match on Name and NeeGuid. The enable flag and
                        // interpolation come from the original source effect, while sticky and
                        // enabled keyframes come from the trimmed clone.
                        if (item.Name == effectItem.Name && effectItem.NeeGuid == item.NeeGuid)
                        {
                            item.IsKeyFrameEnable = baseEffectItem.IsKeyFrameEnable;
                            if (item.KeyFrameSet.BeginStickyKeyFrame != null && effectItem.KeyFrameSet.BeginStickyKeyFrame != null)
                            {
                                item.KeyFrameSet.BeginStickyKeyFrame.CopyFrom(effectItem.KeyFrameSet.BeginStickyKeyFrame);
                            }

                            if (item.IsKeyFrameEnable)
                            {
                                 item.KeyFrameSet.CopyEnableKeyFrames(effectItem.KeyFrameSet.KeyFrames);
                            }

                            item.InterpolateMethod = baseEffectItem.InterpolateMethod;
                        }
                    }
                }

                if(!basicEffectOnly)
                {
                    foreach(EffectItem effectItem in sourceItem.CustomEffects)
                    {
                        bool isAdd = true;
                        EffectItem item = effectItem.Clone() as EffectItem;
                        item.UndoHistory = null;

                        if (needTrim && durationDiff != 0)
                        {
                            item.Trim(false, -durationDiff, false, 0);
                        }

                        // A custom effect matching on Name and NeeGuid gets its settings
                        // overwritten and its EffectProperty cleared. Otherwise the trimmed clone
                        // is added through AddCustomEffect, subject to the duplicate check.
                        for (int i = 0; i < this.CustomEffects.Count; ++i)
                        {
                            EffectItem myEffect = this.CustomEffects[i];
                            if (item.Name == myEffect.Name && item.NeeGuid == myEffect.NeeGuid)
                            {
                                myEffect.IsKeyFrameEnable = effectItem.IsKeyFrameEnable;
                                myEffect.KeyFrameSet.BeginStickyKeyFrame.CopyFrom(item.KeyFrameSet.BeginStickyKeyFrame);
                                myEffect.EffectProperty = null;

                                if (myEffect.IsKeyFrameEnable)
                                {
                                    myEffect.KeyFrameSet.CopyEnableKeyFrames(item.KeyFrameSet.KeyFrames);
                                }

                                myEffect.InterpolateMethod = effectItem.InterpolateMethod;
                                isAdd = false;
                                break;
                            }
                        }

                        if (isAdd)
                        {
                            (effectItem.Clone() as EffectItem).UndoHistory = null;
                            this.AddCustomEffect(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 将NEE底层的effect属性拷贝到RE的effectItem上
        /// </summary>
        /// <param name="neEffect"></param>
        internal void CopyEffectFrom(NEE.NeTimelineEffect neEffect)
        {
            // Basic effects are searched before custom ones, and only the first effect whose
            // EffectAsset has the GUID of the given NEE effect receives its property config.
            foreach (var effectItem in this._basicEffects)
            {
                if (effectItem.EffectAsset != null && 
                    effectItem.EffectAsset.NeeGuid == ((INeTimelineEffect)neEffect).GUID)
                {
                    effectItem.CopyPropertyConfigFrom(neEffect);
                    return;
                }
            }

            foreach (var effectItem in this._customEffects)
            {
                if (effectItem.EffectAsset != null && 
                    effectItem.EffectAsset.NeeGuid == ((INeTimelineEffect)neEffect).GUID)
                {
                    effectItem.CopyPropertyConfigFrom(neEffect);
                    return;
                }
            }
        }

        /// <summary>
        /// Keyframe depends on StartTime, Duration, LeftOffset and RightOffset
        /// SourceItem's base.UpdateEffectsDuration only handle accepted SourceItem type,.
        /// </summary>
        internal void UpdateEffectsDuration()
        {
            try
            {
                // Only Video, Audio, CompositeObject and Placeholder items are handled. For any
                // other AssetType the effects keep their current ranges.
                if(this.AssetType == AssetType.Video || this.AssetType == AssetType.Audio
                    || this.AssetType == AssetType.CompositeObject
                    || this.AssetType == AssetType.Placeholder)
                {
                    // The left side is touched only when LeftOffset is positive. With LeftOffset 0
                    // the effects' StartTime and LeftOffset are not changed here.
                    if(this.LeftOffset > 0)
                    {
                        bool isStartChange = true;
                        // The special case needs a Cross fade-in with a CrossItem and an audio
                        // fade type other than FadeInAndFadeOut or CrossFade. The previous item
                        // must also not share this item's AssetID reference, since ReferenceEquals
                        // compares references.
                        if(this.FadeInTransition != null && this._fadeInTransitionItem.TransitionType == TransitionType.Cross 
                            && this.FadeInTransition.CrossItem != null 
                            && this.FadeInTransition.AudioFadeType != AudioFadeType.FadeInAndFadeOut
                            && this.FadeInTransition.AudioFadeType != AudioFadeType.CrossFade)
                        {
                            bool isTransPreLinked = true;
                            var track = this.FindParent<Track>();
                            var preItem =  track.GetPreviousItem(this) as SourceItem;
                            if(preItem != null)
                            {
                                if (object.ReferenceEquals(preItem.AssetID, this.AssetID))
                                    isTransPreLinked = false;
                            }
                            if (isTransPreLinked)
                            {
                                // Effects start at the later of the media's hidden start and the
                                // cross start. StartTime 1000, LeftOffset 300 and cross start 800
                                // give max(700,800) = 800, so transOffset is 200, effects start at
                                // 800 and the LeftOffset becomes 100.
                                long transOffset = this.StartTime - Math.Max(this.StartTime - this.LeftOffset, this.FadeInTransition.StartTime);
                                if (transOffset > 0)
                                {
                                    long newStartTime = this.StartTime - transOffset;
                                    long newLeftOffset = this.LeftOffset - transOffset;
                                    foreach (var item in this.BasicEffects)
                                    {
                                        item.StartTime = newStartTime;
                                        item.LeftOffset = newLeftOffset;
                                    }
                                    foreach (var item in this.CustomEffects)
                                    {
                                        item.StartTime = newStartTime;
                                        item.LeftOffset = newLeftOffset;
                                    }
                                    isStartChange = false;
                                }
                            }
                        }
                        if (isStartChange)
                        {
                            foreach (var item in this.BasicEffects)
                            {
                                item.StartTime = this.StartTime;
                                item.LeftOffset = this.LeftOffset;
                                item.LeftOffset1X = this.LeftOffset1X;
                            }
                            foreach (var item in this.CustomEffects)
                            {
                                item.StartTime = this.StartTime;
                                item.LeftOffset = this.LeftOffset;
                                item.LeftOffset1X = this.LeftOffset1X;
                            }
                        }
                    }

                    // The right side needs a parent track. The next item's Cross fade-in must name
                    // this item as CrossItem and must not use FadeInAndFadeOut.
                    if (this.RightOffset > 0 && this.FindParent<Track>() != null)
                    {
                        bool isEndChange = true;
                        var track = this.FindParent<Track>();
                        var nextItem = track.GetNextItem(this) as SourceItem;
                        if (nextItem != null && nextItem.FadeInTransition != null
                            && nextItem.FadeInTransition.TransitionType == TransitionType.Cross
                            && nextItem.FadeInTransition.CrossItem == this 
                            && nextItem.FadeInTransition.AudioFadeType != AudioFadeType.FadeInAndFadeOut)
                        {
                            bool isTransNextLinked = true;
                            if (object.ReferenceEquals(AssetID, nextItem.AssetID))
                                isTransNextLinked = false;
                            if (isTransNextLinked)
                            {
                                long endingSTime = this.StartTime + this.Duration;
                                // Effects reach to the cross end but not past the hidden media. An
                                // end of 1500, RightOffset 300 and cross end 1650 give
                                // min(1650,1800) - 1500 = 150, so the effects' RightOffset becomes
                                // 300 - 150 = 150.
                                long transOffset = Math.Min(nextItem.FadeInTransition.StartTime + nextItem.FadeInTransition.Duration, endingSTime + this.RightOffset) - endingSTime;
                                if (transOffset > 0)
                                {
                                    long newRightOffset = this.RightOffset - transOffset;
                                    foreach (var item in this.BasicEffects)
                                    {
                                        item.RightOffset = newRightOffset;
                                    }
                                    foreach (var item in this.CustomEffects)
                                    {
                                        item.RightOffset = newRightOffset;
                                    }
                                    isEndChange = false;
                                }
                            }
                        }
                        if(isEndChange)
                        {
                            foreach (var item in this.BasicEffects)
                            {
                                item.RightOffset = this.RightOffset;
                                item.RightOffset1X = this.RightOffset1X;
                            }
                            foreach (var item in this.CustomEffects)
                            {
                                item.RightOffset = this.RightOffset;
                                item.RightOffset1X = this.RightOffset1X;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged through NVTrace. It is rethrown only when editing debug is
                // enabled in the configuration, and otherwise the update is abandoned part way.
                NVTrace.ExceptionOutput(ex);
                if (EditingSolution.Configuration.Debug.IsEditingDebugEnable)
                {
                    throw ex;
                }
            }
        }

        public override void ResetAssetID(AssetId assetID)
        {
            // After the base resets the asset, every effect takes the item's new
            // NativeMediaDuration and offsets so it covers the same media span.
            base.ResetAssetID(assetID);

            foreach (EffectItem effectItem in this.BasicEffects)
            {
                effectItem.NativeMediaDuration = this.NativeMediaDuration;
                effectItem.LeftOffset = this.LeftOffset;
                effectItem.RightOffset = this.RightOffset;
            }

            foreach (EffectItem effectItem in this.CustomEffects)
            {
                effectItem.NativeMediaDuration = this.NativeMediaDuration;
                effectItem.LeftOffset = this.LeftOffset;
                effectItem.RightOffset = this.RightOffset;
            }

            // A Cross fade-in is dropped through the setter, which records undo, when the previous
            // item on the track no longer ends exactly at this item's StartTime.
            if (this.FadeInTransition != null && this.FadeInTransition.TransitionType == TransitionType.Cross)
            {
                var track = this.FindParent<Track>();
                if (track != null)
                {
                    VisualItem pre = track.GetPreviousItem(this);
                    if (pre != null && pre.StartTime + pre.Duration != StartTime)
                    {
                        this.FadeInTransition = null;
                    }
                }
            }

            if (this.FadeOutTransition != null)
            {
                // times is the gap between the item end and the fade-out end. An item end of 2000
                // and a fade-out end of 1900 give 100. Both branches pass the absolute value, 100
                // either way, to Trim.
                var times = this.StartTime + this.Duration - (this.FadeOutTransition.StartTime + this.FadeOutTransition.Duration);
                if (times > 0)
                {
                    this.FadeOutTransition.Trim(false, times, false, 0);
                }
                else if (times < 0)
                {
                    this.FadeOutTransition.Trim(false, -times, false, 0);
                }
            }
        }

        public void RemoveLinkedItem()
        {
            // The partner is unlinked first, then this item. Each setter records undo and resets
            // its LinkageOffset to 0.
            if(this.LinkedItem != null)
            {
                this.LinkedItem.LinkedItem = null;
            }
            LinkedItem = null;
        }

        protected int GetBasicEffectIndex(EffectItem effectItem)
        {
            // Effects whose NeeGuid is not a basic effect never match. Among basic ones only Name
            // is compared, because all five defaults share one NeeGuid.
            if (!EffectGuids.IsBasicEffect(effectItem.NeeGuid))
            {
                return -1;
            }

            // compare by name
            foreach (EffectItem item in this._basicEffects)
            {
                if (item.Name == effectItem.Name)
                {
                    return this._basicEffects.IndexOf(item);
                }
            }

            return -1;
        }

        protected int GetCustomEffectIndex(EffectItem effectItem)
        {
            // If either effect is custom, matching is by AssetID. Otherwise two effects match only
            // when both Name and NeeGuid agree.
            bool isCustomItem = effectItem.IsCustom;
            foreach (EffectItem customEffectItem in this._customEffects)
            {
                if (isCustomItem || customEffectItem.IsCustom)
                {
                    if (customEffectItem.AssetID == effectItem.AssetID)
                    {
                        return this._customEffects.IndexOf(customEffectItem);
                    }
                }
                else
                {
                    // compare by name
                    if (customEffectItem.Name == effectItem.Name &&
                       customEffectItem.NeeGuid == effectItem.NeeGuid)
                    {
                        return this._customEffects.IndexOf(customEffectItem);
                    }
                }
            }

            return -1;
        }

        internal EffectItem GetBasicEffectByType(EffectType type)
        {
            // An empty basic list is refilled with the defaults before searching, so a type
            // present in the defaults is always found.
            if (this._basicEffects.Count == 0)
            {
                this.LoadBasicEffects();
            }

            foreach (EffectItem effect in this._basicEffects)
            {
                if (effect.EffectType == type)
                    return effect;
            }

            return null;
        }

        internal virtual void LoadBasicEffects()
        {
            // Builds the defaults only when the list is empty, so repeated calls never add
            // duplicates.
            if (this.BasicEffects.Count == 0)
            {
                AssetId effectAsset = LibraryHelper.GetEffectAssetId(EffectGuids.LinearTransformEffect, -1);
                var allEffects = new List<EffectItem>()
                {
                    new BasicEffectItem(
                        effectAsset,
                        EffectGuids.LinearTransformEffect,
                        this.StartTime,
                        this.Duration,
                        this.FrameRate,
                        Strings.EditingAnchorPoint,
                        EffectType.AnchorPoint),
                    new BasicEffectItem(
                        effectAsset,
                        EffectGuids.LinearTransformEffect,
                        this.StartTime,
                        this.Duration,
                        this.FrameRate,
                        Strings.EditingPosition,
                        EffectType.Position),
                    new BasicEffectItem(
                        effectAsset,
                        EffectGuids.LinearTransformEffect,
                        this.StartTime,
                        this.Duration,
                        this.FrameRate,
                        Strings.EditingScale,
                        EffectType.Scale),
                    new BasicEffectItem(
                        effectAsset,
                        EffectGuids.LinearTransformEffect,
                        this.StartTime,
                        this.Duration,
                        this.FrameRate,
                        Strings.EditingRotation,
                        EffectType.Rotation),
                    new BasicEffectItem(
                        effectAsset,
                        EffectGuids.LinearTransformEffect,
                        this.StartTime,
                        this.Duration,
                        this.FrameRate,
                        Strings.EditingOpacity,
                        EffectType.Opacity)
                };

                // The four later entries take the first entry's NeEffectCOM, so all five drive one
                // shared effect object. OnEffectItemCollectionChanged later relies on index 0
                // holding it.
                allEffects[1].SetNeEffectCOM(allEffects[0].NeEffectCOM);
                allEffects[2].SetNeEffectCOM(allEffects[0].NeEffectCOM);
                allEffects[3].SetNeEffectCOM(allEffects[0].NeEffectCOM);
                allEffects[4].SetNeEffectCOM(allEffects[0].NeEffectCOM);

                this.AddBasicEffects(allEffects);
            }
        }

        // update priority of base effectItems, Anchor-0, Position-1, Scale-2, Rotation-3, Opacity4. AudioVolume keep 0.
        protected void UpdateBaseEffectsPriority()
        {
            // Numbers only AnchorPoint and AudioLevel effects, from 0 in list order. The
            // priorities of all other basic effects are left as they are.
            int priority = 0;
            foreach (EffectItem effectItem in this._basicEffects)
            {
                if (EffectType.AnchorPoint == effectItem.EffectType || EffectType.AudioLevel == effectItem.EffectType)
                {
                    effectItem.Priority = priority++;
                }
            }
        }

        // update priority of custom effectItems
        protected void UpdateCustomEffectsPriority()
        {
            // Custom priorities start at the number of basic effects that
            // EffectPriorityEqualityComparer counts as distinct. With a count of 1 and three
            // custom effects, the custom ones get 1, 2 and 3 in list order.
            int priority = this._basicEffects.Distinct(new ItemHelper.EffectPriorityEqualityComparer()).Count();

            foreach (EffectItem effectItem in this._customEffects)
            {
                effectItem.Priority = priority++;
            }
        }
 
        protected virtual void UpdateAttachedItemsLeft(long offset)
        {
            // Effects copy the item's LeftOffset. Their StartTime is reset only when
            // PlaceholderOffset is positive.
            foreach (EffectItem pair in this.BasicEffects)
            {
                pair.LeftOffset = this.LeftOffset;
                if (this.PlaceholderOffset > 0)
                {
                    pair.StartTime = this.StartTime;
                }
            }

            foreach (EffectItem pair in this.CustomEffects)
            {
                pair.LeftOffset = this.LeftOffset;
                if (this.PlaceholderOffset > 0)
                {
                    pair.StartTime = this.StartTime;
                }
            }

            // A fade-in longer than the trimmed item is cut to the item's Duration.
            if (this._fadeInTransitionItem != null && this._fadeInTransitionItem.Duration > this.Duration)
            {
                this._fadeInTransitionItem.Duration = this.Duration;
            }

            if (this._fadeOutTransitionItem != null)
            {
                // The fade-out moves back by offset and is then clamped so it starts no earlier
                // than the item and is no longer than it.
                this._fadeOutTransitionItem.StartTime -= offset;

                if (this._fadeOutTransitionItem.StartTime < this.StartTime)
                {
                    this._fadeOutTransitionItem.StartTime = this.StartTime;
                }
                if (this._fadeOutTransitionItem.Duration > this.Duration)
                {
                    this._fadeOutTransitionItem.Duration = this.Duration;
                }

                // check fadein and fadeout transition
                if (this._fadeInTransitionItem != null)
                {
                    // When both transitions start together, the fade-out is removed through its
                    // setter. When the fade-in overlaps, the fade-out moves to the fade-in end and
                    // is shortened to the item end: item 0..1000, fade-in ending at 300 and
                    // fade-out length 800 give start 300 and length 700.
                    if (this._fadeInTransitionItem.StartTime == this._fadeOutTransitionItem.StartTime)
                    {
                        // remove fadeout transition
                        this.FadeOutTransition = null;
                    }
                    else if (this._fadeInTransitionItem.StartTime + this._fadeInTransitionItem.Duration > this._fadeOutTransitionItem.StartTime)
                    {
                        this._fadeOutTransitionItem.StartTime = this._fadeInTransitionItem.StartTime + this._fadeInTransitionItem.Duration;
                        if (this._fadeOutTransitionItem.StartTime + this._fadeOutTransitionItem.Duration > this.StartTime + this.Duration)
                        {
                            this._fadeOutTransitionItem.Duration -= this._fadeOutTransitionItem.StartTime + this._fadeOutTransitionItem.Duration - (this.StartTime + this.Duration);
                        }
                    }
                }
            }
        }
    
        protected virtual void UpdateAttachedItemsRight(long offset)
        {
            foreach (EffectItem pair in this.BasicEffects)
            {
                // With a positive PlaceholderOffset, effects start at that offset value.
                // RightOffset is always copied.
                if (this.PlaceholderOffset > 0)
                {
                    pair.StartTime = this.PlaceholderOffset;
                }
                pair.RightOffset = this.RightOffset;
            }

            foreach (EffectItem pair in this.CustomEffects)
            {
                if (this.PlaceholderOffset > 0)
                {
                    pair.StartTime = this.PlaceholderOffset;
                }
                pair.RightOffset = this.RightOffset;
            }

            if (_fadeOutTransitionItem != null)
            {
                // The fade-out shifts forward by offset, never below 0, and is then clamped to the
                // item's start and Duration.
                if (this._fadeOutTransitionItem.StartTime + offset >= 0)
                    this._fadeOutTransitionItem.StartTime += offset;
                else
                    this._fadeOutTransitionItem.StartTime = 0;

                if (this._fadeOutTransitionItem.StartTime < this.StartTime)
                {
                    this._fadeOutTransitionItem.StartTime = this.StartTime;
                }
                if (this._fadeOutTransitionItem.Duration > this.Duration)
                {
                    this._fadeOutTransitionItem.Duration = this.Duration;
                }
            }

            if (this._fadeInTransitionItem != null)
            {
                if (this._fadeInTransitionItem.TransitionType != TransitionType.Cross 
                    && _fadeInTransitionItem.Duration > this.Duration)
                {
                    _fadeInTransitionItem.Duration = this.Duration;
                }
                else if (TransitionType.Cross == this._fadeInTransitionItem.TransitionType && this._fadeInTransitionItem.CrossItem != null)
                {
                    // crossItemRemainLength is the part of the cross that lies over the previous
                    // item. If the cross item ends at 1000 and the fade-in starts at 900, that
                    // part is 100. With item Duration 500, a fade-in of 700 exceeds 100 + 500 and
                    // is cut to 600.
                    long crossItemRemainLength = this._fadeInTransitionItem.CrossItem.StartTime + this._fadeInTransitionItem.CrossItem.Duration - this._fadeInTransitionItem.StartTime;
                    if (this._fadeInTransitionItem.Duration - crossItemRemainLength > this.Duration)
                    {
                        this._fadeInTransitionItem.Duration = crossItemRemainLength + this.Duration;
                    }
                }

                // check fadein and fadeout transition
                if (this._fadeOutTransitionItem != null)
                {
                    // Equal starts remove the fade-in through its setter. Otherwise an overlapping
                    // fade-in is shortened to end exactly where the fade-out starts.
                    if (this._fadeInTransitionItem.StartTime == this._fadeOutTransitionItem.StartTime)
                    {
                        this.FadeInTransition = null;
                    }
                    else if (this._fadeInTransitionItem.StartTime + this._fadeInTransitionItem.Duration > this._fadeOutTransitionItem.StartTime)
                    {
                        this._fadeInTransitionItem.Duration = this._fadeOutTransitionItem.StartTime - this._fadeInTransitionItem.StartTime;
                    }
                }
            }
        }

        protected virtual void UpdateAttachedItemsStart(long offset)
        {
            // Effects always follow the new StartTime, even while the frame rate is changing.
            foreach (EffectItem pair in this._basicEffects)
            {
                pair.StartTime = this.StartTime;
            }

            foreach (EffectItem pair in this._customEffects)
            {
                pair.StartTime = this.StartTime;
            }

            if (!this.IsFrameRateChanging)
            {
                bool isApplyingMovieTheme = false;
                // During a movie theme, transitions move only for non-audio items. Otherwise they
                // move under the same condition as in the StartTime setter.
                if (EditingSolution.CurrentStatus == Interface.EditingStatus.IsInApplyingMovieTheme && !(this is AudioItem))
                {
                    isApplyingMovieTheme = true;
                }

                if (this._fadeInTransitionItem != null)
                {
                    if ((this.UndoHistory != null && this.UndoHistory.IsStarted
                        || EditingSolution.CurrentStatus == Interface.EditingStatus.IsInLoading) || isApplyingMovieTheme)
                    {
                        if (TransitionType.Cross == this._fadeInTransitionItem.TransitionType)
                        {
                            SourceItem crossItem = this._fadeInTransitionItem.CrossItem;

                            //  if this is the last cross item,translate crossIn to the next cross item
                            if (crossItem != null
                                && crossItem.StartTime + crossItem.Duration != this.StartTime
                                && crossItem.StartTime + crossItem.Duration == this._fadeInTransitionItem.StartTime + this._fadeInTransitionItem.Duration)
                            {
                                crossItem.FadeOutTransition = this._fadeInTransitionItem;
                                crossItem.FadeOutTransition.TransitionType = TransitionType.FadeOut;
                                this.FadeInTransition = null;
                            }
                            else
                            {
                                // Any other cross shifts by offset. A shift that would put it
                                // before 0 removes it instead.
                                long newStartTime = this._fadeInTransitionItem.StartTime + offset;
                                if (newStartTime >= 0)
                                {
                                    this._fadeInTransitionItem.StartTime = newStartTime;
                                }
                                else
                                {
                                    this.FadeInTransition = null;
                                }
                            }
                        }
                        else
                        {
                            // A non-cross fade-in is snapped to the item start rather than
                            // shifted.
                            this._fadeInTransitionItem.StartTime = this.StartTime;
                        }
                    }
                }

                if (this._fadeOutTransitionItem != null)
                {
                    if ((this.UndoHistory != null && this.UndoHistory.IsStarted ||
                        EditingSolution.CurrentStatus == Interface.EditingStatus.IsInLoading) || isApplyingMovieTheme)
                    {
                        this._fadeOutTransitionItem.StartTime += offset;
                    }
                }
            }
        }

        protected virtual void UpdateAttachedItems(
            bool updateStartTime,
            bool updateLeft,
            bool updateRight,
            long offset)
        {
            // Start updates run first. Left and right updates are chosen independently by the two
            // flags.
            if (updateStartTime == true)
            {
                this.UpdateAttachedItemsStart(offset);
            }

            if (updateLeft == true)
            {
                if (updateRight == true)
                {
                    bool isCrrossTrim = false;

                    // check if the source item become too small after left trim or right trim.
                    foreach (EffectItem item in this._basicEffects)
                    {
                        if (item.Duration + item.LeftOffset - this.LeftOffset <= 0)
                        {
                            isCrrossTrim = true;
                            break;
                        }
                    }

                    if (!isCrrossTrim)
                    {
                        foreach (EffectItem item in this._customEffects)
                        {
                            if (item.Duration + item.LeftOffset - this.LeftOffset <= 0)
                            {
                                isCrrossTrim = true;
                                break;
                            }
                        }
                    }


                    if (isCrrossTrim)
                    {
                        this.UpdateAttachedItemsRight(offset);
                        this.UpdateAttachedItemsLeft(offset);
                    }
                    else
                    {
                        this.UpdateAttachedItemsLeft(offset);
                        this.UpdateAttachedItemsRight(offset);
                    }
                }
                else
                {
                    this.UpdateAttachedItemsLeft(offset);
                }
            }
            else
            {
                if (updateRight == true)
                {
                   this.UpdateAttachedItemsRight(offset);
                }
            }
        }

        protected override void OnPreTrim(
            bool isLeftTrim,
            long offset,
            bool isOverwrite = false)
        {
            base.OnPreTrim(isLeftTrim, offset, isOverwrite);

            // Only right trims on a parent track that is not cutting are handled. Left trims and
            // trims during cutting go to the base only.
            if (!isLeftTrim)
            {
                Track parentTrack = this.Parent as Track;
                if (parentTrack != null && !parentTrack.IsInCutting)
                {
                    // right trim
                    if (isOverwrite)
                    {
                        //remove overwrited subsequent crossInTrans items
                        var currentItem = this as SourceItem;
                        var nextItem = null as SourceItem;
                        // An overwrite walks the following items. A cross fade-in ending exactly
                        // at the current item's end becomes that item's fade-out with no
                        // CrossItem, and one ending later is dropped.
                        while( (nextItem = parentTrack.GetNextItem(currentItem) as SourceItem) != null )
                        {
                            if (nextItem.FadeInTransition != null && nextItem.FadeInTransition.TransitionType == TransitionType.Cross)
                            {
                                if (nextItem.FadeInTransition.StartTime + nextItem.FadeInTransition.Duration == currentItem.StartTime + currentItem.Duration)
                                {
                                    currentItem.FadeOutTransition = nextItem.FadeInTransition;
                                    currentItem.FadeOutTransition.TransitionType = TransitionType.FadeOut;
                                    currentItem.FadeOutTransition.CrossItem = null;
                                    nextItem.FadeInTransition = null;
                                }
                                else if (nextItem.FadeInTransition.StartTime + nextItem.FadeInTransition.Duration > currentItem.StartTime + currentItem.Duration)
                                {
                                    nextItem.FadeInTransition = null;
                                }
                            }
                            currentItem = nextItem;

                            // The walk stops after the first item that ends past this item's end
                            // plus offset, the extent of the overwrite.
                            if (nextItem.StartTime + nextItem.Duration > this.StartTime + this.Duration + offset)
                                break;
                        }
                    }
                    else
                    {
                        // insertTrim
                        //remove next crossInTrans item
                        SourceItem nextItem = parentTrack.GetNextItem(this) as SourceItem;
                        // An insert trim checks only the next item. A cross ending exactly at this
                        // item's end is turned into this item's fade-out before the trim.
                        if (nextItem != null && nextItem.FadeInTransition != null 
                            && nextItem.FadeInTransition.TransitionType == TransitionType.Cross
                            && nextItem.FadeInTransition.StartTime + nextItem.FadeInTransition.Duration == this.StartTime + this.Duration)
                        {
                            this.FadeOutTransition = nextItem.FadeInTransition;
                            this.FadeOutTransition.TransitionType = TransitionType.FadeOut;
                            this.FadeOutTransition.CrossItem = null;
                            nextItem.FadeInTransition = null;
                        }
                    }
                }
            }
        }

        protected override void OnPostTrim(
            bool isLeftTrim,
            long offset)
        {
            // using the update attached items commond, update the carried out effect items and transition items
            this.UpdateAttachedItems(false, isLeftTrim, !isLeftTrim, offset);

            // Effect ranges are recomputed after the attached items are updated, and the base
            // post-trim runs last.
            this.UpdateEffectsDuration();

            base.OnPostTrim(isLeftTrim, offset);
        }

        protected override void SlipImpl(long offset)
        {
            // The slip updates both sides with the negated offset, after the base has applied the
            // slip.
            base.SlipImpl(offset);

            this.UpdateAttachedItems(false, true, true, -offset);

            this.UpdateEffectsDuration();
        }

        protected override void UpdateFrameRate(double newFrameRate)
        {
            if (newFrameRate > 0 && !DoubleUtilities.AreMoreClose(this._frameRate, newFrameRate))
            {
                // The time values scale by new rate / old rate. Going from 25 to 50 gives 2, so
                // StartTime 100 with Duration 50 becomes start 200 and end 300.
                double rate = newFrameRate / this._frameRate;
                long endTime = (long)Math.Round((this.StartTime + this.Duration) * rate);

                this.StartTime = (long)Math.Round(this.StartTime * rate);

                // can't have zero duration
                if (endTime - this.StartTime <= 0)
                {
                    endTime = this.StartTime + 1;
                }

                // The magnitude is rounded and the sign then restored, so a negative offset scales
                // the same way as a positive one.
                long newLeftOffset = (this.LeftOffset > 0) ? (long)Math.Round(this.LeftOffset * rate) : -(long)Math.Round(-this.LeftOffset * rate);
                if (this.LeftOffset != newLeftOffset)
                {
                    // The field is written directly after the undo entry, so the offset setter's
                    // side effects do not run. The 1X value is recomputed from the zoom ratio.
                    ObjectUndoUnit.SetProperty(this, "LeftOffset", this.LeftOffset, newLeftOffset);
                    this._leftOffset = newLeftOffset;
                    this._leftOffset1X = (long)Math.Ceiling(this._leftOffset / this._zoomRatio);
                }

                long newRightOffset = (this.RightOffset > 0) ? (long)Math.Round(this.RightOffset * rate) : -(long)Math.Round(-this.RightOffset * rate);
                if (this.RightOffset != newRightOffset)
                {
                    ObjectUndoUnit.SetProperty(this, "RightOffset", this.RightOffset, newRightOffset);
                    this._rightOffset = newRightOffset;
                    this._rightOffset1X = (long)Math.Ceiling(this._rightOffset / this._zoomRatio);
                }

                // TotalFrameDuration is the new visible length plus both offsets, and
                // NativeMediaDuration is that total divided by ZoomRatio.
                this.TotalFrameDuration = endTime - this.StartTime + this.LeftOffset + this.RightOffset;
                this.NativeMediaDuration = (long)(this.TotalFrameDuration / this.ZoomRatio);
                // _frameRate changes only after StartTime is set, so the StartTime setter runs
                // while the old rate is still stored. The notifications follow once all values are
                // consistent.
                this._frameRate = newFrameRate;

                this.NotifyPropertyChanged("LeftOffset");
                this.NotifyPropertyChanged("RightOffset");
                this.NotifyPropertyChanged("Duration");
                this.NotifyDurationChanged(DurationChangedAction.Replace);
            }
        }

        protected virtual void PatchOffset(ref long offset, double frameRate)
        {
        }

        private void CreateEffectsCollection()
        {
            this._basicEffects = new EffectItemCollection(this);
            this._customEffects = new EffectItemCollection(this);
        }

        protected enum EffectItemCollectionChangedType
        {
            Add,
            Remove,
            Replace
        }

        private class EffectItemCollection
            : ObservableCollection<EffectItem>
        {
            internal EffectItemCollection(SourceItem sourceItem)
            {
                this.SourceItem = sourceItem;
            }

            private void InitializeEffectItem(EffectItem item)
            {
                // Each added effect takes the item's undo history, timing, zoom and offsets and
                // becomes its child, so it spans the item exactly. A null or non-EffectItem
                // element is skipped.
                if (item != null)
                {
                    item.UndoHistory = this.SourceItem.UndoHistory;

                    item.StartTime = this.SourceItem.StartTime;
                    item.NativeMediaDuration = this.SourceItem.NativeMediaDuration;
                    item.TotalFrameDuration = this.SourceItem.TotalFrameDuration;
                    item.ZoomRatio = this.SourceItem.ZoomRatio;
                    item.LeftOffset = this.SourceItem.LeftOffset;
                    item.LeftOffset1X = this.SourceItem.LeftOffset1X;
                    item.RightOffset = this.SourceItem.RightOffset;
                    item.RightOffset1X = this.SourceItem.RightOffset1X;
                    item.Parent = this.SourceItem;
                }
            }

            private void NotifyTimelineChanged(TimelineChangeAction action)
            {
                // The notification is sent only when the item has a Timeline ancestor.
                if (this.Timeline != null)
                {
                    this.Timeline.NotifyTimelineChanged(
                        new TimelineChangedEventArgs(action));
                }
            }

            protected override void OnCollectionChanged(
                NotifyCollectionChangedEventArgs e)
            {
                // This runs before base.OnCollectionChanged raises the event, so subscribers
                // already see initialized effects. Move and Reset fall into default and get no
                // extra handling.
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        foreach (Object element in e.NewItems)
                        {
                            this.InitializeEffectItem(element as EffectItem);
                            this.SourceItem.OnEffectItemCollectionChanged(
                                element as EffectItem,
                                null,
                                EffectItemCollectionChangedType.Add);
                        }

                        // After an add, effect ranges are recomputed once for the whole batch.
                        this.SourceItem.UpdateEffectsDuration();
                        this.NotifyTimelineChanged(TimelineChangeAction.AddEffectItem);
                        break;
                    // Removals report the old effects, but effect ranges are not recomputed.
                    case NotifyCollectionChangedAction.Remove:
                        foreach (Object element in e.OldItems)
                        {
                            this.SourceItem.OnEffectItemCollectionChanged(
                                null,
                                element as EffectItem,
                                EffectItemCollectionChangedType.Remove);
                        }
                        this.NotifyTimelineChanged(TimelineChangeAction.RemoveEffectItem);
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        // Only the first new and old element are handled. The indexer assignment
                        // used by ReplaceEffect replaces one item at a time.
                        EffectItem newItem = e.NewItems[0] as EffectItem;
                        EffectItem oldItem = e.OldItems[0] as EffectItem;
                        this.InitializeEffectItem(newItem);
                        this.SourceItem.OnEffectItemCollectionChanged(
                            newItem,
                            oldItem,
                            EffectItemCollectionChangedType.Replace);
                        this.SourceItem.UpdateEffectsDuration();
                        this.NotifyTimelineChanged(TimelineChangeAction.AddEffectItem);
                        break;

                    default:
                        break;
                }

                base.OnCollectionChanged(e);
            }

            internal SourceItem SourceItem { get; private set; }

            internal Timeline Timeline
            {
                get { return this.SourceItem.FindParent<Timeline>(); }
            }
        }

        protected virtual void OnEffectItemCollectionChanged(
            EffectItem newItem,
            EffectItem oldItem,
            EffectItemCollectionChangedType type)
        {
 
            // Removing the last top-most custom effect resets every basic priority to 0. Opacity
            // is rebound to the shared object of the first basic effect, with config copied from
            // the object it used before.
            if (oldItem != null && EffectGuids.IsTopMostEffects(oldItem.NeeGuid))
            {
                if (this._customEffects.Count(item => EffectGuids.IsTopMostEffects(item.NeeGuid)) <= 0)
                {
                    foreach (EffectItem effectItem in this._basicEffects)
                    {
                        effectItem.Priority = 0;

                        if (effectItem.EffectType == EffectType.Opacity)
                        {
                            var neeEffect = effectItem.NeEffectCOM;
                            effectItem.SetNeEffectCOM(this._basicEffects[0].NeEffectCOM, false);

                            ItemHelper.CopyBasicEffectFxPropertyConfig(effectItem as BasicEffectItem, neeEffect);
                        }
                    }
                }
            }

            // Adding a top-most effect moves opacity to its own new NeTimelineEffectClass at
            // priority 0, with its old config copied over after a reset. Other non-audio basic
            // effects get priority 1. This is skipped when the comparer already counts exactly
            // two.
            if (newItem != null && EffectGuids.IsTopMostEffects(newItem.NeeGuid))
            {
                if (this._basicEffects.Distinct(new ItemHelper.EffectPriorityEqualityComparer()).Count() != 2)
                {
                    foreach (EffectItem effectItem in this._basicEffects)
                    {
                        if (effectItem.EffectType == EffectType.Opacity)
                        {
                            effectItem.Priority = 0;

                            var neeEffect = effectItem.NeEffectCOM;
                            ItemHelper.ResetBasicEffectFxPropertyConfig(false, effectItem as BasicEffectItem);
                            effectItem.SetNeEffectCOM(new NeTimelineEffectClass() { GUID = effectItem.NeeGuid }, false);

                            ItemHelper.CopyBasicEffectFxPropertyConfig(effectItem as BasicEffectItem, neeEffect);
                        }
                        else if (effectItem.EffectType != EffectType.AudioLevel)
                        {
                            effectItem.Priority = 1;
                        }
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Clearing must happen on the ModelDispatcher thread. From another thread it is queued
            // with BeginInvoke, so it runs later and not before Dispose returns.
            Action action = () =>
            {
                this._basicEffects.Clear();
                this._basicEffects = null;

                this._customEffects.Clear();
                this._customEffects = null;
            };

            try
            {
                if (!this.ModelDispatcher.CheckAccess())
                {
                    this.ModelDispatcher.BeginInvoke(new Action(() => { action(); }));
                }
                else
                {
                    action();
                }
            }
            catch (NullReferenceException)
            {
            }

            // Transitions and the buddy are disposed only on explicit disposal. The copy
            // constructor sets the buddy to the item that was copied.
            if (disposing)
            {
                if (this._fadeInTransitionItem != null)
                {
                    this._fadeInTransitionItem.Dispose();
                }

                if (this._fadeOutTransitionItem != null)
                {
                    this._fadeOutTransitionItem.Dispose();
                }
                
                if (this._buddyItem != null)
                {
                    this._buddyItem.Dispose();
                }
            }

            base.Dispose(disposing);
        }
        #region IUndoableList<VisualItem>

        void IUndoableList<VisualItem>.Insert(
            int index,
            VisualItem item)
        {
            // Inserts straight into the custom list with no ListUndoUnit call, then renumbers the
            // priorities. A null item throws.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            this._customEffects.Insert(index, item as EffectItem);

            this.UpdateCustomEffectsPriority();
        }

        void IUndoableList<VisualItem>.Insert(
            IList<int> indexes,
            IList<VisualItem> items)
        {
            try
            {
                if (indexes != null && items != null)
                {
                    // Each index is used both as the target position and to pick from items, so
                    // items must be laid out by those same index values. An out-of-range index is
                    // logged, and any inserts already made remain.
                    foreach (int index in indexes)
                    {
                        this._customEffects.Insert(index, items[index] as EffectItem);
                    }
            
                    this.UpdateCustomEffectsPriority();
                }
            }
            catch (ArgumentOutOfRangeException e)
            {
                NVTrace.ExceptionOutput(e);
            }
        }

        void IUndoableList<VisualItem>.RemoveAt(int index)
        {
            try
            {
                // An out-of-range index is logged, and the list and priorities stay as they were.
                this._customEffects.RemoveAt(index);
                
                this.UpdateCustomEffectsPriority();
            }
            catch (ArgumentOutOfRangeException e)
            {
                NVTrace.ExceptionOutput(e);
            }
        }

        void IUndoableList<VisualItem>.RemoveAt(IList<int> indexes)
        {
            try
            {
                // Indexes are removed in the order given, and each removal shifts the later
                // entries, so the caller's order decides which effects go.
                foreach (int index in indexes)
                {
                    this._customEffects.RemoveAt(index);
                }

                this.UpdateCustomEffectsPriority();
            }
            catch (ArgumentOutOfRangeException e)
            {
                NVTrace.ExceptionOutput(e);
            }
        }

        void IUndoableList<VisualItem>.Replace(int index, VisualItem item)
        {
        }

        void IUndoableList<VisualItem>.Replace(int startIndex, IList<VisualItem> items)
        {
        } 

        void IUndoableList<VisualItem>.Move(int newIndex, int oldIndex)
        {
            try
            {
                // The interface passes newIndex first, and ObservableCollection.Move takes
                // oldIndex first, hence the swap.
                this._customEffects.Move(oldIndex, newIndex);

                this.UpdateCustomEffectsPriority();
            }
            catch (ArgumentOutOfRangeException e)
            {
                NVTrace.ExceptionOutput(e);
            }
        }

        void IUndoableList<VisualItem>.Move(
            IList<int> newIndexes,
            IList<int> oldIndexes)
        {
        }

        void IUndoableList<VisualItem>.Clear()
        {
            // Clears without per-item callbacks, since Reset is not handled by
            // EffectItemCollection, then renumbers the priorities.
            this._customEffects.Clear();

            this.UpdateCustomEffectsPriority();
        }

        #endregion
    }
}
