using SelleVan.Assets.Interface;
using SelleVan.Common;
using SelleVan.Editing.Serialization;
using SelleVan.Movie.Interface;
using NEE;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.IO;
using SelleVan.Assets;
using SelleVan.AssetsManager;
using SelleVan.NVResources;

namespace SelleVan.Editing
{
	public class TextItem: SourceItem, IVideoTrackItem, ICustomizableItem
	{
		#region Private Field
		/// <summary>
		/// The object underlying neTextContentCOM property.
		/// </summary>
		private NeTextContent _neTextContentCOM = null;
		/// <summary>
		/// The object underlying TextEffect Property.
		/// </summary>
		private PropertySet _textEffectProperty = null;
		/// <summary>
		/// True if this TextItem is expanded in the timeline.
		/// </summary>
		private bool _isPropertyExpanded = true;
		private TextFrameProvider _frameProvider;
		/// <summary>
		/// True if this TextItem can be seen in NeEdit.
		/// False if this TextItem will be removed in NeEdit.
		/// </summary>
		private bool _isNeeVisible = true;
		/// <summary>
		/// The Guid used in NeEdit's COM interface
		/// </summary>
		private Guid _neeGuid;
		private string _customName;

		internal PropertyChangedEventHandler SubtitleTextPropertyChangedHandler;
		internal PropertyChangedEventHandler SubtitleBackgroundColorChangedHandler;

		// Subtitle text can extend beyond the original timeline duration, so its
		// display range must survive later FrameRate conversions intact.
		private long _subtitleStartTime = -1;
		private long _subtitleEndTime = -1;
		#endregion

		#region Public Property

		/// <summary>
		/// The name displayed on the timeline. If this object has a custom name,
		/// that name is used. Otherwise, if its base name is empty, the name of
		/// its effect asset is used; else the base name.
		/// </summary>
		public override string Name
		{
			get
			{
				if(IsCustom)//The user has manually renamed this object.
					return CustomName;

				if (string.IsNullOrEmpty(base.Name) && EffectAsset != null)
				{
					//Without a base name, fall back to the effect asset's name.
					return EffectAsset.Name;
				}
				return base.Name;
			}
			set
			{
				base.Name = value;
			}
		}
		/// <summary>
		/// If the user has manually renamed this object, then this property will
		/// be the user defined name; otherwise this property will be empty.
		/// </summary>
		public string CustomName
		{
			get
			{
				return _customName;
			}
			set
			{
				_customName = value;
				NotifyPropertyChanged("Name");
			}
		}
		/// <summary>
		/// If this TextItem has a custom name, then this indicator will return true;
		/// otherwise it will return false.
		/// </summary>
		public bool IsCustom
		{
			get
			{
				if(string.IsNullOrEmpty(_customName))
					return false;
				return true;
			}
			
		}

		public override ItemType ItemType
		{
			get { return ItemType.TextItem; }
		}

		public override long Duration
		{
			get
			{
				return NativeMediaDuration - LeftOffset - RightOffset;
			}
			set
			{
				throw new InvalidOperationException("Setting the offset to change the duration of TextItem");
			}
		}

		public PropertySet TextEffectProperty
		{
			get
			{
				if (_textEffectProperty == null)
				{
					_textEffectProperty =
						PropertySet.CreateTransitionPropertySet(NeTextContentCOM.TextPropertyConfig, this);
					_textEffectProperty.UndoHistory = UndoHistory;

					_textEffectProperty.PropertyChanged += TextEffectProperty_PropertyChanged;
				}
				return _textEffectProperty;
			}
		}

		public bool IsPropertyExpanded
		{
			get
			{
				return _isPropertyExpanded;
			}
			set
			{
				if (_isPropertyExpanded != value)
				{
					_isPropertyExpanded = value;
					NotifyPropertyChanged("IsPropertyExpanded");
				}
			}
		}

		#endregion

		internal override AssetType SupportedEffectType
		{
			get { return AssetType.VideoEffect; }
		}

		internal NeTextContent NeTextContentCOM
		{
			get
			{
				if (_neTextContentCOM == null && NeeGuid != Guid.Empty)
				{
					_neTextContentCOM = new NeTextContentClass();
					_neTextContentCOM.TextEffectGUID = NeeGuid;
				}
				return _neTextContentCOM;
			}
			set
			{
				_neTextContentCOM = value;
			}
		}

