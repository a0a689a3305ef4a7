/*
 * Keeps a static list of assets that are still referenced, and prunes it on each Add.
 */
using System.Collections.Generic;
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager;

namespace SelleVan.Assets
{
    class UsedSampleFiles
    {
        private static IList<Asset> _usedSampleFiles = new List<Asset>();

        private static bool Contains(AssetId id)
        {
            foreach (var asset in _usedSampleFiles)
            {
                if (asset.AssetID == id)
                {
                    return true;
                }
            }

            return false;
        }

        public static void Add(Asset asset)
        {
            // Entries whose ReferenceCount has dropped to 0 are pruned first. i advances only when
            // an entry stays, because a removal shifts the rest down. For [a:0, b:2, c:0], a is
            // removed, b stays at index 0, and c is removed, leaving [b].
            for (int i = 0; i < _usedSampleFiles.Count; )
            {
                Asset oldAsset = _usedSampleFiles[i];
                if (oldAsset.ReferenceCount == 0)
                {
                    _usedSampleFiles.Remove(oldAsset);
                }
                else
                {
                    ++i;
                }
            }

            // An asset with no references, or one already listed under the same AssetID, is not
            // added.
            if (asset.ReferenceCount <= 0)
            {
                return;
            }

            if (Contains(asset.AssetID))
            {
                return;
            }

            _usedSampleFiles.Add(asset);
        }
    }
}
