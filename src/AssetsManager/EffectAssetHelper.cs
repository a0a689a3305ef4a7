using System;
using System.Collections.Generic;
using SelleVan.Assets.Interface;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// The library's view (IEffectAsset) of an effect asset, behind its AssetId.
    /// </summary>
    public sealed class EffectAssetHelper : IEffectAsset
    {
        /// <summary>
        /// Gets or sets the effect asset answered for.
        /// </summary>
        public EffectAsset EffectAsset { get; set; }

        public AssetId ID
        {
            get { return EffectAsset.AssetID; }
        }

        public AssetType Type
        {
            get { return (AssetType)EffectAsset.MediaType; }
        }

        public Guid NeeGuid
        {
            get { return EffectAsset.ID; }
        }

        public int SubId
        {
            get
            {
                SpecialEffect specialEffect = EffectAsset as SpecialEffect;
                return specialEffect != null ? specialEffect.SubId : -1;
            }
        }

        public string Name
        {
            get { return EffectAsset.Name; }
        }

        public FrameSource ThumbnailSource
        {
            get { return EffectAsset.ThumbnailSource; }
        }

        public bool IsFavorite
        {
            get { return EffectAsset.IsFavorite; }
            set { EffectAsset.IsFavorite = value; }
        }

        /// <summary>
        /// Gets or sets the name of the custom effect being dragged from the library.
        /// </summary>
        public string DraggingCustomName { get; set; }

        public AudioFadeType AudioFadeType
        {
            get { return SpecialEffect.GetAudioFadeType(EffectAsset as SpecialEffect); }
        }

        public Dictionary<int, object> PropertySet
        {
            get
            {
                SpecialEffect specialEffect = EffectAsset as SpecialEffect;
                return specialEffect != null ? specialEffect.PropertySet : null;
            }
        }

        public bool IsEffectTemplate
        {
            get { return EffectAsset.IsEffectTemplate; }
        }

        /// <summary>
        /// Adds a custom effect of the given name based on this effect to the "my" groups.
        /// </summary>
        public void AddCustomEffect(string name)
        {
            EffectAsset rootEffect = EffectAsset.RootEffect ?? EffectAsset;
            EffectAsset customEffect = new EffectAsset(rootEffect);
            customEffect.RootEffect = rootEffect;
            customEffect.Name = name;
            customEffect.IsCustom = true;
        }
    }
}
