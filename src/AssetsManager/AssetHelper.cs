using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using NEE;
using SelleVan.Common;
using SelleVan.NVResources;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Helpers shared by the assets: the media detector, the thread assets are loaded on, check sums,
    /// and the filling of the graphics and music libraries.
    /// </summary>
    public static class AssetHelper
    {
        /// <summary>
        /// Bytes read from the start of a file for its check sum, unless the whole file is asked for.
        /// </summary>
        private const int CheckSumLength = 1024 * 1024;

        private static readonly object _lockObject = new object();
        private static INeMediaDetector _neMediaDetector;
        private static Dispatcher _assetDispatcher;

        /// <summary>
        /// Gets the media detector of the editing engine.
        /// </summary>
        public static INeMediaDetector NeMediaDetector
        {
            get
            {
                lock (_lockObject)
                {
                    if (_neMediaDetector == null)
                    {
                        _neMediaDetector = new NeMediaDetectorClass();
                    }
                    return _neMediaDetector;
                }
            }
        }

        /// <summary>
        /// Gets the dispatcher, running on its own thread, on which assets are loaded and tags are kept.
        /// </summary>
        public static Dispatcher AssetDispathcer
        {
            get
            {
                lock (_lockObject)
                {
                    if (_assetDispatcher == null)
                    {
                        _assetDispatcher = SelleVan.Utilities.DispatcherHelper.CreateDispatcher("AssetDispatcher");
                    }
                    return _assetDispatcher;
                }
            }
        }

        public static string GetFileAssetCheckSum(FileAsset fileAsset)
        {
            return GetFileAssetCheckSum(fileAsset.FullName);
        }

        public static string GetFileAssetCheckSum(string fullName)
        {
            return GetFileAssetCheckSum(fullName, false);
        }

        /// <summary>
        /// Gets the check sum of the file: the MD5 value of its length and of its first megabyte, or of
        /// the whole file if asked.
        /// </summary>
        /// <returns>The check sum, or an empty string if the file can't be read.</returns>
        public static string GetFileAssetCheckSum(string fullName, bool wholeFile)
        {
            if (string.IsNullOrEmpty(fullName) || !File.Exists(fullName))
            {
                return string.Empty;
            }

            try
            {
                using (MD5 md5 = MD5.Create())
                using (FileStream stream = new FileStream(fullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    if (wholeFile)
                    {
                        return ToHexString(md5.ComputeHash(stream));
                    }

                    byte[] buffer = new byte[(int)Math.Min(stream.Length, CheckSumLength)];
                    int count = 0;
                    int read;
                    while (count < buffer.Length && (read = stream.Read(buffer, count, buffer.Length - count)) > 0)
                    {
                        count += read;
                    }

                    byte[] length = BitConverter.GetBytes(stream.Length);
                    md5.TransformBlock(length, 0, length.Length, null, 0);
                    md5.TransformFinalBlock(buffer, 0, count);
                    return ToHexString(md5.Hash);
                }
            }
            catch (IOException)
            {
                return string.Empty;
            }
            catch (UnauthorizedAccessException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the id of a sample file: its file name, because the full name of a sample file is
        /// replaced with the package directory.
        /// </summary>
        public static string GetSampleFileID(string fullName)
        {
            return Path.GetFileName(fullName);
        }

        public static string GetMD5Value(string value)
        {
            return value.GetMD5Value();
        }

        public static BitmapFrame StreamToFrame(IStream imageStream)
        {
            return FileAssetDetector.StreamToFrame(imageStream);
        }

        /// <summary>
        /// Adds a graphic from the content to the library: backgrounds into the background category,
        /// in their group and in the group of all; other graphics into the graphic objects, from which
        /// the clip art of the movie format is taken.
        /// </summary>
        public static void AddGraphicAsset(GraphicsAsset graphicsAsset)
        {
            if (graphicsAsset == null || string.IsNullOrEmpty(graphicsAsset.FullName))
            {
                return;
            }

            if (string.Equals(graphicsAsset.GraphicTypeName, "Backgrounds", StringComparison.OrdinalIgnoreCase))
            {
                Category background = CategoryManager.Instance.GetCategory(CategoryType.Background);
                background.GetBackgroundGroupByName(Strings.AssetsManagerGroupAll).Assets.Add(graphicsAsset);
                if (!string.IsNullOrEmpty(graphicsAsset.GroupName))
                {
                    background.GetBackgroundGroupByName(graphicsAsset.GroupName).Assets.Add(graphicsAsset);
                }
            }
            else
            {
                CategoryManager.Instance.GetCategory(CategoryType.GraphicObject).Groups[0].Assets.Add(graphicsAsset);
            }
        }

        /// <summary>
        /// Adds a sample music to the music the media libraries take their sample music from.
        /// </summary>
        public static void AddMusicAsset(Asset asset)
        {
            if (asset == null)
            {
                return;
            }

            var musicList = CategoryManager.Instance.SampleMusicProvider.MusicList;
            lock (musicList)
            {
                musicList.Add(asset);
            }
        }

        /// <summary>
        /// Gets the media file asset of the category, or detects the file if the category doesn't hold it.
        /// </summary>
        /// <param name="mediaCategory">The media category searched.</param>
        /// <param name="fullName">The full name of the file.</param>
        /// <param name="isIncludeMovieWizard">Whether the movie wizard assets are searched too.</param>
        public static FileAsset TryGetAsset(MediaCategory mediaCategory, string fullName, bool isIncludeMovieWizard)
        {
            FileAsset asset = null;
            if (mediaCategory != null)
            {
                asset = isIncludeMovieWizard ? mediaCategory.GetMediaFileAssetSearchAll(fullName) : mediaCategory.GetMediaFileAssetSearchVisible(fullName);
            }

            return asset ?? MediaAssetManager.Instant.TryGetMediaAsset(fullName);
        }

        private static string ToHexString(byte[] hash)
        {
            return BitConverter.ToString(hash).Replace("-", string.Empty);
        }
    }
}
