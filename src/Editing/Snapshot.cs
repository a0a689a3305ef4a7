/*
 * Captures one still picture from a rendered timeline. GetVideoFrame converts the timeline to a
 * COM timeline group for export and widens the output frame to the display aspect ratio. It then
 * points a media grabber at the group, grabs the frame at the time of the given index, and turns
 * the returned stream into a WPF bitmap. Any COM or argument error yields null instead of an
 * exception, and both COM objects are released on every path. IsSkipBlackVideo is copied into the
 * grabber on each call.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Media.Imaging;
using SelleVan.AssetsManager;
using SelleVan.Common;

namespace SelleVan.Editing
{
	public class Snapshot
	{
		private Timeline _timeine;
		
		public Timeline Timeline
		{
			get
			{
				return _timeine;
			}
		}

		public Snapshot(Timeline timeline)
		{
			if (timeline == null)
			{
				throw new ArgumentNullException("timeline");
			}
			_timeine = timeline;
		}

		/// <summary>
		/// 捕捉指定时刻的视频帧画面
		/// </summary>
		/// <param name="frameIndex">当前帧在整个时间轴上的索引值</param>
		/// <returns>指定画面的数据</returns>
		public BitmapFrame GetVideoFrame(long frameIndex)
		{
			NEE.NeTimelineGroup allTLGroup = null;
			NEE.INeMediaGrabber neGrabberCOM = null;

			try
			{
				allTLGroup = NeeExtensions.ToTimelineGroupCOM(Timeline, true, SyncType.Export, true, true);

				// resize the frame width to the display aspect ratio
				var customTLAspectRatio = Timeline.MySetting.AspectRatio.DoubleValue / ((double)Timeline.MySetting.Resolution.Width / (double)Timeline.MySetting.Resolution.Height);
				var tLOutputFormat = allTLGroup.OutputFormat;
				// The factor is the aspect value divided by the pixel aspect. With an aspect value
				// of 16/9 and a 1440x1080 resolution it is 1.778 / 1.333 = 1.333, so a 1440-wide
				// frame becomes 1920. An exact 1.0 leaves the width unchanged.
				if (!object.Equals(customTLAspectRatio, 1.0))
				{
					tLOutputFormat.VideoFormat.Width = Convert.ToInt32(tLOutputFormat.VideoFormat.Width * customTLAspectRatio);
				}

				neGrabberCOM = new NEE.NeMediaGrabberClass();
				neGrabberCOM.FrameColor = NEE.NMDPixelFormat.NMD_PIXEL_FMT_RGB24;
				// The grabber's frame size follows the possibly widened output size, so the bitmap
				// comes out at display proportions.
				neGrabberCOM.FrameHeight = (uint)tLOutputFormat.VideoFormat.Height;
				neGrabberCOM.FrameWidth = (uint)tLOutputFormat.VideoFormat.Width;

				neGrabberCOM.IsSkipBlackVideo = _isSkipBlackVideo;
				
				// The timeout is set only when the grabber also exposes the extended interface.
				NEE.INeMediaGrabberEx grabberEx = neGrabberCOM as NEE.INeMediaGrabberEx;
				if (grabberEx != null)
				{
					grabberEx.GrabTimeout = 600000;
				}

				neGrabberCOM.GrabbingFromTimelineGroup(allTLGroup);

				// The frame index is turned into a timeline time using the timeline's frame rate.
				NEE.NMDGrabbedFrame grabedFrame = neGrabberCOM.Grab(RefTime.FrameCountToDuration(frameIndex, Timeline.FrameRate) );

				BitmapFrame bitmap = null;
				// A non-video frame or missing data gives null. The COM stream is released after
				// conversion in either case.
				if (grabedFrame.Type == NEE.NMDFrameType.NMD_FRAME_TYPE_VIDEO && grabedFrame.frameData != null)
					bitmap = AssetHelper.StreamToFrame(grabedFrame.frameData as System.Runtime.InteropServices.ComTypes.IStream);

				if (grabedFrame.frameData != null)
				{
					if (Marshal.IsComObject(grabedFrame.frameData)) Marshal.ReleaseComObject(grabedFrame.frameData);
					grabedFrame.frameData = null;
				}

				return bitmap;
			}
			catch (System.Runtime.InteropServices.COMException)
			{
				// exception mute as lost frame
			}
			catch (ArgumentException)
			{

			}
			finally
			{
				// The grabber is released on a thread-pool thread, so the method may return before
				// that release runs. The timeline group is released here directly.
				if (neGrabberCOM != null)
				{
					ThreadPool.QueueUserWorkItem(obj =>
						{
							if (Marshal.IsComObject(neGrabberCOM)) Marshal.ReleaseComObject(neGrabberCOM);
						});
				}

				if (allTLGroup != null)
				{
					if (Marshal.IsComObject(allTLGroup)) Marshal.ReleaseComObject(allTLGroup);
				}
			}

			// Reached only after a swallowed COM or argument exception.
			return null;
		}

		#region skip black video flag
		private bool _isSkipBlackVideo;
		public bool IsSkipBlackVideo
		{
			get
			{
				return _isSkipBlackVideo;
			}
			set
			{
				_isSkipBlackVideo = value;
			}
		} 
		#endregion
	}
}
