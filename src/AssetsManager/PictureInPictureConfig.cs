using System;
using System.Windows;

using SelleVan.Assets.Interface;
using SelleVan.Common;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Configuration used to configure picture in picture.
    /// </summary>
    internal class PictureInPictureConfig
    {
        /// <summary>
        /// The Effect template URI.
        /// </summary>
        public Uri TemplateUri
        {
            get;
            set;
        }

        /// <summary>
        /// Effect asset's name.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// The guid used to indentify PiP effects.
        /// </summary>
        public Guid Guid
        {
            get;
            set;
        }

        /// <summary>
        /// Localization file to be used for the Effect.
        /// </summary>
        public string LocalizationFile
        {
            get;
            set;
        }

        /// <summary>
        /// Thumbnail source for the pip effect
        /// </summary>
        public FrameSource ThumbnailSource
        {
            get;
            set;            
        }

        /// <summary>
        /// Preview video file for the pip effect
        /// </summary>
        public Uri PreviewVideoFile
        {
            get;
            set;            
        }

        /// <summary>
        /// Default background file for the pip effect
        /// </summary>
        public Uri DefaultBackground
        {
            get;
            set;
        }

        /// <summary>
        /// Default duration for the pip effect
        /// </summary>
        public double DefaultDurationInSecond
        {
            get;
            set;            
        }

        /// <summary>
        /// Minimal Duration for the pip effect
        /// </summary>
        public double MinDurationInSecond
        {
            get;
            set;
        }

        /// <summary>
        /// Aspect ratio for the pip effect
        /// </summary>
        public AspectRatio AspectRatio
        {
            get; 
            set;
        }

        /// <summary>
        /// Category for the pip effect
        /// </summary>
        public string Category
        {
            get;
            set;
        }

        internal PictureInPictureConfig()
        {
        }

        internal PictureInPictureConfig(PictureInPictureConfig pipConfig)
        {
            TemplateUri = pipConfig.TemplateUri;
            Name = pipConfig.Name;
            Guid = pipConfig.Guid;
            Category = pipConfig.Category;
            LocalizationFile = pipConfig.LocalizationFile;
            ThumbnailSource = pipConfig.ThumbnailSource;
            PreviewVideoFile = pipConfig.PreviewVideoFile;
            DefaultBackground = pipConfig.DefaultBackground;
            DefaultDurationInSecond = pipConfig.DefaultDurationInSecond;
            MinDurationInSecond = pipConfig.MinDurationInSecond;
            AspectRatio = pipConfig.AspectRatio;
        }
    }
}
