/*
 * Serializable base of AudioItem and VideoItem, holding a file path and a zoom ratio.
 */
using System.ComponentModel;

namespace SelleVan.Editing.Serialization
{
    public abstract class AVFileItem : SourceItem
    {
        public string FullPath;

        [DefaultValue(1d)]
        public double ZoomRatio = 1;
    }
}
