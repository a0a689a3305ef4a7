using System;
using System.Collections.Generic;
using SelleVan.Assets.Interface;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// A picture-in-picture template, holding one configuration for each variant of the template.
    /// Its name and thumbnail are those of its first configuration.
    /// </summary>
    public class PictureInPictureAsset : Asset
    {
        private List<PictureInPictureConfig> _configurations = new List<PictureInPictureConfig>();

        public PictureInPictureAsset(string name)
            : base(name, MediaTypes.PictureInPictureTemplate)
        {
        }

        public override string Name
        {
            get
            {
                return _configurations.Count > 0 && !string.IsNullOrEmpty(_configurations[0].Name) ? _configurations[0].Name : base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        public override FrameSource ThumbnailSource
        {
            get
            {
                return _configurations.Count > 0 && _configurations[0].ThumbnailSource != null ? _configurations[0].ThumbnailSource : base.ThumbnailSource;
            }
            internal set
            {
                base.ThumbnailSource = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the template is licensed for use.
        /// </summary>
        public bool CanUse { get; set; }

        /// <summary>
        /// Gets the guid of the template, that of its first configuration.
        /// </summary>
        public Guid Guid
        {
            get { return _configurations.Count > 0 ? _configurations[0].Guid : Guid.Empty; }
        }

        internal void AddNewConfig(PictureInPictureConfig config)
        {
            _configurations.Add(config);
        }
    }
}
