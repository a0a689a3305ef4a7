using System;
using System.Collections.Generic;
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager;
using Group = SelleVan.AssetsManager.Serialization.Group;

namespace SelleVan.Assets
{
    /// <summary>
    /// The library of a movie: its own media category, and the effects of the common catalogue.
    /// </summary>
    public class Library : ILibrary, IDisposable
    {
        private readonly LibraryId _id = LibraryId.NewID();
        private readonly MediaCategory _mediaCategory;
        private readonly Dictionary<string, FileAsset> _hiddenAssets = new Dictionary<string, FileAsset>(StringComparer.OrdinalIgnoreCase);

        public Library(int editId)
        {
            _mediaCategory = new MediaCategory(_id, editId);
        }

        public LibraryId ID
        {
            get { return _id; }
        }

        /// <summary>
        /// Gets the media files of the movie.
        /// </summary>
        public MediaCategory MediaCategory
        {
            get { return _mediaCategory; }
        }

        /// <summary>
        /// Loads the common catalogue, if not loaded yet, and fills the media category with the sample and favorite files.
        /// </summary>
        public void Initialize()
        {
            CategoryManager.Instance.Initialize();
            _mediaCategory.Initialize();
        }

        public void AddFavoriteFiles()
        {
            _mediaCategory.AddFavoriteFiles();
        }

        public AssetId GetEffectAssetId(NEE.INeTimelineEffectBase neEffect)
        {
            return LibraryHelper.GetEffectAssetId(neEffect);
        }

        public AssetId GetEffectAssetId(Guid neeGuid, int subId)
        {
            return LibraryHelper.GetEffectAssetId(neeGuid, subId);
        }

        /// <summary>
        /// Gets the media file of the library; a file the library doesn't hold yet is detected and added to it.
        /// </summary>
        public AssetId GetMediaAsset(string filePath)
        {
            FileAsset asset = _mediaCategory.GetMediaFileAssetSearchAll(filePath);
            if (asset == null)
            {
                asset = MediaAssetManager.Instant.TryGetMediaAsset(filePath);
                if (asset == null)
                {
                    return null;
                }
                _mediaCategory.AddMediaAsset(asset);
            }
            return asset.AssetID;
        }

        /// <summary>
        /// Gets a media file used by the movie but not shown in the library (placeholders, backgrounds);
        /// the same file gives the same asset.
        /// </summary>
        public AssetId GetHiddenAsset(string filePath)
        {
            FileAsset asset;
            lock (_hiddenAssets)
            {
                if (_hiddenAssets.TryGetValue(filePath, out asset))
                {
                    return asset.AssetID;
                }
            }

            asset = MediaAssetManager.Instant.TryGetMediaAsset(filePath);
            if (asset == null)
            {
                return null;
            }

            lock (_hiddenAssets)
            {
                _hiddenAssets[filePath] = asset;
            }
            return asset.AssetID;
        }

        /// <summary>
        /// Gets the asset of this library that is the given asset of another library, found by its id or by its file.
        /// </summary>
        public AssetId GetSameMediaAsset(AssetId id)
        {
            Asset asset = _mediaCategory.GetMediaByID(id);
            if (asset != null)
            {
                return asset.AssetID;
            }

            return id.MediaAsset != null && !string.IsNullOrEmpty(id.MediaAsset.FullName) ? GetMediaAsset(id.MediaAsset.FullName) : null;
        }

        /// <summary>
        /// Adds the files to the library in the background; AddMediaAssetEvent tells the progress under the returned id.
        /// </summary>
        public Guid AddMediaAssetAsync(IList<string> filePaths, bool canUndo)
        {
            Guid id = Guid.NewGuid();
            _mediaCategory.AddMediaFiles(id, filePaths, canUndo);
            return id;
        }

        public List<Group> Serialize()
        {
            return _mediaCategory.SerializeMediaFiles();
        }

        /// <summary>
        /// Loads the media files of a project in the background; LibraryDeserializeEvent tells the end under the returned id.
        /// </summary>
        public Guid DeserializeAsync(IList<Group> mediaFileGroups)
        {
            Guid id = Guid.NewGuid();
            _mediaCategory.DeserializeMediaFilesAsync(id, mediaFileGroups);
            return id;
        }

        public void CopyMediaAssets(ILibrary sourceLibrary)
        {
            Library library = sourceLibrary as Library;
            if (library != null)
            {
                _mediaCategory.CopyAssets(library.MediaCategory);
            }
        }

        public void SyncFavorites()
        {
            _mediaCategory.SyncFavorites();
        }

        /// <summary>
        /// Gets the media file of the library, or detects it without adding it to the library.
        /// </summary>
        public AssetId GetAssetWithoutAddCategory(string filePath)
        {
            FileAsset asset = _mediaCategory.GetMediaFileAssetSearchAll(filePath) ?? MediaAssetManager.Instant.TryGetMediaAsset(filePath);
            return asset != null ? asset.AssetID : null;
        }

        public void Dispose()
        {
            _mediaCategory.Dispose();
        }
    }
}
