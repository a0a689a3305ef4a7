using System;
using SelleVan.Utilities.UndoRedo;
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager;
using SelleVan.Common;
using SelleVan.Editing.Internal;
using SelleVan.Movie.Interface;
using SelleVan.NVResources;

namespace SelleVan.Editing
{
	/// <summary>
	/// Represents effect track
	/// </summary>
	public class EffectTrack : Track, IUndoableList<VisualItem>
	{
		/// <summary>
		/// Gets the types of all asset types supported by this track.
		/// The type of Effect track is Video Effect asset
		/// </summary>
		public override AssetType SupportedItemAssetTypes
		{
			get { return AssetType.VideoEffect; }
		}

		/// <summary>
		/// Gets the type of the effect track
		/// </summary>
		public override TrackType Type
		{
			get { return TrackType.Effect; }
		}

		/// <summary>
		/// Initializes a new instance of EffectTrack
		/// </summary>
		/// <param name="name"></param>
		public EffectTrack(string name)
			: base(name)
		{
		}

        /// <summary>
        /// Initializes a new instance of EffectTrack
        /// </summary>
        /// <param name="name"></param>
		/// <param name="itemType">type of track item, not used here</param>
		public EffectTrack(string name, MediaTypes itemType)
            : base(name)
        {
        }

		/// <summary>
		/// Not used
		/// </summary>
		/// <SceFileObjectID>CSCE-01-4D8EC7</SceFileObjectID>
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
		/// Not used
		/// </summary>
		/// <SceFileObjectID>CSCE-01-4D8EC7</SceFileObjectID>
		public override TrackHeight Height
		{
			get
			{
				return TrackHeight.Small;
			}
		}

		/// <summary>
		/// Not used
		/// </summary>
		/// <SceFileObjectID>CSCE-01-4D8EC7</SceFileObjectID>
		public override double UserDefinedHeight
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Always returns true
		/// </summary>
		/// <SceFileObjectID>CSCE-01-4D8EC7</SceFileObjectID>
		public override bool IsVisible
		{
			get
			{
				return true;
			}
		}
	}
}
