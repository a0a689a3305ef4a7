/*
 * Abstract base for serialized assets, holding a name and a label whose declared default value is
 * Transparent.
 */
using System.ComponentModel;
using SelleVan.Assets.Interface;

namespace SelleVan.AssetsManager.Serialization
{
    public abstract class Asset
    {
        public string Name;

        [DefaultValue(LabelType.Transparent)]
        public LabelType Label2;
    }
}
