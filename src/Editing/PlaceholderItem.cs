using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using SelleVan.Assets.Interface;
using SelleVan.Common;
using SelleVan.Editing.Internal;
using SelleVan.Movie.Interface;
using SelleVan.NVResources;
using SelleVan.Editing.Interface;
using SelleVan.Utilities.UndoRedo;
using SelleVan.AssetsManager;

namespace SelleVan.Editing
{
	/// <SceFileObjectID>CSCE-01-4D8EC7-E87055F8</SceFileObjectID>
	public class PlaceholderItem : MediaItem, IVideoTrackItem, IStretchableItem
	{
		/// <summary>
		/// Value of <see cref="AssetIndex"/> when no asset index is assigned.
		/// </summary>
		public const int InvalidAssetIndex = 2147462059;

		#region Private fields
		FrameProvider _frameProvider;
		VisualItem _proxyItem;
		private int _assetIndex = InvalidAssetIndex;
		private string _defaultFullName;
		#endregion

		#region Overridden Properties

		/// <summary>
		/// Gets the name of the PlaceholderItem
		/// </summary>
		public override string Name
		{
			get
			{
				return Strings.GetString("EditingUI.TimelinePlaceHolderText");
			}
		}

		/// <summary>
		/// Gets or sets the default path of a dragged file
		/// </summary>
		public string DefaultFullName
		{
			get
			{
				return _defaultFullName;
			}
			set
			{
				_defaultFullName = value;
			}
		}

		/// <summary>
		/// Gets the asset type of PlaceholderItem.
		/// </summary>
		/// <SceFileObjectID>CSCE-01-4D8EC7-E87055F8-V3R10-001</SceFileObjectID>
		public override AssetType AssetType
		{
			get
			{
				if (AssetID != null)
				{
					return AssetID.Type;
				}
				if (ProxyItem != null)
				{
					return AssetType.Placeholder;
				}

				return AssetType.None;
			}
		}

		/// <summary>
		/// Gets the actual type of the placeholder item.
		/// </summary>
		public override ItemType ItemType
		{
			get
			{
				return ItemType.PlaceholderItem;
			}
		}

		/// <summary>
		/// Gets the play duration of a placeholder.
		/// </summary>
		public override long Duration
		{
			get
			{
				if (IsZoomed)
				{
					return Math.Max(1, TotalFrameDuration - LeftOffset - RightOffset);
				}
				else
				{
					return Math.Max(1, NativeMediaDuration - LeftOffset - RightOffset);
				}
			}
			set
			{
				throw new InvalidOperationException("Setting the offset to change the duration of Placeholder Item");
			}
		}

        /// <summary>
        /// Gets the underlying asset type of the effects of PlaceholderItem.
        /// </summary>
        internal override AssetType SupportedEffectType
        {
            get
            {
                return AssetType.VideoEffect;
            }
        }

		/// <summary>
		/// Gets or sets the zoom ratio of the item, applying it to all effects, offsets and clip markers.
		/// </summary>
		public override double ZoomRatio
		{
			get
			{
				return _zoomRatio;
			}
			internal set
			{
				if (_zoomRatio == value)
				{
					return;
				}

				_isZoomRatioChanging = true;
				ObjectUndoUnit.SetProperty(this, "ZoomRatio", _zoomRatio, value);

				foreach (EffectItem basicEffect in BasicEffects)
				{
					basicEffect.ZoomRatio = value;
				}
				foreach (EffectItem customEffect in CustomEffects)
				{
					customEffect.ZoomRatio = value;
				}

				double previousZoomRatio = _zoomRatio;
				_zoomRatio = value;
				TotalFrameDuration = (long)(NativeMediaDuration * _zoomRatio);

				if (UndoHistory != null && !UndoHistory.IsInUndoRedo)
				{
					long zoomedLeftOffset = (long)Math.Ceiling(_leftOffset1X * _zoomRatio);
					if (_leftOffset != zoomedLeftOffset)
					{
						LeftOffset = zoomedLeftOffset;
					}

					long zoomedRightOffset = (long)Math.Ceiling(_rightOffset1X * _zoomRatio);
					if (_rightOffset != zoomedRightOffset)
					{
						RightOffset = zoomedRightOffset;
					}

					ZoomClipMarkers(value / previousZoomRatio);
				}

				this.NotifyPropertyChanged("ZoomRatio");
				this.NotifyPropertyChanged("Duration");
				NotifyDurationChanged(DurationChangedAction.Zoom);
				_isZoomRatioChanging = false;
			}
		}
		#endregion

		#region IVideoTrackItem Members

