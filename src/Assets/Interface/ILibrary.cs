/*
 * Contract for the asset library of one project: it looks up assets by file path, by engine effect
 * or by Guid and sub id, adds media files, copies media from another library, and turns its media
 * groups into a list of Group and back. Both Async methods return a Guid rather than the assets
 * themselves.
 */
using System;
using System.Collections.Generic;
using SelleVan.AssetsManager.Serialization;

namespace SelleVan.Assets.Interface
{
    /// <summary>
    /// Library holding the media and effect assets of a project.
    /// </summary>
    public interface ILibrary
    {
        LibraryId ID { get; }

        void Initialize();

        void AddFavoriteFiles();

        AssetId GetEffectAssetId(NEE.INeTimelineEffectBase neEffect);

        AssetId GetEffectAssetId(Guid neeGuid, int subId);

        AssetId GetMediaAsset(string filePath);

        AssetId GetHiddenAsset(string filePath);

        AssetId GetSameMediaAsset(AssetId id);

        Guid AddMediaAssetAsync(IList<string> filePaths, bool canUndo);

        List<Group> Serialize();

        Guid DeserializeAsync(IList<Group> mediaFileGroups);

        void CopyMediaAssets(ILibrary sourceLibrary);

        void Dispose();

        void SyncFavorites();

        AssetId GetAssetWithoutAddCategory(string filePath);
    }
}
