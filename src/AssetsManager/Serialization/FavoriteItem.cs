/*
 * Describes one favorite media entry, with its mark points and flags, and compares two such
 * entries by value.
 */
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;
using SelleVan.Common;
using System;
using System.ComponentModel;
using System.Windows.Threading;
using System.Xml.Serialization;
using Ellemex.Framework.SmmAppConfig;

namespace SelleVan.AssetsManager.Serialization
{
    public sealed class FavoriteItem
    {
        /// <summary>
        /// Static and fixed at 1.0, so it is shared by every item rather than stored per item.
        /// </summary>
        public static float Version { get { return 1.0f; } }
        public MediaTypes MediaType { get; set; }
        public FavoriteType CategoryType { get; set; }
        public string FilePath { get; set; }
        public string DisplayName { get; set; }
        public Int64 MarkIn { get; set; }
        public Int64 MarkOut { get; set; }        
        public Boolean IsGoodScene { get; set; }
        public Boolean IsSubClip { get; set; }
        /// <summary>
        /// Returns false unless both arguments are FavoriteItem instances, even when both are null.
        /// Otherwise it compares every instance property; FilePath and DisplayName are compared
        /// ordinally while ignoring case, so "C:\A.mp4" matches "c:\a.MP4".
        /// </summary>
        public static bool Equals(object objA, object objB)
        {
            FavoriteItem itemA = objA as FavoriteItem;
            FavoriteItem itemB = objB as FavoriteItem;
            if (itemA == null || itemB == null)
            {
                return false;
            }

            if (itemA.MediaType == itemB.MediaType && itemA.CategoryType == itemB.CategoryType && String.Compare(itemA.FilePath, itemB.FilePath, StringComparison.OrdinalIgnoreCase) == 0
                && String.Compare(itemA.DisplayName, itemB.DisplayName, StringComparison.OrdinalIgnoreCase) == 0 && itemA.MarkIn == itemB.MarkIn
                && itemA.MarkOut == itemB.MarkOut && itemA.IsGoodScene == itemB.IsGoodScene && itemA.IsSubClip == itemB.IsSubClip)
            {
                return true;
            }
            return false;
        }
    }
}