		/// <summary>
		/// Gets frame provider to provide first, last and serial frames.
		/// </summary>
		private FrameProvider FrameProvider
		{
			get
			{
				if (_proxyItem == null && _frameProvider == null)
				{
					if (this.AssetType == SelleVan.Assets.Interface.AssetType.Video)
					{
						_frameProvider = new VideoFrameProvider(this);
					}
					else
					{
						_frameProvider = new PictureFrameProvider(this);
					}

					_frameProvider.FrameRetrieved += OnFrameRetrieved;
				}

				return _frameProvider;
			}
		}

        /// <summary>
        /// Get or set Index of the placeholder asset in the project
        /// </summary>
        public int AssetIndex
        {
            get { return _assetIndex; }
            internal set { _assetIndex = value; }
        }

		/// <summary>
		/// Gets or sets the item to be shown on the place holder.
		/// </summary>
		public VisualItem ProxyItem
		{
			get
			{
				return _proxyItem;
			}
			set
			{
				if (_proxyItem != null)
				{
					_proxyItem.PropertyChanged -= new PropertyChangedEventHandler(PlaceholderItem_PropertyChanged);
				}

				_proxyItem = value;

				if (_proxyItem != null)
				{
					_proxyItem.PropertyChanged += new PropertyChangedEventHandler(PlaceholderItem_PropertyChanged);
				}

				this.NotifyPropertyChanged("FirstFrame");
				_frameProvider = null;
			}
		}

		/// <summary>
		/// Gets the first frame image.
		/// </summary>
		public FrameSource FirstFrame
		{
			get
			{
				if (_proxyItem != null && _proxyItem is IVideoTrackItem)
				{
					return ((IVideoTrackItem)_proxyItem).FirstFrame;
				}
				else if (this.FrameProvider != null && this.FrameProvider.FirstFrame != null)
				{
					return this.FrameProvider.FirstFrame;
				}
				else if (AssetID != null && AssetID.MediaAsset != null)
				{
					return AssetID.MediaAsset.ThumbnailSource;
				}
				return null;
			}
		}

		/// <summary>
		/// Gets the last frame image
		/// </summary>
		public FrameSource LastFrame
		{
			get
			{
				if (_proxyItem != null && _proxyItem is IVideoTrackItem)
				{
					return ((IVideoTrackItem)_proxyItem).LastFrame;
				}
				else if (this.FrameProvider != null)
				{
					return this.FrameProvider.LastFrame;
				}
				return null;
			}
		}

		/// <summary>
		/// Gets the serial frame list
		/// </summary>
		public ObservableCollection<FrameSource> SerialFrames
		{
			get
			{
				if (_proxyItem != null && _proxyItem is IVideoTrackItem)
				{
					return ((IVideoTrackItem)_proxyItem).SerialFrames;
				}
				else if (this.FrameProvider != null)
				{
					return this.FrameProvider.SerialFrames;
				}
				return null;
			}
		}

		/// <summary>
		/// Load current first frame with specific width and height
		/// </summary>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public void LoadFirstFrame(int width, int height)
		{
			if (_proxyItem != null)
			{
				((_proxyItem as IVideoTrackItem)).LoadFirstFrame(width, height);
			}
			else if (this.FrameProvider != null)
			{
				this.FrameProvider.LoadFirstFrame(width, height);
			}
		}

		/// <summary>
		/// Loads current last frame with the width and height specified
		/// </summary>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public void LoadLastFrame(int width, int height)
		{
			if (_proxyItem != null)
			{
				((_proxyItem as IVideoTrackItem)).LoadLastFrame(width, height);
			}
			else if (this.FrameProvider != null)
			{
				this.FrameProvider.LoadLastFrame(width, height);
			}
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
			if (_proxyItem != null)
			{
				((_proxyItem as IVideoTrackItem)).LoadSerialFrames(width, height, start, span, count);
			}
			else if (this.FrameProvider != null)
			{
				this.FrameProvider.LoadSerialFrames(width, height, start, span, count);
			}
		}
		#endregion

		#region Construction

		/// <summary>
		/// Initializes a new instance of PlaceholderItem.
		/// </summary>
		/// <param name="assetID">the AssetId of a MediaAsset</param>
		/// <param name="startTime">An offset to the beginning of an enclosing item, in reference time</param>
		/// <param name="duration">The length of the image, in reference time</param>
		/// <param name="frameRate">Frame rate of the Movie Project</param>
		public PlaceholderItem(AssetId assetID, long startTime, long duration, double frameRate)
			: base(assetID, startTime, duration, frameRate)
		{
			if ((AssetType & AssetType.Video) != 0 && this.MediaAsset != null)
			{
				NativeMediaDuration = RefTime.DurationToFrameCount(MediaAsset.VideoStreamDuration, frameRate);
			}
			LoadBasicEffects();
		}

