/*
 * Builds and serves an in-memory index from each AssetFormat to a list of graphic assets kept in
 * name order. BuildGraphicObjectLibrary clears the index and reads the assets of the first group
 * of the GraphicObject category. It maps each asset's aspect ratio to a set of formats through
 * GetSuitableFormats and inserts the asset into each of those lists via AddToLibrary. Assets whose
 * ratio maps to no formats go into every format except Unsupported. GetGraphicObjects only reads
 * the index and returns null for a format that received no assets, so it is meaningful only after
 * a build.
 */
namespace SelleVan.AssetsManager
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using SelleVan.Common;

    public class GraphicObjectProvider
    {
        /// <summary>
        /// Each list stays in ascending, case-insensitive name order because AddToLibrary is the
        /// only place entries are added.
        /// </summary>
        private Dictionary<AssetFormat, IList<GraphicsAsset>> graphicObjects = new Dictionary<AssetFormat, IList<GraphicsAsset>>();

        public GraphicObjectProvider()
        {
        }

        /// <summary>
        /// Hands back the stored list itself, and null rather than an empty list when no asset was
        /// filed under the format.
        /// </summary>
        public IList<GraphicsAsset> GetGraphicObjects(AssetFormat format)
        {
            IList<GraphicsAsset> list = null;
            if (graphicObjects.TryGetValue(format, out list))
            {
                return list;
            }

            return null;
        }

        public void BuildGraphicObjectLibrary()
        {
            // Clearing first makes a second build replace the index instead of appending
            // duplicates; lists returned earlier are not touched because new lists are created
            // afterwards.
            graphicObjects.Clear();

            // Only the assets of group 0 are indexed; any other groups in the category are
            // ignored.
            var assets = CategoryManager.Instance.GetCategory(CategoryType.GraphicObject).Groups[0].Assets;

            // The explicit element type in foreach casts each item, so any element that is not a
            // GraphicsAsset throws InvalidCastException.
            foreach (GraphicsAsset gofa in assets)
            {
                IList<AssetFormat> formats = this.GetSuitableFormats(gofa.AspectRatio);

                if (formats != null && formats.Count > 0)
                {
                    foreach (var format in formats)
                    {
                        this.AddToLibrary(format, gofa);
                    }
                }
                else
                {
                    // Reached both for the Unsupported ratio, which yields null, and for any ratio
                    // without a case in GetSuitableFormats, which yields an empty list.
                    foreach (AssetFormat format in Enum.GetValues(typeof(AssetFormat)))
                    {
                        if (format != AssetFormat.Unsupported)
                        {
                            this.AddToLibrary(format, gofa);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for Unsupported, an empty list for any ratio without a case, and otherwise
        /// a fixed list; for example FormatTo16x9 gives six formats, so one asset is inserted into
        /// six lists.
        /// </summary>
        private IList<AssetFormat> GetSuitableFormats(AspectRatio aspectRatio)
        {
            if (aspectRatio == AspectRatio.Unsupported)
            {
                return null;
            }

            List<AssetFormat> suitableFormats = new List<AssetFormat>();

            switch (aspectRatio)
            {
                case AspectRatio.FormatTo4x3:
                    suitableFormats.Add(AssetFormat.Format16x9SD);
                    suitableFormats.Add(AssetFormat.Format16x9Full);
                    break;

                case AspectRatio.FormatTo16x9:
                    suitableFormats.Add(AssetFormat.Format16x9Big);
                    suitableFormats.Add(AssetFormat.Format4x3Big);
                    suitableFormats.Add(AssetFormat.Format16x9Double);
                    suitableFormats.Add(AssetFormat.Format16x9Small);
                    suitableFormats.Add(AssetFormat.Format16x9HD);
                    suitableFormats.Add(AssetFormat.Format16x9Wide);

                    break;
            }

            return suitableFormats;
        }

        /// <summary>
        /// Works on the name without its extension and tries FormatDetector in the order 4x3, 16x9,
        /// thumbnail; the first match with a non-empty display name decides the result. A 4x3 or
        /// 16x9 match returns true with formats from ConvertTo, a thumbnail match returns false
        /// with isThumb set, and a name that matches none returns true.
        /// </summary>
        private static bool IsGraphicObject(string fileName, out List<AssetFormat> formats, out string displayName, out bool isThumb)
        {
            formats = null;
            displayName = null;
            isThumb = false;

            //Parameter =-格式_名称_缩略图.* 格式_名称.*
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            string file = Path.GetFileNameWithoutExtension(fileName);
            if (FormatDetector.Is4X3(file, out displayName) && !string.IsNullOrEmpty(displayName))
            {
                AssetFormatFactor formatfactor = AssetFormatFactor.Format4x3;
                formats = ConvertTo(formatfactor);
                return true;
            }

            if (FormatDetector.Is16X9(file, out displayName) && !string.IsNullOrEmpty(displayName))
            {
                AssetFormatFactor formatfactor = AssetFormatFactor.Format16x9;
                formats = ConvertTo(formatfactor);

                return true;
            }

            if (FormatDetector.IsThumb(file, out displayName) && !string.IsNullOrEmpty(displayName))
            {
                isThumb = true;
                return false;
            }
            // No detector matched with a non-empty display name, so the whole bare file name
            // becomes the display name and formats stays null.
            displayName = file;
            return true;
        }

        private void AddToLibrary(AssetFormat format, GraphicsAsset asset)
        {
            IList<GraphicsAsset> list = GetGraphicObjects(format);
            if (list == null)
            {
                list = new List<GraphicsAsset>();
                graphicObjects.Add(format, list);
            }

            //sort by name
            int index = 0;
            // Linear insertion: the scan stops at the first entry that sorts after the new name,
            // so equal names land after the existing ones; inserting "beta" into [Alpha, Delta]
            // stops at index 1.
            for (; index < list.Count; index++)
            {
                if (String.Compare(asset.Name,list[index].Name,StringComparison.OrdinalIgnoreCase) < 0)
                    break;
            }
            list.Insert(index, asset);
        }

        /// <summary>
        /// The mask test returns null when factors shares no bits with Format16x9; otherwise only
        /// an exact Format16x9 or Format4x3 value fills the list, and any other combination returns
        /// an empty list.
        /// </summary>
        private static List<AssetFormat> ConvertTo(AssetFormatFactor factors)
        {
            if ((factors & AssetFormatFactor.Format16x9) <= 0)
            {
                return null;
            }

            List<AssetFormat> suitableFormat = new List<AssetFormat>();
            switch (factors)
            {
                case AssetFormatFactor.Format16x9:
                    suitableFormat.Add(AssetFormat.Format4x3Big);
                    suitableFormat.Add(AssetFormat.Format16x9Small);
                    suitableFormat.Add(AssetFormat.Format16x9Big);
                    suitableFormat.Add(AssetFormat.Format16x9Double);
                    break;

                case AssetFormatFactor.Format4x3:
                    suitableFormat.Add(AssetFormat.Format16x9SD);
                    suitableFormat.Add(AssetFormat.Format16x9Full);
                    break;

                default:
                    break;
            }

            return suitableFormat;
        }
    }
}
