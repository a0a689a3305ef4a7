/*
 * Produces first-frame thumbnails for a SourceItem by rendering it as a preview timeline group and
 * grabbing one frame. LoadFirstFrame works asynchronously through FrameManager; its completion
 * handler queues SetFrame on the application dispatcher, which assigns FirstFrame and so raises
 * the first-frame notification. GetThumbnailDirectly does the same work synchronously and returns
 * the bitmap. A CompositeItem is grabbed at its ThumbnailPos. Any other item is cloned to start at
 * 0, stripped of its basic effects and most custom effects, and grabbed at position 0. Last-frame
 * and serial-frame loads do nothing.
 */
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager;
using SelleVan.AssetsManager.Frame;

using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;


namespace SelleVan.Editing
{
	internal class CompositeFrameProvider : FrameProvider
	{
		private delegate void SetFrameDelegate(AssetFrame frame);

		#region Private Members

		private FrameSource _firstFrame;
		private FrameSource _lastFrame;
		private ObservableCollection<FrameSource> _serialFrames = new ObservableCollection<FrameSource>();

		#endregion

		public CompositeFrameProvider(SourceItem item)
			: base(item)
		{
		}

		public override FrameSource FirstFrame
		{
			get { return _firstFrame; }
			set
			{
				// Notifies only when a different reference is assigned; assigning the same frame
				// again raises nothing.
				if (_firstFrame != value)
				{
					_firstFrame = value;
					NotifyFrameRetrieved(FrameType.FirstFrame);
				}
			}
		}

		public override FrameSource LastFrame
		{
			get { return _lastFrame; }
			set
			{
				if (_lastFrame != value)
				{
					_lastFrame = value;
					NotifyFrameRetrieved(FrameType.LastFrame);
				}
			}
		}

		public override ObservableCollection<FrameSource> SerialFrames
		{
			get { return _serialFrames; }
			set
			{
				if (_serialFrames != value)
				{
					_serialFrames = value;
					NotifyFrameRetrieved(FrameType.SerialFrames);
				}
			}
		}

		#region Load or Remove operations

		public override void LoadFirstFrame(int width, int height)
		{
			// Non-positive sizes are rejected before any rendering work starts.
			if (width <= 0)
			{
				throw new ArgumentOutOfRangeException("width");
			}

			if (height <= 0)
			{
				throw new ArgumentOutOfRangeException("height");
			}

			CompositeItem compositeItem = this.SourceItem as CompositeItem;
			if (compositeItem != null)
			{
				NEE.NeTimelineGroup group = compositeItem.ToTimelineGroupContentCOM(SyncType.Preview).TimelineGroup;
				System.Drawing.Size thumbSize = new System.Drawing.Size(width, height);
				System.Drawing.Size videoSize = new System.Drawing.Size(group.OutputFormat.VideoFormat.Width, group.OutputFormat.VideoFormat.Height);

				// Handlers are attached before the request is queued, so the completion or failure
				// event can always be observed.
				var assetFrame = new AssetFrame(compositeItem.ThumbnailPos, thumbSize, videoSize);
				assetFrame.RetrieveCompleted += OnRetrieveCompleted;
				assetFrame.RetrieveFailed += OnRetrieveFailed;
				FrameManager.Instance.RetrieveFrame(new TimelineGroupGrabber(group), assetFrame);
			}
			else
			{
				SourceItem sourceItem = this.SourceItem;
				if (sourceItem != null)
				{
					SourceItem firstClip = sourceItem.Clone() as SourceItem;
					// The clone is the one stripped below. It is detached from undo history and
					// moved to time 0, which is where the grab position points.
					firstClip.UndoHistory = null;
					firstClip.StartTime = 0;

					firstClip.RemoveAllBasicEffects();
					if (firstClip.CustomEffects != null)
					{
						// Walks backwards so removing an entry does not shift the indices still to
						// visit. Only the pillar-box filler and fast/slow-motion effects survive.
						for (int i = firstClip.CustomEffects.Count - 1; i >= 0; i--)
						{
							if (firstClip.CustomEffects[i].NeeGuid != EffectGuids.PillarBoxFiller && !EffectGuids.IsFastSlowMotion(firstClip.CustomEffects[i].NeeGuid))
							{
								firstClip.RemoveCustomEffect(firstClip.CustomEffects[i]);
							}
						}
					}

					NEE.NeTimelineGroup group = firstClip.ToTimelineGroupContentCOM(SyncType.Preview).TimelineGroup;
					System.Drawing.Size thumbSize = new System.Drawing.Size(width, height);
					System.Drawing.Size videoSize = new System.Drawing.Size(group.OutputFormat.VideoFormat.Width, group.OutputFormat.VideoFormat.Height);

					var assetFrame = new AssetFrame(0, thumbSize, videoSize);
					assetFrame.RetrieveCompleted += OnRetrieveCompleted;
					assetFrame.RetrieveFailed += OnRetrieveFailed;
					var tlgGrabber = new TimelineGroupGrabber(group);
					// Black frames are skipped when grabbing the cloned clip.
					tlgGrabber.IsSkipBlackFrame = true;
					FrameManager.Instance.RetrieveFrame(tlgGrabber, assetFrame);
				}
			}
		}

