using System;
using System.Collections.Generic;
using System.Linq;
using SelleVan.Assets;
using SelleVan.Assets.Interface;
using SelleVan.Editing;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// A picture-in-picture template, holding one configuration for each variant of the template.
    /// Its name and thumbnail are those of its first configuration; what it gives as an IPipAsset is
    /// from the configuration for the aspect ratio of the movie being edited, else from the first.
    /// </summary>
    public class PictureInPictureAsset : Asset, IPipAsset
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

        public string GroupName
        {
            get { return MovieConfig.Category; }
        }

        public string TemplatePath
        {
            get { return MovieConfig.TemplateUri.LocalPath; }
        }

        public VMDAspectRatio AspectRatio
        {
            get { return VMDAspectRatio.FromAspectRatio(MovieConfig.AspectRatio); }
        }

        public string DefaultBackground
        {
            get { return MovieConfig.DefaultBackground?.LocalPath; }
        }

        /// <summary>
        /// Gets the default duration, in seconds.
        /// </summary>
        public double DefaultDuration
        {
            get { return MovieConfig.DefaultDurationInSecond; }
        }

        /// <summary>
        /// Gets the minimum duration, in seconds.
        /// </summary>
        public double MinimumDuration
        {
            get { return MovieConfig.MinDurationInSecond; }
        }

        public string PreviewFile
        {
            get { return MovieConfig.PreviewVideoFile?.LocalPath; }
        }

        AssetType IAsset.AssetType
        {
            get { return (AssetType)MediaType; }
        }

        /// <summary>
        /// The template's thumbnail is its ThumbnailSource; the Thumbnail type holds nothing to give.
        /// </summary>
        Thumbnail IAsset.Thumbnail
        {
            get { return null; }
        }

        private PictureInPictureConfig MovieConfig
        {
            get
            {
                EditItem movie = EditingSolution.Manager.CurrentItem;
                return _configurations.FirstOrDefault(config => movie != null && VMDAspectRatio.FromAspectRatio(config.AspectRatio) == movie.Setting.AspectRatio) ?? _configurations[0];
            }
        }

        internal void AddNewConfig(PictureInPictureConfig config)
        {
            _configurations.Add(config);
        }
    }
}
