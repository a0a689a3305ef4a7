/*
 * Wraps an engine effect (NETLEffect) as a timeline item and keeps its timeline span, keyframes
 * and engine attachment in step with the item model. When the item is added, AddToNEE attaches the
 * effect to the engine object its parent exposes, and RemoveFromNEE detaches it. LoadProperties
 * builds Property wrappers from the effect's static property set and one dynamic property set, and
 * KeyFrame children use it together with FXDynamicPropertyManager to create and bind per-position
 * sets. BasicEffect reuses a matching effect already on the parent instead of adding a second one,
 * and it reaches its dynamic properties through a manager index derived from its type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NeEE.Interop;

namespace SelleVan.Editing.Title
{
    public class Effect : VisualItem
    {
        /// <summary>
        /// Created in the constructor and not attached until AddToNEE runs. BasicEffect may replace
        /// it with an effect that is already on the parent.
        /// </summary>
        private NETLEffect _neeEffect;
        private List<KeyFrame> _keyFrames;

        internal NETLEffect NeeEffect
        {
            get { return _neeEffect; }
            set
            {
                _neeEffect = value;
            }
        }

        public override TimeSpan TimelineTime
        {
            get { return base.TimelineTime; }
            set
            {
                // The base is updated first so that the TimelineTime getter below returns the new
                // span, which is then copied into the engine struct.
                base.TimelineTime = value;
                NEE.REFERENCE_TIME_SPAN t = new NEE.REFERENCE_TIME_SPAN();
                t.StartTime = TimelineTime.StartTime;
                t.StopTime = TimelineTime.StopTime;
                _neeEffect.TimelineTime = t;
            }
        }

        /// <summary>
        /// Only stores the GUID on a fresh NETLEffect; nothing reaches the engine until AddToNEE
        /// attaches it.
        /// </summary>
        public Effect(Guid guid)
        {
            _neeEffect = new NETLEffect();
            _neeEffect.Guid = guid;
        }

        public ReadOnlyCollection<Property> GetProperties(double offset)
        {
            // Takes a read-only snapshot with isVariable false. The dynamic values come from an
            // existing set looked up by position, and no set is created or bound.
            return LoadProperties(offset, false).AsReadOnly();
        }

        public ReadOnlyCollection<KeyFrame> KeyFrames
        {
            get
            {
                if (_keyFrames == null)
                {
                    _keyFrames = new List<KeyFrame>();
                }
                return _keyFrames.AsReadOnly();
            }
        }

        public void Add(KeyFrame keyFrame)
        {
            if (_keyFrames == null)
            {
                _keyFrames = new List<KeyFrame>();
            }

            if (keyFrame == null || _keyFrames.Contains(keyFrame))
            {
                return;
            }

            _keyFrames.Add(keyFrame);
            base.Add(keyFrame);
        }

        public void Remove(KeyFrame keyFrame)
        {
            if (_keyFrames == null)
            {
                _keyFrames = new List<KeyFrame>();
            }

            if (keyFrame == null || !_keyFrames.Contains(keyFrame))
            {
                return;
            }

            _keyFrames.Remove(keyFrame);
            base.Remove(keyFrame);
        }

        protected override void AddToNEE()
        {
            // Only three parent kinds give an engine target: an effect-type Track, a MediaItem and
            // a Text. Any other parent, including audio or video tracks, leaves effectable null
            // and nothing is attached.
            NETLEffectable effectable = null;
            if (Parent is Track)
            {
                Track track = Parent as Track;
                if (track.Type == TrackType.Effect)
                {
                    effectable = track.NEEVTrack;
                }
            }
            else if (Parent is MediaItem)
            {
                effectable = (Parent as MediaItem).NeeSource;
            }
            else if (Parent is Text)
            {
                effectable = (Parent as Text).NeeSource;
            }

            if (effectable != null && _neeEffect != null)
            {
                effectable.AddEffect(_neeEffect);
            }
        }

        protected override void RemoveFromNEE()
        {
            if (_neeEffect == null)
            {
                return;
            }
            _neeEffect.RemoveSelf();
        }

        /// <summary>
        /// Null whenever reading the manager throws, for example when the effect or its
        /// PropertyConfig is missing, so callers test for null instead of catching. It is virtual
        /// so BasicEffect can pick a manager by index.
        /// </summary>
        internal virtual NFX.IFXDynamicPropertyManager FXDynamicPropertyManager
        {
            get
            {
                try
                {
                    return _neeEffect.PropertyConfig.DynamicPropertyManager;
                }
                catch
                {
                }
                return null;
            }
        }

        /// <summary>
        /// Each half is wrapped in its own try, so a failure in the static half still returns the
        /// dynamic properties and the reverse. If both fail, the list comes back empty. With
        /// isVariable true every wrapper is also bound to its set.
        /// </summary>
        internal List<Property> LoadProperties(double position, bool isVariable)
        {
            List<Property> list = new List<Property>();
            try
            {
                NFX.IFXStaticPropertySet staticSet = _neeEffect.PropertyConfig.StaticPropertySet;
                AddFXProperty(list, staticSet, isVariable);
            }
            catch {}
            try
            {
                NFX.IFXDynamicPropertyManager manager = FXDynamicPropertyManager;
                if (manager != null && manager.DynamicPropertySetCount > 0)
                {
                    NFX.IFXDynamicPropertySet dynamicSet = null;
                    if (isVariable)
                    {
                        // Position 0 reuses the first existing set. Any other position, such as
                        // 0.5, gets a new set created there for a keyframe.
                        if (position == 0)
                        {
                            dynamicSet = manager.GetDynamicPropertySet(0);
                        }
                        else
                        {
                            dynamicSet = manager.CreateDynamicPropertySet(position);
                        }
                    }
                    else
                    {
                        dynamicSet = manager.GetDynamicPropertySetByPosition(position);
                    }
                    AddFXProperty(list, dynamicSet, isVariable);
                }
            }
            catch{}
            return list;
        }

        /// <summary>
        /// Maps each engine property to a Property subclass by name. The text after the last
        /// underscore of PropertyType is appended to the full name of Property, so a type that
        /// prints as "X_Double" resolves to PropertyDouble in this namespace. Properties with no
        /// underscore, no matching class, or a class not derived from Property are skipped.
        /// </summary>
        private void AddFXProperty(List<Property> list, NFX.IFXPropertySet fxPropertySet, bool isVariable)
        {
            uint count = fxPropertySet.PropertyCount;
            for (uint i = 0; i < count; i++)
            {
                string typeName = fxPropertySet.GetProperty(i).PropertyType.ToString();
                int typeIndex = typeName.LastIndexOf('_');
                if (-1 == typeIndex)
                {
                    continue;
                }
                string type = typeName.Substring(typeIndex + 1);
                Type nonType = Type.GetType(typeof(Property) + type);
                if (null == nonType)
                {
                    continue;
                }
                Property property = Activator.CreateInstance(nonType) as Property;
                if (property == null)
                {
                    continue;
                }
                // Name, index and value are read for every wrapper. Binding through SyncValue
                // happens only for keyframe loads, so read-only snapshots stay unbound.
                property.InitValue(i, fxPropertySet, _neeEffect.PropertyConfig);
                if (isVariable)
                {
                    property.SyncValue(fxPropertySet);
                }
                list.Add(property);
            }
        }
    }

    public class BasicEffect : Effect
    {
        private BasicEffectType _type;
        public BasicEffectType Type
        {
            get { return _type; }
        }

        public BasicEffect(BasicEffectType type)
            : base(type == BasicEffectType.AudioLevel ? new Guid("0152F9EF-CD33-48a4-8650-F9B41826A444") : new Guid("52F11589-C16B-4465-A33A-930F55F9C8B4"))
        {
            _type = type;
        }

        protected override void AddToNEE()
        {
            NETLEffectable effectable = null;
            if (Parent is MediaItem)
            {
                effectable = (Parent as MediaItem).NeeSource;
            }
            else if (Parent is Text)
            {
                effectable = (Parent as Text).NeeSource;
            }
            if (effectable != null && NeeEffect != null)
            {
                int count = effectable.EffectsCount;

                // An effect with the same GUID already on the parent is reused. This effect's
                // dynamic settings are copied into it, and it becomes NeeEffect, so the parent
                // does not get a second copy.
                for (int i = 0; i < count; i++)
                {
                    NETLEffect neeEffect = effectable.GetEffect(i);
                    if (neeEffect.Guid == NeeEffect.Guid && FXDynamicPropertyManager != null)
                    {
                        NFX.IFXPropertyConfigEx neeEffectConfig = (NFX.IFXPropertyConfigEx)neeEffect.PropertyConfig;
                        // The index is 0 for AudioLevel and otherwise the numeric value of the
                        // type, so a type whose value is 2 addresses manager 2.
                        uint defaultIndex = _type == BasicEffectType.AudioLevel ? 0 : (uint)_type;
                        // The copy must come before NeeEffect is reassigned, because
                        // FXDynamicPropertyManager reads NeeEffect and would otherwise return the
                        // target manager itself.
                        neeEffectConfig.GetDynamicPropertyManager(defaultIndex).CopyFrom(FXDynamicPropertyManager);
                        NeeEffect = neeEffect;
                        return;
                    }
                }
                //not found
                effectable.AddEffect(NeeEffect);
            }
        }

        protected override void RemoveFromNEE()
        {
            if (NeeEffect == null || FXDynamicPropertyManager == null)
            {
                return;
            }
            // Does not detach the engine effect. Instead it overwrites the dynamic settings at
            // this type's index with those of a newly constructed NETLEffect, and the effect stays
            // on the parent.
            NETLEffect neeEffect = new NETLEffect();
            NFX.IFXPropertyConfigEx neeEffectConfig = (NFX.IFXPropertyConfigEx)neeEffect.PropertyConfig;
            uint defaultIndex = _type == BasicEffectType.AudioLevel ? 0 : (uint)_type;
            NFX.IFXDynamicPropertyManager manager = neeEffectConfig.GetDynamicPropertyManager(defaultIndex);
            FXDynamicPropertyManager.CopyFrom(manager);
        }

        internal override NFX.IFXDynamicPropertyManager FXDynamicPropertyManager
        {
            get
            {
                try
                {
                    NFX.IFXPropertyConfigEx neeEffectConfig = (NFX.IFXPropertyConfigEx)NeeEffect.PropertyConfig;
                    uint defaultIndex = _type == BasicEffectType.AudioLevel ? 0 : (uint)_type;
                    return neeEffectConfig.GetDynamicPropertyManager(defaultIndex);
                }
                catch { }
                return null;
            }
        }
    }



    /// <summary>
    /// Event arguments for the TimelineChanged event.
    /// </summary>
    public class TimelineChangedEventArgs : EventArgs
    {
        public TimelineChangedEventArgs()
            : base()
        {
        }
    }
}