		private TextFrameProvider FrameProvider
		{
			get
			{
				if (_frameProvider == null)
				{
					_frameProvider = new TextFrameProvider(this);
					_frameProvider.FrameRetrieved += new FrameRetrievedEventHandler(OnFrameRetrieved);
				}
				return _frameProvider;
			}
		}
		/// <summary>
		/// This item is visible in NeEdit or not.
		/// </summary>
		public bool IsNeeVisible
		{
			get
			{
				return _isNeeVisible;
			}
			internal set
			{
				_isNeeVisible = value;
			}
		}
		/// <summary>
		/// This property equals to the Guid of its association asset
		/// </summary>
		public Guid NeeGuid
		{
			get
			{
				if (_neeGuid == Guid.Empty && EffectAsset != null)
				{
					_neeGuid = EffectAsset.NeeGuid;
				}
				return _neeGuid;
			}
			internal set
			{
				_neeGuid = value;
			}
		}
		#region Constructor

		/// <summary>
		/// Use by Clone. Deep clone.
		/// Preferable, put all field copy to here.
		/// </summary>
		/// <param name="textItem"></param>
		protected TextItem(TextItem textItem)
			: base(textItem)
		{
			_isNeeVisible = textItem.IsNeeVisible;
			_customName = textItem.CustomName;
			_subtitleStartTime = textItem._subtitleStartTime;
			_subtitleEndTime = textItem._subtitleEndTime;

			//Can't use above fields because it's in the newly created class, so copy from the original class.
			NeTextContentCOM.TextPropertyConfig.CopyFrom(textItem.NeTextContentCOM.TextPropertyConfig);
		}

		/// <summary>
		/// With TextEffect, also create the corresponding neTextContentCom.
		/// </summary>
		public TextItem(AssetId assetID, Guid neeGuid, long startTime, long duration,
			double frameRate)
			: base(assetID, startTime, duration, frameRate)
		{
			_neeGuid = neeGuid;
			if (!string.IsNullOrEmpty(assetID.EffectAsset.DraggingCustomName))
			{
				_customName = assetID.EffectAsset.DraggingCustomName;
			}
			LoadBasicEffects();
		}

		/// <summary>
		/// Used when dragging into Timeline.
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="frameRate"></param>
		internal TextItem(DataNode parent, double frameRate)
		{
			Parent = parent;
			_frameRate = frameRate;
		}
		#endregion

		#region Sync Related
		internal bool HasSubtitleTimelineTime
		{
			get { return _subtitleStartTime >= 0 && _subtitleEndTime > _subtitleStartTime; }
		}

		internal long SubtitleStartTime
		{
			get { return _subtitleStartTime; }
		}

		internal long SubtitleEndTime
		{
			get { return _subtitleEndTime; }
		}

		internal void SetSubtitleTimelineTime(long startTime, long endTime)
		{
			if (startTime < 0)
				startTime = 0;

			if (endTime <= startTime)
				endTime = startTime + RefTime.FrameCountToDuration(1, FrameRate);

			_subtitleStartTime = startTime;
			_subtitleEndTime = endTime;
		}

		internal void CaptureSubtitleTimelineTime(double frameRate)
		{
			if (frameRate <= 0)
				return;

			_subtitleStartTime = RefTime.FrameCountToDuration(StartTime, frameRate);
			_subtitleEndTime = RefTime.FrameCountToDuration(StartTime + Duration, frameRate);
		}

		internal void AlignToSubtitleTimelineTime(double frameRate)
		{
			if (!HasSubtitleTimelineTime || frameRate <= 0)
				return;

			long newStart = RefTime.DurationToFrameCount(_subtitleStartTime, frameRate);
			long newEnd = RefTime.DurationToFrameCount(_subtitleEndTime, frameRate);
			if (newEnd <= newStart)
				newEnd = newStart + 1;

			StartTime = newStart;

			// Grow the media window so the custom range (whose end can be past the
			// timeline bound) is actually visible on the timeline.
			long newDuration = newEnd - newStart;
			TotalFrameDuration = newDuration + LeftOffset + RightOffset;
			NativeMediaDuration = TotalFrameDuration;
		}

		#endregion

