using System;
using System.Collections.Generic;
using SelleVan.AssetsManager.Serialization;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Keeps the favorite marks of the assets in the favorite database (FavoriteAssets).
    /// </summary>
    public static class FavoriteHelper
    {
        private static readonly object _lockObject = new object();

        /// <summary>
        /// Stores the favorite data. A sub clip marked as favorite is stored as a good scene.
        /// </summary>
        /// <param name="data">The favorite data of the asset.</param>
        /// <param name="isGoodScene">Whether the data is a scene picked as favorite.</param>
        public static void AddData(FavoriteData data, bool isGoodScene)
        {
            FavoriteItem item = ToFavoriteItem(data);
            item.IsGoodScene = isGoodScene;

            lock (_lockObject)
            {
                FavoriteAssets.Instance.Add(item);
            }
        }

        public static void RemoveData(FavoriteData data)
        {
            RemoveData(data, 0);
        }

        /// <summary>
        /// Removes the stored items of the favorite data, found from the given index on, whether they
        /// were stored as good scenes or not.
        /// </summary>
        /// <param name="data">The favorite data of the asset.</param>
        /// <param name="startIndex">The index in the favorite list to search from.</param>
        public static void RemoveData(FavoriteData data, int startIndex)
        {
            lock (_lockObject)
            {
                FavoriteAssets favorites = FavoriteAssets.Instance;
                foreach (bool isGoodScene in new bool[] { false, true })
                {
                    FavoriteItem item = ToFavoriteItem(data);
                    item.IsGoodScene = isGoodScene;

                    for (int index = favorites.Count - 1; index >= startIndex; --index)
                    {
                        if (FavoriteItem.Equals(item, favorites[index]))
                        {
                            favorites.Remove(index);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the favorite data stored for the given type of favorite.
        /// </summary>
        public static IList<FavoriteData> GetFavoriteFiles(FavoriteType type)
        {
            IList<FavoriteData> favoriteFiles = new List<FavoriteData>();

            lock (_lockObject)
            {
                FavoriteAssets favorites = FavoriteAssets.Instance;
                for (int index = 0; index < favorites.Count; ++index)
                {
                    FavoriteItem item = favorites[index];
                    if (item.CategoryType == type)
                    {
                        favoriteFiles.Add(new FavoriteData()
                        {
                            Type = item.CategoryType,
                            ID = item.FilePath,
                            MarkIn = item.MarkIn,
                            MarkOut = item.MarkOut,
                            IsSubClip = item.IsSubClip
                        });
                    }
                }
            }

            return favoriteFiles;
        }

        /// <summary>
        /// Whether the favorite data is stored in the database.
        /// </summary>
        public static bool IsExistInDatabase(FavoriteData data)
        {
            FavoriteItem item = ToFavoriteItem(data);
            lock (_lockObject)
            {
                if (FavoriteAssets.IsExistInDatabase(item))
                {
                    return true;
                }

                item.IsGoodScene = true;
                return FavoriteAssets.IsExistInDatabase(item);
            }
        }

        private static FavoriteItem ToFavoriteItem(FavoriteData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            return new FavoriteItem()
            {
                CategoryType = data.Type,
                FilePath = data.ID,
                MarkIn = data.MarkIn,
                MarkOut = data.MarkOut,
                IsSubClip = data.IsSubClip
            };
        }
    }
}
