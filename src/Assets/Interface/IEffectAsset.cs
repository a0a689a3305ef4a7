using System;
using System.Collections.Generic;

namespace SelleVan.Assets.Interface
{
    public interface IEffectAsset
    {
        /// <summary>
        /// Get asset library ID
        /// </summary>
        AssetId ID
        {
            get;
        }

        /// <summary>
        /// Get asset type
        /// </summary>
        AssetType Type
        {
            get;
        }

        /// <summary>
        /// Gets the guid
        /// </summary>
        Guid NeeGuid
        { get; }

        /// <summary>
        /// Get sub id of effect specified by App,
        /// In order to distinguish DefaultEffects.
        /// </summary>
        int SubId
        {
            get;
        }

        /// <summary>
        /// Get asset name
        /// </summary>
        string Name
        {
            get;
        }
        
        /// <summary>
        /// Get asset thumbnail source
        /// </summary>
        FrameSource ThumbnailSource
        {
            get;
        }

        /// <summary>
        /// Gets or sets whether this Asset is favorite or not.
        /// </summary>
        bool IsFavorite
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Get or set asset custom name
        /// </summary>
        string DraggingCustomName
        {
            get;
            set;
        }

        AudioFadeType AudioFadeType
        {
            get;
        }

        Dictionary<int, object> PropertySet
        {
            get;
        }

        bool IsEffectTemplate
        {
            get;
        }

        void AddCustomEffect(string name);
    }
}