		/// <summary>
		/// Initializes a new instance of <see cref="PlaceholderItem"/>.
		/// </summary>
		/// <param name="proxyItem">The item to be set as proxy item on the place holder.</param>
		/// <param name="startTime">An offset to the beginning of an enclosing item, in reference time.</param>
		/// <param name="duration">The length of the image, in reference time.</param>
		/// <param name="frameRate">Frame rate of the Movie Project</param>
		public PlaceholderItem(VisualItem proxyItem, long startTime, long duration, double frameRate)
			: base((AssetId)null, startTime, duration, frameRate)
		{
			this.ProxyItem = proxyItem;
			this.ProxyItem.Parent = this;
			LoadBasicEffects();
		}

		/// <summary>
		/// Initializes a new instance of PlaceholderItem.
		/// </summary>
		/// <param name="parent">Parent node</param>
		/// <param name="frameRate">Frame rate of the Movie Project</param>
		internal PlaceholderItem(DataNode parent, double frameRate)
		{
			Parent = parent;
			_frameRate = frameRate;
		}

		/// <summary>
		/// Initilizes a new intance for copying
		/// </summary>
		/// <param name="pipItem">an existing item used to copying</param>
		public PlaceholderItem(PlaceholderItem pipItem)
			: base(pipItem)
		{
			_assetIndex = pipItem.AssetIndex;
			_defaultFullName = pipItem.DefaultFullName;

			if (pipItem.ProxyItem != null)
			{
				this.ProxyItem = pipItem.ProxyItem.Clone() as VisualItem;
			}
		}
		#endregion

		#region IClonable Implementation
		/// <summary>
		/// Creates a copy of itself.
		/// </summary>
		/// <returns>Instance of the new item</returns>
		public override object Clone()
		{
			return new PlaceholderItem(this);
		}
		#endregion

		#region Protected methods

		/// <summary>
		/// Returns whether the effect item can be added.
		/// </summary>
		protected override bool CanAddCustomEffect(EffectItem effectItem)
		{
			if ((EffectGuids.IsFastSlowMotion(effectItem.NeeGuid) && GroupType != ItemGroupType.Normal && GroupType != ItemGroupType.MovieWizard)
					|| (EffectGuids.IsStablizeVideo(effectItem.NeeGuid) && GroupType != ItemGroupType.Normal && GroupType != ItemGroupType.MovieWizard))
			{
				return false;
			}
			else
			{
				return base.CanAddCustomEffect(effectItem);
			}
		}

		/// <summary>
		/// Updates zoom ratio if speed effect items are changed.
		/// </summary>
		protected override void OnEffectItemCollectionChanged(EffectItem newItem, EffectItem oldItem, EffectItemCollectionChangedType type)
		{
			switch (type)
			{
				case EffectItemCollectionChangedType.Add:
					ZoomRatioHelper.AddSpeedEffect(newItem, this.ZoomRatio,
						new System.ComponentModel.PropertyChangedEventHandler(OnSpeedEffectPropertyChanged),
						new Action<ZoomRatioChangedType, double>(this.UpdateZoomRatio));
					break;
				case EffectItemCollectionChangedType.Remove:
					ZoomRatioHelper.RemoveSpeedEffect(oldItem, new System.ComponentModel.PropertyChangedEventHandler(OnSpeedEffectPropertyChanged),
						new Action<ZoomRatioChangedType, double>(this.UpdateZoomRatio));
					break;
				case EffectItemCollectionChangedType.Replace:
					ZoomRatioHelper.ReplaceSpeedEffect(newItem, oldItem, this.ZoomRatio, new System.ComponentModel.PropertyChangedEventHandler(OnSpeedEffectPropertyChanged),
						new Action<ZoomRatioChangedType, double>(this.UpdateZoomRatio));
					break;
			}

			base.OnEffectItemCollectionChanged(newItem, oldItem, type);
		}

		/// <summary> 
		/// Updates the frame rate of the item.
		/// </summary>
		/// <param name="newFrameRate">The values of the new frame rate.</param>
		protected override void UpdateFrameRate(double newFrameRate)
		{
			base.UpdateFrameRate(newFrameRate);

			//for PIP track item, change the new framerate of items in the composite mode
			if (this.ProxyItem != null && (this.ProxyItem as CompositeItem) != null)
			{
				foreach (var item in (this.ProxyItem as CompositeItem).NestedItems)
				{
					item.FrameRate = newFrameRate;
				}
			}
		}