		/// <summary>
		/// For single frame case.
		/// </summary>
		/// <param name="width">width of resumed BitmapFrame.</param>
		/// <param name="height">height of resumed BitmapFrame.</param>
		public BitmapFrame GetThumbnailDirectly(int width, int height)
		{
			if (width <= 0)
			{
				throw new ArgumentOutOfRangeException("width");
			}

			if (height <= 0)
			{
				throw new ArgumentOutOfRangeException("height");
			}

			CompositeItem compositeItem = this.SourceItem as CompositeItem;
			if (compositeItem != null)
			{
				NEE.NeTimelineGroup group = compositeItem.ToTimelineGroupContentCOM(SyncType.Preview).TimelineGroup;
				System.Drawing.Size thumbSize = new System.Drawing.Size(width, height);
				System.Drawing.Size videoSize = new System.Drawing.Size(group.OutputFormat.VideoFormat.Width, group.OutputFormat.VideoFormat.Height);
				long pos = compositeItem.ThumbnailPos;

				var tlgGrabber = new TimelineGroupGrabber(group);
				tlgGrabber.IsSkipBlackFrame = true;
				tlgGrabber.Initialize(width, height);
				// Grab runs on the calling thread, and its result does not go through FirstFrame,
				// so no notification is raised.
				return tlgGrabber.Grab(pos);
			}
			else
			{
				SourceItem sourceItem = this.SourceItem;
				if (sourceItem != null)
				{
					SourceItem firstClip = sourceItem.Clone() as SourceItem;
					firstClip.UndoHistory = null;
					firstClip.StartTime = 0;

					firstClip.RemoveAllBasicEffects();

					if (firstClip.CustomEffects != null)
					{
						for (int i = firstClip.CustomEffects.Count - 1; i >= 0; i--)
						{
							if (firstClip.CustomEffects[i].NeeGuid != EffectGuids.PillarBoxFiller && !EffectGuids.IsFastSlowMotion(firstClip.CustomEffects[i].NeeGuid))
							{
								firstClip.RemoveCustomEffect(firstClip.CustomEffects[i]);
							}
						}
					}

					NEE.NeTimelineGroup group = firstClip.ToTimelineGroupContentCOM(SyncType.Preview).TimelineGroup;
					System.Drawing.Size thumbSize = new System.Drawing.Size(width, height);
					System.Drawing.Size videoSize = new System.Drawing.Size(group.OutputFormat.VideoFormat.Width, group.OutputFormat.VideoFormat.Height);
					long pos = 0;

					var tlgGrabber = new TimelineGroupGrabber(group);
					tlgGrabber.IsSkipBlackFrame = true;
					tlgGrabber.Initialize(width, height);
					return tlgGrabber.Grab(pos);
				}
			}

			// Reached only when SourceItem is null.
			return null;
		}

		public override void LoadLastFrame(int width, int height)
		{
		}

		public override void LoadSerialFrames(int width, int height, long start, long span, int count)
		{
		}

		#endregion

		#region AssetFrame Event Handlers

		private void OnRetrieveCompleted(object sender, EventArgs e)
		{
			AssetFrame assetFrame = sender as AssetFrame;
			if (assetFrame != null)
			{
				// Both handlers are detached after the first outcome, whichever event fires.
				assetFrame.RetrieveCompleted -= OnRetrieveCompleted;
				assetFrame.RetrieveFailed -= OnRetrieveFailed;
				// Queued at Normal priority, so FirstFrame and its notification change on the
				// dispatcher's thread rather than the retrieval's thread.
				Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SetFrameDelegate(SetFrame), assetFrame);
			}
		}

		private void OnRetrieveFailed(object sender, EventArgs e)
		{
			AssetFrame assetFrame = sender as AssetFrame;
			if (assetFrame != null)
			{
				// A failure only detaches the handlers; FirstFrame keeps its previous value.
				assetFrame.RetrieveCompleted -= OnRetrieveCompleted;
				assetFrame.RetrieveFailed -= OnRetrieveFailed;
			}
		}

		#endregion

		#region Private Methods

		private void SetFrame(AssetFrame frame)
		{
			FirstFrame = frame.FrameSource;
		}

		#endregion
	}
}
