using System;
using System.Collections.ObjectModel;
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager;
using SelleVan.Common;
using SelleVan.Movie.Interface;
using SelleVan.Utilities.UndoRedo;
using SelleVan.Editing.Interface;

namespace SelleVan.Editing
{
	/// <summary>
	/// Represents an item backed by an image file.
	/// </summary>
	///  <SceFileObjectID>CSCE-01-4D8EC7-E7B296F8</SceFileObjectID>
	public class ImageItem : MediaItem, IVideoTrackItem
	{
		#region Private fields

		private FrameProvider _frameProvider;

		#endregion

		#region Overridden Properties

		/// <summary>
		/// Gets or sets the name of the ImageItem
		/// </summary>
		public override string Name
		{
			get
			{
				return (string.IsNullOrEmpty(base.Name) && MediaAsset != null) ? MediaAsset.Name : base.Name;
			}
			set
			{
				base.Name = value;
			}
		}

		/// <summary>
		/// Gets the asset type of ImageItem.
		/// </summary>
		///  <SceFileObjectID>CSCE-01-4D8EC7-E7B296F8-V3R10-001</SceFileObjectID>
		public override AssetType AssetType
		{
			get
			{
				if (MediaAsset != null)
				{
					return MediaAsset.Type;
				}

				return AssetType.Image;
			}
		}

		/// <summary>
		/// Gets the actual type of the ImageItem.
		/// </summary>
		public override ItemType ItemType
		{
			get
			{
				return ItemType.ImageItem;
			}
		}

		/// <summary>
		/// Gets the play duration of a still image.
		/// </summary>
		public override long Duration
		{
			get
			{
				long duration = 0;

				if (!IsZoomed)
				{
					duration = NativeMediaDuration - LeftOffset - RightOffset;
				}
				else
				{					
					duration = TotalFrameDuration - LeftOffset - RightOffset;
				}
				
				return (duration < 1) ? 1 : duration;
			}
			set
			{
				throw new InvalidOperationException("Setting the offset to change the duration of ImageItem");
			}
		}

		/// <summary>
		/// Returns the width of the image
		/// </summary>
		public int Width
		{
			get
			{
				if (MediaAsset != null)
				{
					return MediaAsset.Resolution.Width;
				}

				return 1;
			}
		}

		/// <summary>
		/// Returns the height of the image
		/// </summary>
		public int Height
		{
			get
			{
				if (MediaAsset != null)
				{
					return MediaAsset.Resolution.Height;
				}

				return 1;
			}
		}

		/// <summary>
		/// Returns the image's aspect ratio
		/// </summary>
		public AspectRatio AspectRatio
		{
			get
			{
				if (MediaAsset != null)
				{
					return MediaAsset.AspectRatio.ToAspectRatio();
				}

				return AspectRatio.Wide;
			}
		}

		/// <summary>
		/// Gets the orientation of the asset.
		/// </summary>
		public int Orientation
		{
			get
			{
				if (this.MediaAsset != null)
				{
					return this.MediaAsset.Orientation;
				}

				return 0;
			}
		}

		/// <summary>
		/// Gets the underlying asset type of the effects of ImageItem.
		/// </summary>
		internal override AssetType SupportedEffectType
		{
			get
			{
				return AssetType.VideoEffect;
			}
		}

		#endregion

		#region IVideoTrackItem Members

		#region Computed properties

		/// <summary>
		/// Gets the first frame image.
		/// </summary>
		public FrameSource FirstFrame
		{
			get
			{
				return FrameProvider.FirstFrame;
			}
		}

		/// <summary>
		/// Gets the last frame image
		/// </summary>
		public FrameSource LastFrame
		{
			get
			{
				// image item only has one frame
				return FrameProvider.LastFrame;
			}
		}

		/// <summary>
		/// Gets the serial frame list
		/// </summary>
		public ObservableCollection<FrameSource> SerialFrames
		{
			get
			{
				return FrameProvider.SerialFrames;
			}
		}

