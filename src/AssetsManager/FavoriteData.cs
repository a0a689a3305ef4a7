/*
 * Plain record of a favorite item: its type, id, mark-in and mark-out positions, and whether it is
 * a sub-clip.
 */
using System;

namespace SelleVan.AssetsManager
{
    public class FavoriteData
    {
        public FavoriteType Type { get; set; }

        public string ID { get; set; }

        public long MarkIn { get; set; }

        public long MarkOut { get; set; }

        public bool IsSubClip { get; set; }

        public FavoriteData()
        { }
    }
}
