using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using SelleVan.Assets;
using SelleVan.Assets.Interface;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Detects media files into file assets, keeping the detected assets, and adds lists of files in the background.
    /// </summary>
    internal sealed class MediaAssetManager
    {
        private static readonly MediaAssetManager _instant = new MediaAssetManager();

        private readonly object _lockObject = new object();
        private readonly Dictionary<string, FileAsset> _detectedAssets = new Dictionary<string, FileAsset>(StringComparer.OrdinalIgnoreCase);

        private MediaAssetManager()
        {
        }

        public static MediaAssetManager Instant
        {
            get { return _instant; }
        }

        /// <summary>
        /// Gets a new file asset for the file, from the assets detected before if the file is unchanged.
        /// </summary>
        /// <returns>The file asset, or null if the file is no media file.</returns>
        public FileAsset TryGetMediaAsset(string fullName)
        {
            return TryGetMediaAsset(fullName, true);
        }

        /// <summary>
        /// Gets a new file asset for the file.
        /// </summary>
        /// <param name="fullName">The full path of the file.</param>
        /// <param name="useCache">Whether the asset detected before may be used; false detects the file again.</param>
        /// <returns>The file asset, or null if the file is no media file.</returns>
        public FileAsset TryGetMediaAsset(string fullName, bool useCache)
        {
            return GetMediaAsset(fullName, null, useCache);
        }

        /// <summary>
        /// Detects the files of the unit in the background, raising its progress for each file and its completion at the end.
        /// </summary>
        public void AddMediaFilesAsync(MediaFilesAddingUnit addingUnit)
        {
            if (addingUnit == null)
            {
                throw new ArgumentNullException("addingUnit");
            }

            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += AddMediaFiles_DoWork;
            worker.ProgressChanged += (sender, e) => addingUnit.RaiseProgressChanged(e);
            worker.RunWorkerCompleted += (sender, e) => addingUnit.RaiseAddCompleted(e);
            worker.RunWorkerAsync(addingUnit);
        }

        private void AddMediaFiles_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            MediaFilesAddingUnit addingUnit = e.Argument as MediaFilesAddingUnit;
            if (addingUnit.FilesToAdd == null)
            {
                return;
            }

            int count = 0;
            int totalCount = addingUnit.FilesToAdd.Count;
            foreach (KeyValuePair<string, AddAVInfo> file in addingUnit.FilesToAdd)
            {
                count++;
                FileAsset asset = null;
                AssetAddErrCode errCode = AssetAddErrCode.NoError;
                try
                {
                    if (!File.Exists(file.Key))
                    {
                        errCode = AssetAddErrCode.NotExist;
                    }
                    else
                    {
                        asset = GetMediaAsset(file.Key, file.Value, file.Value == null);
                        if (asset == null)
                        {
                            errCode = AssetAddErrCode.NotSupport;
                        }
                    }
                }
                catch (LackDecoderException)
                {
                    errCode = AssetAddErrCode.LackQuickTimeDecoder;
                }
                catch (AssetProtectedByDRMException)
                {
                    errCode = AssetAddErrCode.ProtectedByDRM;
                }
                catch (AssetUnknownAudioException)
                {
                    errCode = AssetAddErrCode.UnknowAudioFormat;
                }
                catch (AssetNoAudioSupportException)
                {
                    errCode = AssetAddErrCode.NoAudioSupport;
                }
                catch (LimitationActiveRequiredException)
                {
                    errCode = AssetAddErrCode.LimitationActiveRequired;
                }
                catch (Exception ex)
                {
                    NVTrace.ExceptionOutput(ex);
                    errCode = AssetAddErrCode.InternalError;
                }

                worker.ReportProgress(count * 100 / totalCount, new AssetAdderProgressChangedArgs(file.Key, errCode, asset));
            }
        }

        private FileAsset GetMediaAsset(string fullName, AddAVInfo addInfo, bool useCache)
        {
            if (string.IsNullOrEmpty(fullName) || !File.Exists(fullName))
            {
                return null;
            }

            FileAsset asset;
            lock (_lockObject)
            {
                if (useCache && _detectedAssets.TryGetValue(fullName, out asset)
                    && asset.LastWriteTime == File.GetLastWriteTimeUtc(fullName))
                {
                    return asset.Clone() as FileAsset;
                }
            }

            asset = FileAssetDetector.GetFileAsset(fullName, addInfo);
            if (asset == null)
            {
                return null;
            }

            if (addInfo == null)
            {
                lock (_lockObject)
                {
                    _detectedAssets[fullName] = asset;
                }
            }
            return asset.Clone() as FileAsset;
        }
    }
}
