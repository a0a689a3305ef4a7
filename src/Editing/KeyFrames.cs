/*
 * Keeps an effect's keyframes as frame positions, each backed by a PropertySet of effect values
 * that is registered with the effect engine only while its keyframe is enabled. KeyFrame turns
 * enable and position changes into engine updates and undo calls. KeyFrameSet owns the list, keeps
 * sticky keyframes at 0 and EndPosition, and routes inserts and removals through its IUndoableList
 * methods. Edits that change the effect's length disable every non-sticky keyframe before moving,
 * rescaling or dropping it, and leave it disabled. Both classes hold their undo History weakly and
 * pass it down to their children.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SelleVan.Common;
using SelleVan.Utilities.UndoRedo;
using System.Collections.ObjectModel;
using SelleVan.Editing.Serialization;

namespace SelleVan.Editing
{
    #region KeyFrame
    /// <summary>
    /// A single keyframe is a frame position plus an optional PropertySet. While the keyframe is
    /// enabled, its set is registered with the engine and the set's change events are re-raised as
    /// a Value change. While it is disabled, the set is kept but removed from the engine, so
    /// re-enabling restores the same values. Sticky keyframes mark the two ends;
    /// ChangeKeyFramePosition never moves them, and RemoveKeyFrame and RemoveKeyFrames refuse them.
    /// </summary>
    public class KeyFrame : DataModel, IUndoableObject
    {
        #region Members
        /// <summary>
        /// Null until AddSelf first creates it for an enabled frame, or until a set is passed to
        /// the constructor or cloned in by KeyFrameSet.AddKeyFrame.
        /// </summary>
        protected PropertySet _propertySet;
        protected EffectItem _effectItem;
        /// <summary>
        /// Frame position within the effect; -1 until first assigned.
        /// </summary>
        protected long _position = -1;
        protected bool _isEnable;
        protected bool _isSticky;
        protected bool _isSelected;
        bool _isAdded;

        //Undo
        WeakReference _undoHistory;
        #endregion

        #region Properties
        internal PropertySet PropertySet
        {
            get { return _propertySet; }
            set { _propertySet = value; }//init
        }

        public long Position
        {
            get { return _position; }
            // Assigning goes through SetPosition with update on, so the undo call is made and the
            // property set moves to the matching engine position.
            internal set
            {
                SetPosition(value, true);
            }
        }

        /// <summary>
        /// The engine-side position stored on the property set, as produced by PositionToFX; 0.0
        /// when there is no set.
        /// </summary>
        public double RelativePosition
        {
            get
            {
                if (PropertySet == null) return 0.0;
                return PropertySet.Position;
            }
        }

        /// <summary>
        /// Only AudioLevel effects use this. Their first property is read and written as an
        /// FXPropertyDouble; for any other effect type the getter returns 0 and the setter does
        /// nothing.
        /// </summary>
        public double Value
        {
            get
            {
                if (_effectItem.EffectType != EffectType.AudioLevel)
                    return 0;

                if (PropertySet == null)
                    return 0;

                return (PropertySet.Properties[0] as FXPropertyDouble).Value;
            }
            set
            {
                if (_effectItem.EffectType != EffectType.AudioLevel)
                    return;

                if (PropertySet == null)
                    return;

                (PropertySet.Properties[0] as FXPropertyDouble).Value = value;
            }
        }

        public bool IsEnable
        {
            get { return _isEnable; }
            // Order matters: the undo call captures the old value first, and _isEnable must
            // already hold the new value when AddSelf runs, because AddSelf returns early for a
            // disabled keyframe.
            internal set
            {
                if (_isEnable != value)
                {
                    //Undo.
                    ObjectUndoUnit.SetProperty(this, "IsEnable", _isEnable, value);

                    _isEnable = value;

                    NotifyPropertyChanged("IsEnable");

                    if (_isEnable)
                        AddSelf();
                    else
                        RemoveSelf();
                }
            }
        }

        public bool IsSticky
        {
            get { return _isSticky; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }
        #endregion

        public KeyFrame(EffectItem effectItem, bool isSticky)
        {
            _effectItem = effectItem;
            _isSticky = isSticky;

            _isEnable = false;
        }

        /// <summary>
        /// Used when the property set already exists. An enabled frame subscribes to the set's
        /// changes here, so Value changes are reported without going through AddSelf.
        /// </summary>
        public KeyFrame(EffectItem effectItem, bool isSticky, PropertySet propertySet, long position, bool isEnable)
        {
            _effectItem = effectItem;
            _isSticky = isSticky;
            _propertySet = propertySet;
            _position = position;
            _isEnable = isEnable;

            if (_isEnable)
            {
                _propertySet.PropertyChanged += PropertySet_PropertyChanged;
                _isAdded = true;
            }
        }

        /// <summary>
        /// Copies values only; position, enable state and stickiness stay as they are. Nothing
        /// happens when either side has no property set.
        /// </summary>
        public void CopyFrom(KeyFrame k)
        {
            if (_propertySet == null || k.PropertySet == null)
                return;

            _propertySet.CopyFrom(k.PropertySet);
        }

        /// <summary>
        /// Swaps values with k. A read-only snapshot of this frame's values is loaded from the
        /// engine at this frame's position before this frame is overwritten with k's values, and
        /// the snapshot is then copied into k. If the snapshot cannot be loaded, neither frame
        /// changes.
        /// </summary>
        public void Exchange(KeyFrame k)
        {
            if (_propertySet == null || k.PropertySet == null)
                return;

            PropertySet pOld = PropertySet.LoadReadOnlyPropertySet(_effectItem.EffectType, _effectItem.PositionToFX(Position), _effectItem.FXPropertyConfig, _effectItem);
            if (pOld == null)
                return;
            CopyFrom(k);           
            
            k.PropertySet.CopyFrom(pOld);
        }

        /// <summary>
        /// Unregisters the set from the engine and stops forwarding its changes, but keeps the set
        /// so AddSelf can register it again with the same values.
        /// </summary>
        internal void RemoveSelf()
        {
            if (_propertySet == null)
                return;

            _propertySet.RemoveSelf();
            _propertySet.PropertyChanged -= PropertySet_PropertyChanged;
            _isAdded = false;
        }

        /// <summary>
        /// The first time, a new set is created at this frame's engine position, with the effect's
        /// interpolation and this frame's undo history, and Value is reported as changed. Later
        /// calls re-add the kept set. Nothing happens without an engine effect object or while the
        /// frame is disabled.
        /// </summary>
        internal void AddSelf()
        {
            if (_effectItem.NeEffectCOM == null || !IsEnable || _isAdded)
                return;

            if (_propertySet == null)
            {
                _propertySet = PropertySet.CreatePropertySet(_effectItem.EffectType, _effectItem.PositionToFX(_position), _effectItem.FXPropertyConfig, _effectItem);
                _propertySet.InterpolateMethod = _effectItem.InterpolateMethod;
                _propertySet.UndoHistory = UndoHistory;

                NotifyPropertyChanged("Value");
            }
            else
            {
                _propertySet.AddSelf();
            }

            _propertySet.PropertyChanged += PropertySet_PropertyChanged;
            _isAdded = true;
        }

        void PropertySet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("Value");
        }

        protected void UpdatePosition()
        {
            if (_propertySet == null)
                return;

            double positionFX = _effectItem.PositionToFX(_position);
            _propertySet.Position = positionFX;
        }

        /// <summary>
        /// With isUpdate false only the frame position changes and the set keeps its engine
        /// position; UpdateKeyFramesToRelatived relies on this. The undo call is made even when the
        /// value is unchanged.
        /// </summary>
        internal void SetPosition(long value, bool isUpdate)
        {
            //Undo.
            ObjectUndoUnit.SetProperty(this, "Position", _position, value);

            _position = value;

            if (isUpdate)
                UpdatePosition();

            NotifyPropertyChanged("Position");
        }

        #region IUndoableObject
        /// <summary>
        /// Held weakly so a keyframe does not keep the history alive; returns null once the history
        /// has been collected. Setting it also passes the history to the property set, if there is
        /// one.
        /// </summary>
        public History UndoHistory
        {
            get
            {
                if (_undoHistory == null || !_undoHistory.IsAlive)
                    return null;

                return _undoHistory.Target as History;
            }
            set
            {
                _undoHistory = new WeakReference(value);

                if (_propertySet != null)
                    _propertySet.UndoHistory = UndoHistory;
            }
        }
        #endregion
        #region Serialization

        /// <summary>
        /// Writes the property values, then the frame position; nothing is written when the frame
        /// has no property set.
        /// </summary>
        internal void Serialize(Serialization.KeyFrameProperty keyframe)
        {
            if (keyframe != null && PropertySet != null)
            {
                PropertySet.Serialize(keyframe);
                keyframe.Position = Position;
            }
        }

        /// <summary>
        /// Restores values only; the caller has already chosen this keyframe by position.
        /// </summary>
        internal void Deserialize(Serialization.KeyFrameProperty keyframe)
        {
            if(keyframe != null && PropertySet != null)
            {
                PropertySet.Deserialize(keyframe);
            }
        }
        #endregion
    }
    #endregion
    #region KeyFrameSet
    /// <summary>
    /// The list of one effect's keyframes, kept in insertion order rather than position order, so
    /// every lookup scans the whole list by position. Positions run from StartPosition, always 0,
    /// to EndPosition.
    /// </summary>
    public class KeyFrameSet : DataModel, IUndoableList<KeyFrame>, IUndoableObject
    {
        #region Memebers
        protected EffectItem _effectItem;
        /// <summary>
        /// Adds and removals go through Insert and RemoveAt so that undo calls, engine registration
        /// and change forwarding stay in step; LoadFromNee is the one place that inserts directly.
        /// </summary>
        protected ObservableCollection<KeyFrame> _keyFrames = new ObservableCollection<KeyFrame>();

        //Undo
        WeakReference _undoHistory;
        #endregion

        #region Properties
        public ObservableCollection<KeyFrame> KeyFrames
        {
            get { return _keyFrames; }
        }

        public long StartPosition
        {
            get { return 0; }
        }

        /// <summary>
        /// Last frame of the effect. A Duration of 100 gives 99; a Duration of 1 or 0 is returned
        /// as is, so with Duration 0 both ends are 0.
        /// </summary>
        public long EndPosition
        {
            get
            {
                if (_effectItem.Duration > 1)
                    return _effectItem.Duration - 1;
                else
                    return _effectItem.Duration;
            }
        }
        #endregion
        #region Construction
        internal KeyFrameSet(EffectItem effectItem)
        {
            _effectItem = effectItem;
        }
        #endregion

        #region Operations

        /// <summary>
        /// With Duration 100, a disabled frame at 50 is enabled and returned, while a disabled
        /// frame at 99 (EndPosition) is returned still disabled. Only the first disabled match in
        /// list order is considered.
        /// </summary>
        public KeyFrame GetOrCreateKeyFrame(long position)
        {
            // If we have an enabled key frame at the queried position, return it immediately.
            KeyFrame enabledKeyFrame = GetEnableKeyFrame(position);
            if (null != enabledKeyFrame)
            {
                return enabledKeyFrame;
            }

            // We don't have an enabled key frame at the queried position.
            foreach (KeyFrame frame in _keyFrames)
            {
                // Is 'frame' a disabled key frame at the queried position?
                if (frame.Position == position)
                {
                    // Enable the keyframe if it is enableable.
                    if ((frame.Position > StartPosition) && (frame.Position < EndPosition))
                    {
                        frame.IsEnable = true;
                    }

                    // Return the disabled keyframe.
                    return frame;
                }
            }

            // We coudln't find a key frame at the queried position, so create a new one.
            return AddKeyFrame(position, true);
        }

        /// <summary>
        /// Enabled source keyframes are applied first. Each disabled source keyframe then
        /// overwrites the values of a disabled keyframe here at the same position. If there is
        /// none, a new disabled keyframe is added at that position; it starts from a copy of the
        /// begin sticky values, not the source's.
        /// </summary>
        public void CopyFromKeyFrames(IList<KeyFrame> ks)
        {
            CopyEnableKeyFrames(ks);

            foreach (KeyFrame k in ks)
            {
                if (!k.IsEnable)
                {
                    bool isCopy = false;
                    foreach (KeyFrame kself in _keyFrames)
                    {
                        if (kself.Position == k.Position && !kself.IsEnable)
                        {
                            kself.CopyFrom(k);
                            isCopy = true;
                            break;
                        }
                    }

                    if (!isCopy)
                    {
                        AddKeyFrame(k.Position, false);
                    }
                }
            }
        }

        /// <summary>
        /// Copies each enabled source keyframe's values into whatever GetOrCreateKeyFrame returns
        /// for the same position; at 0 this is the enabled begin sticky keyframe.
        /// </summary>
        internal void CopyEnableKeyFrames(IList<KeyFrame> ks)
        {
            foreach (KeyFrame k in ks)
            {
                if (k.IsEnable)
                {
                    KeyFrame keyFrame = GetOrCreateKeyFrame(k.Position);
                    if (keyFrame != null)
                        keyFrame.CopyFrom(k);
                }
            }
        }

        /// <summary>
        /// Sticky frames, frames not in this set and unchanged positions are ignored. An enabled
        /// frame moved onto another enabled non-sticky frame disables that frame, so one enabled
        /// frame remains at the target. Landing on either sticky position, or outside
        /// StartPosition..EndPosition, disables the moved frame, which keeps its values. Both
        /// sticky keyframes must exist, because their positions are read without a null check.
        /// </summary>
        public void ChangeKeyFramePosition(KeyFrame k, long position)
        {
            if (!_keyFrames.Contains(k))
                return;

            if (k.Position == position)
                return;

            if (k.IsSticky)
                return;

            KeyFrame kOld = GetEnableKeyFrame(position);
            KeyFrame kBegin = BeginStickyKeyFrame;
            KeyFrame kEnd = EndStickyKeyFrame;

            if (kOld != null && k.IsEnable && !kOld.IsSticky)
            {
                kOld.IsEnable = false;
            }
            if (position == kBegin.Position)
            {
                k.IsEnable = false;
            }
            if (position == kEnd.Position)
            {
                k.IsEnable = false;
            }
            if (position < StartPosition || position > EndPosition)
            {
                k.IsEnable = false;
            }

            // Set last, so a frame disabled above is already out of the engine when its set is
            // moved.
            k.Position = position;
        }

        /// <summary>
        /// Enabling happens during the scan. When several disabled frames share a position, only
        /// the first in list order is enabled; the rest then find it through IsHasKeyFrame and stay
        /// disabled.
        /// </summary>
        public void MakePossibleKeyFrameEnable()
        {   
            foreach (KeyFrame k in _keyFrames)
            {
                if (!k.IsEnable && !k.IsSticky && (k.Position > StartPosition) && (k.Position < EndPosition))
                {
                    if (!IsHasKeyFrame(k.Position))
                    {
                        k.IsEnable = true;
                    }
                }
            }
        }

        /// <summary>
        /// Only disabled frames strictly inside the range are dropped; disabled frames on or beyond
        /// the ends are kept. Candidates are collected first because the collection cannot change
        /// inside the foreach.
        /// </summary>
        public void RemoveDisableInsideRange()
        {
            List<KeyFrame> remove = new List<KeyFrame>();
            foreach (KeyFrame k in _keyFrames)
            {
                if (k.Position > StartPosition && k.Position < EndPosition && !k.IsEnable && !k.IsSticky)
                {
                    remove.Add(k);
                }
            }
            RemoveKeyFrames(remove);
        }

        /// <summary>
        /// Sticky keyframes are counted too.
        /// </summary>
        public int GetEnableKeyFrameNum()
        {
            int num = 0;
            foreach (KeyFrame k in _keyFrames)
            {
                if (k.IsEnable)
                    ++num;
            }
            return num;
        }

        public bool IsHasKeyFrame(long position)
        {
            foreach (KeyFrame k in _keyFrames)
            {
                if (k.Position == position && k.IsEnable)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Non-sticky frames are all disabled, and so removed from the engine, before any position
        /// changes, then shifted left. With offset 10, a frame at 30 moves to 20 and one at 5 to
        /// -5; they stay disabled. The end sticky moves to the new EndPosition; the begin sticky
        /// stays at StartPosition and takes ps's values when ps is given.
        /// </summary>
        public void TrimLeftKeyFrames(long offset, PropertySet ps)
        {
            //TrimLeft All the KeyFrames.
            //update offset of time
            foreach (KeyFrame k in _keyFrames)
            {
                if (!k.IsSticky)
                    k.IsEnable = false;
            }
            foreach (KeyFrame k in _keyFrames)
            {
                if (!k.IsSticky)
                    k.Position = k.Position - offset;
                else if (k.Position > StartPosition)
                {
                    // EndStickyKeyFrame.
                    k.Position = EndPosition;
                }
                else
                {
                    // BeginStickyKeyFrame.
                    k.Position = StartPosition;
                    if (ps != null)
                        k.PropertySet.CopyFrom(ps);
                }
            }
        }

        /// <summary>
        /// Non-sticky frames are disabled and keep their frame positions. The end sticky moves to
        /// the new EndPosition and takes ps's values when ps is given; the begin sticky stays at
        /// StartPosition.
        /// </summary>
        public void TrimRightKeyFrames(long offset, PropertySet ps)
        {
            //TrimRight All the KeyFrames.
            //update offset of time
            foreach (KeyFrame k in _keyFrames)
            {
                if (!k.IsSticky)
                    k.IsEnable = false;
            }
            
            foreach (KeyFrame k in _keyFrames)
            {
                if (!k.IsSticky)
                {
                    // Reassigning the same value still runs SetPosition, which makes the undo
                    // call, recomputes the set's engine position from the unchanged frame position
                    // through PositionToFX, and raises Position.
                    k.Position = k.Position;
                }
                else if (k.Position > StartPosition)
                {
                    // EndStickyKeyFrame.
                    k.Position = EndPosition;
                    if (ps != null)
                        k.PropertySet.CopyFrom(ps);
                }
                else
                {
                    // BeginStickyKeyFrame.
                    k.Position = StartPosition;
                }
            }
        }

        /// <summary>
        /// After all non-sticky frames are disabled, each one's frame position is derived from the
        /// engine position kept on its set through FXToPosition. Positions are set without update,
        /// so the engine positions stay fixed and the frame positions follow the effect's new
        /// length. The end sticky moves to EndPosition; the begin sticky is left alone.
        /// </summary>
        public void UpdateKeyFramesToRelatived()
        {
            foreach (KeyFrame k in _keyFrames)
            {
                if (!k.IsSticky)
                {
                    k.IsEnable = false;
                }
            }
            
            foreach (KeyFrame k in _keyFrames)
            {
                if (k.IsSticky)
                {
                    if (k.Position > StartPosition)
                    {
                        k.SetPosition(EndPosition, false);
                    }
                }
                else if (!k.IsSticky)
                {
                    k.SetPosition(_effectItem.FXToPosition(k.RelativePosition), false);
                }
            }
        }

        /// <summary>
        /// Non-sticky frames are disabled first, then every position is multiplied by factor and
        /// truncated toward zero. Non-sticky frames landing on or beyond either end are removed
        /// after the scan. With factor 0.5 and a new Duration of 50 (EndPosition 49), 30 becomes
        /// 15, 98 becomes 49 and is removed, and 1 becomes 0 and is removed.
        /// </summary>
        public void UpdateKeyFrames(double factor)
        {
            List<KeyFrame> remove = new List<KeyFrame>();
            
            foreach (KeyFrame k in _keyFrames)
            {
                if (!k.IsSticky)
                {
                    k.IsEnable = false;
                }
            }

            foreach (KeyFrame k in _keyFrames)
            {
                long position = (long)(k.Position * factor);
                if (position <= StartPosition)
                {
                    if (!k.IsSticky)
                    {
                        remove.Add(k);
                        continue;
                    }
                }
                else if (position >= EndPosition)
                {
                    if (!k.IsSticky)
                    {
                        remove.Add(k);
                        continue;
                    }
                }

                // Sticky frames never reach the removal list: any sticky frame that scales above 0
                // is placed at EndPosition, and the begin sticky keeps 0.
                if (k.IsSticky && position > StartPosition)
                {
                    k.Position = EndPosition;
                }
                else
                {
                    k.Position = position;
                }
            }
            
            RemoveKeyFrames(remove);
        }

        /// <summary>
        /// Position is assigned before enabling, so AddSelf creates the property set at the right
        /// engine position.
        /// </summary>
        internal void AddStickyKeyFrame(long position)
        {
            KeyFrame k = new KeyFrame(_effectItem, true);
            k.Position = position;
            k.IsEnable = true;
            k.UndoHistory = UndoHistory;

            Insert(_keyFrames.Count, k);
        }

        /// <summary>
        /// The frame is enabled only when asked and strictly inside the range. Otherwise it stays
        /// disabled and carries a clone of the begin sticky set, moved to this position, instead of
        /// an engine-created set. The undo history is attached before Insert, and the setter also
        /// passes it to any set already created.
        /// </summary>
        private KeyFrame AddKeyFrame(long position, bool isEnable)
        {
            KeyFrame k = new KeyFrame(_effectItem, false);
            k.Position = position;
            if (isEnable && position > StartPosition && position < EndPosition)
            {
                k.IsEnable = true;
            }
            else
            {
                // Always copy from the BeginStickyKeyFrame
                if (BeginStickyKeyFrame != null && BeginStickyKeyFrame.PropertySet != null)
                {
                    k.PropertySet = BeginStickyKeyFrame.PropertySet.Clone();
                }
                if (k.PropertySet != null)
                {
                    k.PropertySet.Position = position;
                }
            }

            k.UndoHistory = UndoHistory;

            Insert(_keyFrames.Count, k);

            return k;
        }

        /// <summary>
        /// Re-raises each keyframe's property change on the set under the same property name.
        /// </summary>
        private void KeyFrame_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// A null keyframe is ignored; a sticky keyframe, or one not in this set, throws
        /// InvalidOperationException.
        /// </summary>
        public void RemoveKeyFrame(KeyFrame k)
        {
            if (k == null)
                return;
            if (k.IsSticky || !_keyFrames.Contains(k))
                throw new InvalidOperationException("RemoveKeyFrame");

            RemoveAt(_keyFrames.IndexOf(k));
        }

        /// <summary>
        /// Every keyframe is checked before any is removed, so one sticky or foreign entry throws
        /// and leaves the set unchanged.
        /// </summary>
        public void RemoveKeyFrames(IList<KeyFrame> ks)
        {
            if (ks.Count <= 0)
                return;

            List<int> indexes = new List<int>(ks.Count);
            foreach (KeyFrame k in ks)
            {
                if (k.IsSticky || !_keyFrames.Contains(k))
                    throw new InvalidOperationException("RemoveKeyFrame");

                indexes.Add(_keyFrames.IndexOf(k));
            }

            RemoveAt(indexes);
        }

        /// <summary>
        /// Sticky keyframes are removed too; the removal goes to the undo list as one batch.
        /// </summary>
        internal void RemoveAllKeyFrame()
        {
            if (_keyFrames.Count <= 0)
                return;

            List<int> indexes = new List<int>(_keyFrames.Count);
            foreach (KeyFrame k in _keyFrames)
            {               
                indexes.Add(_keyFrames.IndexOf(k));
            }

            RemoveAt(indexes);
        }

        /// <summary>
        /// Keeps only the sticky keyframe at position 0.
        /// </summary>
        internal void RemoveAllKeyFrameExceptBegin()
        {
            if (_keyFrames.Count <= 0)
                return;

            List<int> indexes = new List<int>(_keyFrames.Count);
            foreach (KeyFrame k in _keyFrames)
            {
                if (k.IsSticky && k.Position == 0)
                {
                    continue;
                }
                indexes.Add(_keyFrames.IndexOf(k));
            }

            RemoveAt(indexes);
        }

        /// <summary>
        /// Disabled keyframes at the position are skipped; returns null when no enabled one sits
        /// exactly there.
        /// </summary>
        public KeyFrame GetEnableKeyFrame(long position)
        {
            foreach (KeyFrame k in _keyFrames)
            {
                if (k.Position == position && k.IsEnable)
                {
                    return k;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets are matched by engine position. A set at 0.0 updates the existing begin sticky
        /// keyframe, which must already be present. A set at 1.0 becomes an enabled end sticky
        /// keyframe. Any other set is turned into a frame position, has its engine position snapped
        /// to that frame, and is kept only if it lies strictly inside the range. Keyframes are
        /// appended directly, so no undo call is made and AddSelf does not run for sets the engine
        /// already holds.
        /// </summary>
        internal void LoadFromNee(NFX.IFXPropertyConfig propertyConfig)
        {
            List<PropertySet> pss = PropertySet.LoadPropertySets(_effectItem.EffectType, propertyConfig, _effectItem);
            if (pss != null && pss.Count > 0)
            {
                foreach (PropertySet ps in pss)
                {
                    ps.InterpolateMethod = _effectItem.InterpolateMethod;

                    if (ps.Position == 0.0)
                    {
                        BeginStickyKeyFrame.PropertySet.CopyFrom(ps);
                    }
                    else if (ps.Position == 1.0)
                    {
                        KeyFrame k = new KeyFrame(_effectItem, true, ps, EndPosition, true);
                        k.UndoHistory = UndoHistory;

                        k.PropertyChanged += KeyFrame_PropertyChanged;
                        _keyFrames.Insert(_keyFrames.Count, k);
                    }
                    else
                    {
                        long keyPosition = _effectItem.FXToPosition(ps.Position);
                        // An engine position that converts to frame 42 is rewritten as
                        // PositionToFX(42), so the stored value matches that frame exactly.
                        ps.Position = _effectItem.PositionToFX(keyPosition);
                        if (keyPosition > StartPosition && keyPosition < EndPosition)
                        {
                            KeyFrame k = new KeyFrame(_effectItem, false, ps, keyPosition, true);
                            k.UndoHistory = UndoHistory;

                            k.PropertyChanged += KeyFrame_PropertyChanged;
                            _keyFrames.Insert(_keyFrames.Count, k);
                        }
                    }
                }
                //add EndPosition KeyFrame.
                if (_keyFrames.Count > 1 && EndStickyKeyFrame == null)
                {
                    KeyFrame kr = new KeyFrame(_effectItem, true, null, EndPosition, false);
                    kr.UndoHistory = UndoHistory;

                    kr.PropertyChanged += KeyFrame_PropertyChanged;
                    // Enabling runs AddSelf, which creates the set this frame was built without.
                    // It has to come before CopyFrom, which reads that set.
                    kr.IsEnable = true;
                    kr.PropertySet.CopyFrom(_keyFrames[_keyFrames.Count - 1].PropertySet);
                    _keyFrames.Insert(_keyFrames.Count, kr);
                }
            }
        }

        public KeyFrame BeginStickyKeyFrame
        {
            get
            {
                //means the key frame of 0.0 position in time.
                foreach (KeyFrame k in _keyFrames)
                {
                    if (k.Position == 0 && k.IsSticky)
                    {
                        return k;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Any sticky keyframe not at position 0 counts as the end one.
        /// </summary>
        public KeyFrame EndStickyKeyFrame
        {
            get
            {
                foreach (KeyFrame k in _keyFrames)
                {
                    if (k.Position != 0 && k.IsSticky)
                    {
                        return k;
                    }
                }
                return null;
            }
        }
        #endregion

        #region IUndoableList
        /// <summary>
        /// Adds the item to the list, registers it with the engine, forwards its change events,
        /// hands the insert to the undo list and raises KeyFrame.
        /// </summary>
        public void Insert(int index, KeyFrame item)
        {
            _keyFrames.Insert(index, item);

            item.AddSelf();
            item.PropertyChanged += new PropertyChangedEventHandler(KeyFrame_PropertyChanged);

            //Undo.
            ListUndoUnit<KeyFrame>.ListInsert(this, item, index);

            NotifyPropertyChanged("KeyFrame");
        }

        /// <summary>
        /// Items go in one after another, so each index refers to the list as already grown by the
        /// earlier items; the batch is recorded as one undo unit.
        /// </summary>
        public void Insert(IList<int> indexes, IList<KeyFrame> items)
        {
            for (int i = 0; i < items.Count; ++i)
            {
                _keyFrames.Insert(indexes[i], items[i]);

                items[i].AddSelf();
                items[i].PropertyChanged += new PropertyChangedEventHandler(KeyFrame_PropertyChanged);
            }

            //Undo.
            ListUndoUnit<KeyFrame>.ListInsert(this, items, indexes);

            NotifyPropertyChanged("KeyFrame");
        }

        /// <summary>
        /// Reverse of Insert: the item leaves the list and the engine, its changes stop being
        /// forwarded, and its index is kept for undo.
        /// </summary>
        public void RemoveAt(int index)
        {
            KeyFrame item = _keyFrames[index];
            _keyFrames.RemoveAt(index);

            item.RemoveSelf();
            item.PropertyChanged -= new PropertyChangedEventHandler(KeyFrame_PropertyChanged);

            //Undo.
            ListUndoUnit<KeyFrame>.ListRemoveAt(this, item, index);

            NotifyPropertyChanged("KeyFrame");
        }

        /// <summary>
        /// All items are looked up from the indexes before anything is removed, and they are then
        /// removed by reference, because removing by index would shift the later entries. The
        /// original indexes go to the single undo call.
        /// </summary>
        public void RemoveAt(IList<int> indexes)
        {
            List<KeyFrame> items = new List<KeyFrame>(indexes.Count);
            foreach (int i in indexes)
            {
                items.Add(_keyFrames[i]);
            }

            List<KeyFrame> removeList = new List<KeyFrame>(items);
            while (removeList.Count > 0)
            {
                KeyFrame item = removeList[0];
                _keyFrames.Remove(item);

                item.RemoveSelf();
                item.PropertyChanged -= new PropertyChangedEventHandler(KeyFrame_PropertyChanged);

                removeList.Remove(item);
            }

            //Undo.
            ListUndoUnit<KeyFrame>.ListRemoveAt(this, items, indexes);

            NotifyPropertyChanged("KeyFrame");
        }

        /// <summary>
        /// The set supports only insert and removal; replace, move and clear all throw
        /// NotSupportedException.
        /// </summary>
        public void Replace(int index, KeyFrame item)
        {
            throw new NotSupportedException();
        }

        public void Replace(int startIndex, IList<KeyFrame> items)
        {
            throw new NotSupportedException();
        }

        public void Move(int newIndex, int oldIndex)
        {
            throw new NotSupportedException();
        }

        public void Move(IList<int> newIndexes, IList<int> oldIndexes)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        #region IUndoableObject
        /// <summary>
        /// Setting the history passes it down to every keyframe, and each keyframe passes it to its
        /// property set.
        /// </summary>
        public History UndoHistory
        {
            get
            {
                if (_undoHistory == null || !_undoHistory.IsAlive)
                    return null;

                return _undoHistory.Target as History;
            }
            set
            {
                _undoHistory = new WeakReference(value);

                foreach (KeyFrame k in _keyFrames)
                {
                    k.UndoHistory = UndoHistory;
                }
            }
        }
        #endregion
        #endregion

        #region Serialization
        /// <summary>
        /// Fills the caller's array with enabled keyframes in list order and stops once it is full.
        /// With 3 slots and 5 enabled keyframes, only the first 3 are written. With fewer enabled
        /// keyframes, the remaining slots are left untouched, and a null or empty array gets
        /// nothing.
        /// </summary>
        internal void Serialize(Serialization.KeyFrameProperty[] keyframes)
        {
            if (keyframes != null && keyframes.Length > 0)
            {
                int i = 0;
                foreach (KeyFrame k in _keyFrames)
                {
                    if (k.IsEnable)
                    {
                        KeyFrameProperty kf = new KeyFrameProperty();
                        k.Serialize(kf);
                        keyframes[i++] = kf;
                    }
                    if (i >= keyframes.Length)
                        return;
                }
            }
        }

        /// <summary>
        /// Each non-null entry goes to the keyframe GetOrCreateKeyFrame returns for its position.
        /// An existing keyframe there is reused, and a new one is enabled only if it lies strictly
        /// inside the range.
        /// </summary>
        internal void Deserialize(Serialization.KeyFrameProperty[] keyframes)
        {
            for (int i = 0; i < keyframes.Length; i++)
            {
                KeyFrameProperty kf =  keyframes[i];
                if(kf != null)
                {
                    KeyFrame frame = GetOrCreateKeyFrame(kf.Position);
                    if(frame != null)
                    {
                        frame.Deserialize(kf);
                    }
                }
            }
        }
        #endregion
    }
    #endregion

}
