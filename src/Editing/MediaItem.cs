/*
 * Media-backed source item that adds three things to SourceItem: a stream index with undo
 * recording, a full name resolved through PackageManager, and reference counting on the media
 * asset.
 */
using System;
using SelleVan.Assets;
using SelleVan.Assets.Interface;
using SelleVan.Common;
using Interface = SelleVan.Assets.Interface;

namespace SelleVan.Editing
{
	public abstract class MediaItem : SourceItem
	{
		#region Constructors
		protected MediaItem(AssetId assetID, long startTime, long duration, double frameRate)
			: base(assetID, startTime, duration, frameRate)
		{ }

		protected MediaItem()
		{  }

		protected MediaItem(MediaItem mediaItem)
			: base(mediaItem)
		{
			StreamIndex = mediaItem.StreamIndex;
		}
		#endregion //Constructors

		#region Properties

		private string _fullName = String.Empty;
		public string FullName
		{
			get
			{
				// The asset's name is cached only while the field is empty, but the package lookup
				// runs on every read.
				if (String.IsNullOrEmpty(_fullName) && (MediaAsset != null))
				{
					_fullName = MediaAsset.FullName;
				}
				return SingletonObject<PackageManager>.Instance.GetPackageFullName(_fullName);
			}
			internal set { _fullName = value; }
		}

		private int _streamIndex;
		public int StreamIndex
		{
			get
			{
				return _streamIndex;
			}
			set
			{
				if (_streamIndex != value)
				{
					// Records the change for undo but raises no property notification.
					Utilities.UndoRedo.ObjectUndoUnit.SetProperty(this, "StreamIndex", _streamIndex, value);
					_streamIndex = value;
				}
			}
		}
		#endregion //Properties

		internal override void UpdateAssetReference(bool increase)
		{
			base.UpdateAssetReference(increase);

			// With no media asset, only the base count changes; otherwise ReferenceCount moves by
			// exactly one.
			if (this.MediaAsset != null)
			{
				if (increase)
					MediaAsset.ReferenceCount++;
				else
					MediaAsset.ReferenceCount--;
			}
		}

	}
}
