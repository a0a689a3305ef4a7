/*
 * Holds an enumerated effect property as a selected index plus the list of item names. LoadFromNee
 * reads the nee index as value and default and builds Items by resolving each nee value item
 * through _fxPropertyConfig. For capsule effects, the asset's stored value then replaces both and
 * is pushed back with SyncToNee. The Value setter records undo and notifies, and SyncToNee writes
 * the index and interpolation method to the nee property set.
 */
namespace SelleVan.Editing
{
    using System;
    using System.Collections.Generic;

	public class FXPropertyEnum : FXProperty
	{
		protected int _value;
		protected int _defaultValue;
        protected List<string> _items = new List<string>();

		public int DefaultValue
		{
			get
			{
				return _defaultValue;
			}
		}

		public int Value
		{
			get
			{
				return _value;
			}
			set
			{
				// No check against Items.Count happens here; the index is stored and later written
				// to nee as given.
				if (_value != value)
				{
					Utilities.UndoRedo.ObjectUndoUnit.SetProperty(this, "Value", _value, value);
					_value = value;

					NotifyPropertyChanged("Value");
				}
			}
		}

        public List<string> Items
        {
            get
            {
                return _items;
            }
        }

		public override bool IsModified
		{
			get
			{
				return base.IsModified || !(DefaultValue == Value);
			}
		}

		public FXPropertyEnum()
		{
			_type = FXPropertyType.Enum;
		}

		internal FXPropertyEnum(FXProperty fx) : base(fx)
		{
			FXPropertyEnum p = fx as FXPropertyEnum;
			_type = FXPropertyType.Enum;
			_name = p.Name;
			_neeIndex = p.NeeIndex;
			_interplateMethod = p.InterpolateMethod;
			_value = p.Value;
			_defaultValue = p.DefaultValue;

			// Items are copied into this object's own list, so a clone and its source can change
			// their lists independently.
			foreach(string item in p.Items.ToArray())
			{
				_items.Add(item);
			}
		}

		/// <summary>
		/// loaded from nee
		/// </summary>
		internal override void LoadFromNee()
		{
			NFX.IFXPropertyEnum p = (NFX.IFXPropertyEnum) _fxProperty;
			_value = p.Index;
			_defaultValue = _value;

			uint count = p.ValueCount;
			// Each position i maps to a nee item index, which in turn selects a string from the
			// property config; e.g. ValueCount 3 yields three names in nee order.
			for(int i = 0; i < count; i ++)
			{
				int itemIndex = p.GetValueItem( i );
				string neePropertyName = _fxPropertyConfig.GetString(itemIndex);
				_items.Add(neePropertyName);
			}

            if (this.PropertySet != null)
            {
                EffectItem effectItem = this.PropertySet.EffectItem as EffectItem;
                if (effectItem != null && effectItem.EffectAsset != null && AssetsManager.EffectGuids.IsCapsuleEffect(effectItem.EffectAsset.NeeGuid))
                {
                    //Get property value from EffectAssetPropertySet
                    object val;
                    // The asset property set is keyed by nee index. When it holds a value, that
                    // value becomes the new default, so IsModified compares against it, and
                    // SyncToNee makes nee match at once.
                    if (effectItem.EffectAsset.PropertySet.TryGetValue((int)_neeIndex, out val))
                    {
                        _value = (int)val;
                        _defaultValue = _value;
						SyncToNee();
                    }
                }
            }
		}

		/// <summary>
		/// Sync property to nee
		/// </summary>
		internal override void SyncToNee()
		{
			if(_neeIndex < 0 || _fxPropertySet == null)
				throw new ArgumentException();

			NFX.IFXPropertyEnum p = (NFX.IFXPropertyEnum) _fxProperty;
			p.Index = _value;
			p.InterpolateMethodType = base.ConvertToNee(_interplateMethod);
			_fxPropertySet.SetProperty(_neeIndex,(NFX.IFXProperty)p);
		}

		internal override void SyncValueFrom(FXProperty property)
		{
			FXPropertyEnum fxp = (FXPropertyEnum)property;
			this.InterpolateMethod = fxp.InterpolateMethod;
			this.Value = fxp.Value;
		}

		/// <summary>
		/// clone
		/// </summary>
		public override object Clone()
		{
			return new FXPropertyEnum(this);
		}

		internal override void Serialize(Serialization.FXProperty property)
		{
			base.Serialize(property);

			Serialization.FXPropertyEnum fx = property as Serialization.FXPropertyEnum;
			if( fx != null )
			{
				fx.Value = _value;
			}
		}

		internal override void Deserialize(Serialization.FXProperty property)
		{
			base.Deserialize(property);

			Serialization.FXPropertyEnum fx = property as Serialization.FXPropertyEnum;
			if(fx != null)
			{
				this.Value = fx.Value;
			}
		}
	}
}
