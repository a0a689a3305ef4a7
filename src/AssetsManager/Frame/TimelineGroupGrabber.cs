/*
 * Grabs frames from an edit timeline group instead of a file. Each instance gets a new random GUID
 * as its SourceId, so its cache paths never match another instance's, even for the same timeline.
 * Initialize turns on black-frame skipping before the base setup and then binds the timeline.
 * GrabToCache reuses a file already at the computed path, or grabs and writes a new one. Dispose
 * releases the timeline COM object as well as the base grabber.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using NEE;
using SelleVan.Assets.Interface;
using SelleVan.Common;

namespace SelleVan.AssetsManager.Frame
{

    public sealed class TimelineGroupGrabber : FrameGrabber
    {
        public TimelineGroupGrabber(NeTimelineGroup neTimelineGroup)
        {
            _neTimelineGroup = neTimelineGroup;
            SourceId = Guid.NewGuid().ToString();
        }

        #region implementation

        public override bool Initialize(int width, int height)
        {
            // Skip the black frame.
            IsSkipBlackFrame = true;
            // Black-frame skipping is switched on just above, so the base call copies it into the
            // COM grabber it configures.
            if (!base.Initialize(width, height))
            {
                return false;
            }

            try
            {
                MediaGrabber.GrabbingFromTimelineGroup(_neTimelineGroup);

                // If _neGrabber bind with a file or stream successfully, then ok.
                return true;
            }
            catch (COMException comEx)
            {
                NVTrace.ExceptionOutput(comEx);
            }

            return false;
        }

        public override FrameSource GrabToCache(long position)
        {
            string path = string.Empty;
            // The path rule matches the file grabber: position zero goes to the app-data cache
            // folder, and any other position goes to the temp folder with the position in the
            // name.
            if (position == 0)
            {
                path = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}\\{1}.{2}",
                    AppData.AppDataCacheFolder,
                    SourceId,
                    "thmb");
            }
            else
            {
                path = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}\\{1}_{2}.{3}",
                    AppData.AppTempFolder,
                    SourceId,
                    position,
                    "thmb");
            }

            if (File.Exists(path))
            {
                return new FrameSource(path, position);
            }

            return GrabToCache(position, path);
        }

        public override FrameSource GrabToCache(long position, string targetFile)
        {
            // Unlike the file grabber, position zero is also grabbed from the timeline rather than
            // taken from a thumbnail helper.
            BitmapFrame frame = Grab(position);
            if (frame != null)
            {
                return AssetFrame.TryCreateJPGFromBitmap(frame, targetFile, position);
            }

            return null;
        }

        protected override void Dispose(bool disposing)
        {
            // The timeline is released whatever the value of disposing, while the base only
            // releases its grabber when disposing is true.
            if (_neTimelineGroup != null)
            {
                if (Marshal.IsComObject(_neTimelineGroup)) Marshal.ReleaseComObject(_neTimelineGroup);
                _neTimelineGroup = null;
            }

            base.Dispose(disposing);
        }

        #endregion

        #region private Members

        private NeTimelineGroup _neTimelineGroup;

        #endregion
    }
}