		#region Delayed Updating Related
		//Sync this text item's text effect properties with the changed property set.
		internal void OnSyncTextEffectPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			PropertySet propSet = sender as PropertySet;
			if (
				propSet != null
				)
			{
				//at the target text item, copy the given property set to its text effect property set.
				this.TextEffectProperty.CopyFrom(propSet);
			}
		}
		#endregion
		#region Handler
		/// <summary>
		/// Used to handler any changes to TextEffectProperty.
		/// </summary>
		private void TextEffectProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
            Timeline timeline = this.FindParent<Timeline>();
			if (timeline != null)
			{
				//Notify that a timeline nested item has changed.
				timeline.NotifyTimelineChanged(
					 new TimelineChangedEventArgs(TimelineChangeAction.EffectItemProperty)
					 );
			}

		}

		#endregion

		#region Customize TextItem
		/// <summary>
		/// Save the properties to an effect with effectName, placed in the
		/// customization path of the effect asset. If that effect doesn't exist
		/// yet, it is added to the effect asset's custom effects.
		/// </summary>
		/// <param name="effectName"></param>
		public void SaveMyProperties(string effectName)
		{
			try
			{
				string directory = CustomEffectHelper.GetEffectPath(this.EffectAsset.Type,
						this.EffectAsset.NeeGuid, effectName);
				bool effectExists = File.Exists(directory);

				CustomEffectHelper.SaveProperties(directory, this.TextEffectProperty);

				//This effect didn't exist. Add it to the customized effect asset
				if (!effectExists)
					this.EffectAsset.AddCustomEffect(effectName);

				//Customize the property of the object.
				this.CustomName = effectName;
			}

			catch (Exception ex)
			{
				NVTrace.ExceptionOutput(ex);
				throw;
			}
		}
		/// <summary>
		/// Loads the saved custom properties named after this item into its TextEffectProperty.
		/// </summary>
		public void LoadMyProperties()
		{
			try
			{
				//Restore the dragging custom property to null.
				this.EffectAsset.DraggingCustomName = null;

				CustomProperty customProperty = CustomEffectHelper.LoadMyProperties(
					CustomEffectHelper.GetEffectPath(this.EffectAsset.Type,
					   this.EffectAsset.NeeGuid, this.Name));

				if (customProperty != null)
				{
					this.TextEffectProperty.Deserialize(customProperty.EffectProperty);
				}
			}

			catch (Exception ex)
			{
				NVTrace.ExceptionOutput(ex);
			}
		}

		#endregion

		public override object Clone()
		{
			return new TextItem(this);
		}

		/// <summary>
		/// Check if the effect can be added to this TextItem
		/// </summary>
		/// <param name="effectItem"></param>
		/// <returns></returns>
		protected override bool CanAddCustomEffect(EffectItem effectItem)
		{
			if (EffectGuids.IsFastSlowMotion(effectItem.NeeGuid))
				return false;

			if (EffectGuids.IsStablizeVideo(effectItem.NeeGuid))
				return false;

			if (EffectGuids.IsTiltShift(effectItem.NeeGuid))
				return false;

			return base.CanAddCustomEffect(effectItem);
		}

		public FrameSource FirstFrame
		{
			get
			{
				return FrameProvider.FirstFrame;
			}
		}

		public FrameSource LastFrame
		{
			get
			{
				return FrameProvider.LastFrame;
			}
		}

		public ObservableCollection<FrameSource> SerialFrames
		{
			get
			{
				return FrameProvider.SerialFrames;
			}
		}

		public void LoadFirstFrame(int width, int height)
		{
			FrameProvider.LoadFirstFrame(width, height);
		}

		public void LoadLastFrame(int width, int height)
		{
			FrameProvider.LoadLastFrame(width, height);
		}

		public void LoadSerialFrames(int width, int height, long start, long span, int count)
		{
			FrameProvider.LoadSerialFrames(width, height, start, span, count);
		}

		private void OnFrameRetrieved(object sender, FrameRetrievedEventArgs e)
		{
			switch (e.FrameType)
			{
				case FrameType.FirstFrame:
					NotifyPropertyChanged("FirstFrame");
					break;
				case FrameType.LastFrame:
					NotifyPropertyChanged("LastFrame");
					break;
				case FrameType.SerialFrames:
					NotifyPropertyChanged("SerialFrames");
					break;
			}
		}
	}
}
