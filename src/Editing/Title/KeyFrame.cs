/*
 * Represents one keyframe of an Effect at a position from 0 to 1, holding the Property wrappers
 * bound to that position's dynamic property set. Adding it under an effect creates or refills the
 * set, removing it deletes the set and unbinds the properties, and changing Position moves the
 * set.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SelleVan.Editing.Title
{
    public class KeyFrame : DataNote
    {
        private double _position;
        private List<Property> _properties;

        public double Position
        {
            get
            {
                return _position;
            }
            set
            {
                // An equal value returns early, so no engine set is touched.
                if (_position == value)
                {
                    return;
                }
                // Before the keyframe is attached and loaded, only the local value changes, and
                // the next AddToNEE uses it.
                if (Parent != null && _properties != null)
                {
                    foreach (Property p in _properties)
                    {
                        NFX.IFXDynamicPropertySet dynamicSet = p.FXPropertySet as NFX.IFXDynamicPropertySet;
                        if (dynamicSet != null && dynamicSet.Position != value)
                        {
                            dynamicSet.Position = value;
                            // The dynamic properties share one set, so updating the first one
                            // found moves the whole keyframe.
                            break;
                        }
                    }
                }
                _position = value;
            }
        }

        public ReadOnlyCollection<Property> Properties
        {
            get
            {
                if (_properties == null)
                {
                    return null;
                }
                return _properties.AsReadOnly();
            }
        }

        protected override void DoAdded(DataNote parent)
        {
            base.DoAdded(parent);
            if (Parent == null)
            {
                return;
            }

            AddToNEE();
        }

        protected override void DoRemoved()
        {
            if (Parent == null)
            {
                return;
            }

            // Runs before base.DoRemoved and reads Parent to reach the effect's manager.
            RemoveFromNEE();
            base.DoRemoved();
        }

        protected void AddToNEE()
        {
            Effect effect = Parent as Effect;
            // Positions outside 0 to 1, and parents that are not effects with an engine effect,
            // leave the keyframe unloaded.
            if (effect == null || effect.NeeEffect == null || _position < 0 || _position > 1)
            {
                return;
            }
            if ((_properties == null || _properties.Count == 0))
            {
                // On first attach, properties are loaded and bound: at position 0 to the first
                // existing set, elsewhere to a new set.
                _properties = effect.LoadProperties(_position, true);
                return;
            }
            //key frame already exist
            if (effect.FXDynamicPropertyManager != null)
            {
                // On re-attach with stored properties, a fresh set is created at _position and the
                // stored values are pushed into it.
                NFX.IFXPropertySet dynamicPropertySet = effect.FXDynamicPropertyManager.CreateDynamicPropertySet(_position);
                foreach (Property p in _properties)
                {
                    p.SyncValue(dynamicPropertySet);
                }
            }
        }

        protected void RemoveFromNEE()
        {
            Effect effect = Parent as Effect;
            if (effect != null && effect.FXDynamicPropertyManager != null && _properties != null)
            {
                foreach (Property p in _properties)
                {
                    NFX.IFXDynamicPropertySet dynamicSet = p.FXPropertySet as NFX.IFXDynamicPropertySet;
                    if (dynamicSet != null)
                    {
                        // Only one set is removed, because the dynamic properties share it.
                        effect.FXDynamicPropertyManager.RemoveDynamicPropertySet(dynamicSet);
                        break;
                    }
                }
                foreach (Property p in _properties)
                {
                    // Unbinding every property makes later Value changes stay local instead of
                    // writing to a removed set.
                    p.SyncValue(null);
                }
            }
        }
    }
}
