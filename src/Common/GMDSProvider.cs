using System;
using System.Collections.Generic;
using System.IO;
using SelleVan.AssetsManager;
using SelleVan.Utilities;

namespace SelleVan.Common
{
    /// <summary>
    /// The product's side of the global metadata store: it turns the store's raw video values
    /// into the library's formats and keeps the list of folders shared with the store.
    /// </summary>
    public class GMDSProvider : SingletonObject<GMDSProvider>
    {
        private readonly HashSet<string> _sharedFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private GMDSProvider()
        {
        }

        /// <summary>
        /// Maps a measured frame rate to the nearest standard rate (within DoubleUtilities.AreClose),
        /// Custom for any other positive rate and Unknown for none.
        /// </summary>
        public static FrameRate ConvertFrameRate(double frameRate)
        {
            if (frameRate <= 0 || double.IsNaN(frameRate))
                return FrameRate.Unknown;
            if (DoubleUtilities.AreClose(frameRate, 23.976))
                return FrameRate.FR_23_976;
            if (DoubleUtilities.AreClose(frameRate, 24.0))
                return FrameRate.FR_24;
            if (DoubleUtilities.AreClose(frameRate, 25.0))
                return FrameRate.FR_25;
            if (DoubleUtilities.AreClose(frameRate, 29.97))
                return FrameRate.FR_29_97;
            if (DoubleUtilities.AreClose(frameRate, 50.0))
                return FrameRate.FR_50;
            if (DoubleUtilities.AreClose(frameRate, 59.94))
                return FrameRate.FR_59_94;
            return FrameRate.Custom;
        }

        /// <summary>
        /// Maps a display aspect ratio (width / height) to 4:3, 16:9, 2.21:1 or Custom, Unknown for none.
        /// </summary>
        public static AspectRatio ConvertAspectRatio(double aspectRatio)
        {
            if (aspectRatio <= 0 || double.IsNaN(aspectRatio))
                return AspectRatio.Unknown;
            return VMDAspectRatio.FromDouble(aspectRatio).ToAspectRatio();
        }

        /// <summary>
        /// Tells whether the folder is shared with the store; with isAdd it is shared first.
        /// </summary>
        public bool CheckSharedFolder(string folderPath, bool isAdd)
        {
            if (string.IsNullOrEmpty(folderPath))
                return false;

            string folder = Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            lock (_sharedFolders)
            {
                if (isAdd)
                    _sharedFolders.Add(folder);
                return _sharedFolders.Contains(folder);
            }
        }
    }
}