		#endregion

		#region Event handler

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

		private void PlaceholderItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "FirstFrame")
			{
				this.NotifyPropertyChanged("FirstFrame");
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Notify listener first frame has changed.
		/// </summary>
		public void NotifyFirstFrame()
		{
			this.NotifyPropertyChanged("FirstFrame");
		}

		#endregion


		#region ZoomRatio

		/// <summary>
		/// Called to apply a speed effect on the media item
		/// </summary>
		public event EventHandler<ZoomRatioChangedEventArgs> ZoomRatioChanged;

		/// <summary>
		/// Called to preview a speed effect on the media item
		/// </summary>
		public event EventHandler<ZoomRatioChangedEventArgs> ZoomRatioPreviewChanged;

		/// <summary>
		/// Gets the current video speed value
		/// </summary>
		double IStretchableItem.ZoomRatio
		{
			get { return this.ZoomRatio; }
		}

		private void OnSpeedEffectPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (UndoHistory != null && !UndoHistory.IsInUndoRedo)
			{
				bool isValueChanged = false;
				double newZoomRatio = 1.0;
				ZoomRatioChangedType changedType = ZoomRatioChangedType.Modify;

				PropertySet propSet = sender as PropertySet;
				if (propSet != null && propSet.Properties != null)
				{
					FXPropertyDouble speedProperty = propSet.Properties[0] as FXPropertyDouble;
					if (speedProperty != null && !DoubleUtilities.AreClose(speedProperty.Value, 0))
					{
						newZoomRatio = 1.0 / speedProperty.Value;
						isValueChanged = true;
					}
				}
				else
				{
					//Visual basic & FastSlowMo
					EffectItem effectItem = sender as EffectItem;
					if (effectItem != null && e.PropertyName == "IsVisible")
					{
						if (effectItem.IsVisible)
						{
							newZoomRatio = 1.0 / ZoomRatioHelper.GetEffectSpeedValue(effectItem);
							effectItem.EffectProperty.PropertyChanged += OnSpeedEffectPropertyChanged;
							changedType = ZoomRatioChangedType.Add;
						}
						else
						{
							effectItem.EffectProperty.PropertyChanged -= OnSpeedEffectPropertyChanged;
							changedType = ZoomRatioChangedType.RemoveNormally;
						}
						isValueChanged = true;
					}
				}

				//update zoom ratio due to the effect change
				if (isValueChanged)
				{
					UpdateZoomRatio(changedType, newZoomRatio);
				}
			}
		}

		private void NotifyZoomRatioChanged(ZoomRatioChangedEventArgs args)
		{
			EventHandler<ZoomRatioChangedEventArgs> zoomRatioChanged = this.ZoomRatioChanged;
			if (zoomRatioChanged != null)
				zoomRatioChanged(this, args);
		}

		private void NotifyZoomRatioPreviewChanged(ZoomRatioChangedEventArgs args)
		{
			EventHandler<ZoomRatioChangedEventArgs> zoomRatioPreviewChanged = this.ZoomRatioPreviewChanged;
			if (zoomRatioPreviewChanged != null)
				zoomRatioPreviewChanged(this, args);
		}

		private void UpdateZoomRatio(ZoomRatioChangedType type, double newZoomRatio)
		{
			if (DoubleUtilities.AreClose(newZoomRatio, this.ZoomRatio))
				return;

			VideoTrack parentTrack = FindParent<VideoTrack>();
			if (parentTrack != null)
			{
				parentTrack.BeginUpdate();
				parentTrack.AudioTrack.BeginUpdate();
			}

			double oldZoomRatio = this.ZoomRatio;
			long oldDuration = this.Duration;
			NotifyZoomRatioPreviewChanged(new ZoomRatioChangedEventArgs()
			{
				Type = type,
				OldZoomRatio = oldZoomRatio,
				NewZoomRatio = newZoomRatio,
				OldDuration = oldDuration,
			});

			//apply zoom ratio and update relative data
			this.ZoomRatio = newZoomRatio;
			NotifyZoomRatioChanged(new ZoomRatioChangedEventArgs()
			{
				Type = type,
				OldZoomRatio = oldZoomRatio,
				NewZoomRatio = newZoomRatio,
				OldDuration = oldDuration,
				NewDuration = this.Duration,
			});

			if (parentTrack != null)
			{
				parentTrack.EndUpdate();
				parentTrack.AudioTrack.EndUpdate();
			}
		}
		#endregion

	}
}