		/// <summary>
		/// Gets the frame provider.
		/// </summary>
		private FrameProvider FrameProvider
		{
			get
			{
				if (_frameProvider != null)
				{
					if (ShowPillarBoxThumbnail && IsExistPillarBoxEffect)
					{
						if (!(_frameProvider is CompositeFrameProvider))
						{
							_frameProvider = null;
						}
					}
					else
					{
						if (!(_frameProvider is PictureFrameProvider))
						{
							_frameProvider = null;
						}
					}
				}

				if (_frameProvider == null)
				{
					if (ShowPillarBoxThumbnail && IsExistPillarBoxEffect)
					{
						_frameProvider = new CompositeFrameProvider(this);
					}
					else
					{
						_frameProvider = new PictureFrameProvider(this);
						NotifyPropertyChanged("FirstFrame");
					}

					_frameProvider.FrameRetrieved += OnFrameRetrieved;
				}
				return _frameProvider;
			}
		}
		#endregion

		#region Functions

		/// <summary>
		/// Load current first frame image of this item with specific width and height
		/// </summary>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public void LoadFirstFrame(int width, int height)
		{
			FrameProvider.LoadFirstFrame(width, height);
		}

		/// <summary>
		/// Loads current last frame image of this item with the width and height specified
		/// </summary>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public void LoadLastFrame(int width, int height)
		{
			FrameProvider.LoadLastFrame(width, height);
		}

		/// <summary>
		/// Loads serial frames with size, start time, time span and count specified.
		/// </summary>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <param name="start"></param>
		/// <param name="span"></param>
		/// <param name="count"></param>
		public void LoadSerialFrames(int width, int height, long start, long span, int count)
		{
			FrameProvider.LoadSerialFrames(width, height, start, span, count);
		}

		private void OnFrameRetrieved(object sender, FrameRetrievedEventArgs e)
		{
			switch (e.FrameType)
			{
				case FrameType.FirstFrame:
					this.NotifyPropertyChanged("FirstFrame");
					break;
				case FrameType.LastFrame:
					this.NotifyPropertyChanged("LastFrame");
					break;
				case FrameType.SerialFrames:
					this.NotifyPropertyChanged("SerialFrames");
					break;
			}
		}

		#endregion

		#endregion

		#region Construction

		/// <summary>
		/// Initializes a new instance of ImageItem.
		/// </summary>
		/// <param name="assetID">the AssetId of the image file</param>
		/// <param name="startTime">An offset to the beginning of parent item, in reference time</param>
		/// <param name="duration">The length of image item, in reference time</param>
		/// <param name="frameRate">Frame rate of the Movie Project</param>
		public ImageItem(AssetId assetID, long startTime, long duration, double frameRate)
			: base(assetID, startTime, duration, frameRate)
		{
			StreamIndex = assetID.MediaAsset.ImageStreamIndex;
			LoadBasicEffects();
		}

		/// <summary>
		/// Initializes a new instance of ImageItem.
		/// </summary>
		/// <param name="parent">Parent node</param>
		/// <param name="frameRate">Frame rate of the Movie Project</param>
		internal ImageItem(DataNode parent, double frameRate)
		{
			Parent = parent;
			_frameRate = frameRate;
		}

		/// <summary>
		/// Initilizes a new intance for copying
		/// </summary>
		/// <param name="imageItem">an existing item used to copying</param>
		protected ImageItem(ImageItem imageItem)
			: base(imageItem)
		{ }
		#endregion

		#region IClonable Implementation
		/// <summary>
		/// Creates a copy of itself.
		/// </summary>
		/// <returns>Instance of the new item</returns>
		public override object Clone()
		{
			return new ImageItem(this);
		}
		#endregion

		#region abstract methods

		/// <summary>
		/// Resets the asset ID.
		/// </summary>
		/// <param name="assetID">ID of the new asset.</param>
		public override void ResetAssetID(AssetId assetID)
		{
			IMediaAsset asset = assetID.MediaAsset;
			if (asset != null)
			{
				StreamIndex = asset.ImageStreamIndex;
				FrameProvider.FirstFrame = asset.ThumbnailSource;
				FullName = asset.FullName;

				base.ResetAssetID(assetID);
			}
		}
		#endregion

		#region Protected methods

		/// <summary>
		/// Returns whether the effect item can be added.
		/// </summary>
		/// <param name="effectItem"></param>
		/// <returns></returns>
		protected override bool CanAddCustomEffect(EffectItem effectItem)
		{
			if (EffectGuids.IsFastSlowMotion(effectItem.NeeGuid) || EffectGuids.IsStablizeVideo(effectItem.NeeGuid))
			{
				return false;
			}
			else
			{
				return base.CanAddCustomEffect(effectItem);
			}
		}
		#endregion
	}
}
