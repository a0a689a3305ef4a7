using System;
using System.Runtime.InteropServices;

namespace SelleVan.Editing
{
	/// <summary>
	/// BasicEffectItem represents standard effect items
	/// </summary>
	[Serializable]
	internal sealed class BasicEffectItem : EffectItem
	{
		/// <summary>
		/// The extent of what is instantiated depends on the implementation of INeTimelineEffect used in the derived type
		/// It can be obtained as follows:
		/// NEE.NeTimelineEffect neeEffect = new NEE.NeTimelineEffectClass() as NEE.NeTimelineEffect;
		/// where NEE.NeTimelineEffectClass() is invisible
		/// </summary>
		private NEE.NeTimelineEffect _neEffectCOMInvisible = null;

		#region Overridden Properties

		/// <summary>
		/// Gets or sets the name of the item
		/// </summary>
		public override string Name
		{
			get
			{
				return base.Name;
			}
			set
			{
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this BasicEffectItem is visible. i.e. is visible during playback, or not. 
		/// </summary>
		public override bool IsVisible
		{
			get
			{
				return base.IsVisible;
			}
			set
			{
				if (this.IsVisible != value)
				{
					base.IsVisible = value;
					if (this.EffectType != EffectType.Custom)
					{
						Internal.ItemHelper.ResetBasicEffectFxPropertyConfig(value, this);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the underlying COM invisible effect object as NEE.NeTimelineEffect
		/// </summary>
		internal NEE.NeTimelineEffect NeEffectCOMInvisible
		{
			get
			{
				if (_neEffectCOMInvisible == null && this.NeeGuid != Guid.Empty)
				{
					_neEffectCOMInvisible = new NEE.NeTimelineEffectClass
					{
						GUID = this.NeeGuid
					} as NEE.NeTimelineEffect;
				}

				return _neEffectCOMInvisible;
			}
			set
			{
				if (_neEffectCOMInvisible != value)
				{
					if (_neEffectCOMInvisible != null)
					{
						if (Marshal.IsComObject(_neEffectCOMInvisible)) Marshal.ReleaseComObject(_neEffectCOMInvisible);
					}
					_neEffectCOMInvisible = value;
				}
			}
		}

		/// <summary>
		/// Gets the object that provides access to effect properties.
		/// This property will return the base property configuration when the effect is visible;
		/// otherwise, the property configuration of the invisible COM effect object.
		/// </summary>
		internal override NFX.IFXPropertyConfig FXPropertyConfig
		{
			get
			{
				return this.IsVisible ? base.FXPropertyConfig : ((NEE.INeTimelineEffect)this.NeEffectCOMInvisible).PropertyConfig;
			}
		}

		#endregion

        #region Construction

		/// <summary>
		/// Initializes a new instance of BasicEffectItem.
		/// </summary>
		/// <param name="assetID">the AssetId of the underlying MediaAsset</param>
		/// <param name="neeGuid">A Guid to identify the underlying effect object</param>
		/// <param name="startTime">An offset to the beginning of an enclosing item, in reference time</param>
		/// <param name="duration">The length of the effect, in reference time</param>
		/// <param name="frameRate">Frame rate of the Movie Project</param>
		/// <param name="name">name of the item</param>
		/// <param name="effectType">BasicEffect type</param>
		internal BasicEffectItem(SelleVan.Assets.Interface.AssetId assetID, Guid neeGuid, long startTime, long duration, double frameRate, string name, EffectType effectType)
			: base(assetID, neeGuid, startTime, duration, frameRate)
		{
			base.Name = name;
			this.EffectType = effectType;
		}

        #endregion

		#region Overridden methods

		/// <summary>
		/// Frees the underlying resources as an item is removed
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (_neEffectCOMInvisible != null)
			{
				if (Marshal.IsComObject(_neEffectCOMInvisible)) Marshal.ReleaseComObject(_neEffectCOMInvisible);
				_neEffectCOMInvisible = null;
			}
		}

		#endregion
	}
}
