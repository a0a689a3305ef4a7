/*
 * Collects picture-in-picture assets from metadata callbacks. Each record starts with New, which
 * reuses the collected asset with the same Guid or adds a placeholder asset. New also opens a
 * fresh PictureInPictureConfig. SetMetadata fills only that config, and Done adds it to the asset.
 * So records that share a Guid gather several configs under one asset. Keys that arrive before New
 * are ignored.
 */
namespace SelleVan.AssetsManager
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    using SelleVan.Assets.Interface;
    using SelleVan.Common;

    internal class PipAssetCreator : AcmeMetadataSinkBase
    {
        public PipAssetCreator()
        {
            this.CategoryType = CategoryType.PictureInPictureTemplate;
        }

        #region IMetadataSink Members

        public override IList<Asset> AssetList
        {
            get { return this._assetList; }
        }

        public override void SetMetadata(string identify, object value)
        { 
            // Both fields are null until New has run, so any metadata before then is dropped.
            if (this._currentAsset == null || this._config == null)
            {
                return;
            }

            if (IdentifyMatch(identify, "Category"))
            {
                var categoryNberId = Convert.ToString(value, CultureInfo.CurrentCulture);
                this._config.Category = categoryNberId;
            }
            else if (IdentifyMatch(identify, "AspectRatio"))
            {
                // Unlike the movie themes, the enum is stored as is rather than turned into a
                // numeric ratio; a value that is not a boxed AspectRatio throws
                // InvalidCastException.
                var aspectRatio = (AspectRatio) value;
                this._config.AspectRatio = aspectRatio;
            }
            else if (IdentifyMatch(identify, "AbsolutePath"))
            {
                // The Uri(string) constructor throws UriFormatException for relative or malformed
                // text, so the path must be absolute; the same applies to DefaultBackground and
                // PreviewVideoFile.
                this._config.TemplateUri = new Uri(Convert.ToString(value, CultureInfo.CurrentCulture));
            }
            else if (IdentifyMatch(identify, "Name"))
            {
                this._config.Name = Convert.ToString(value, CultureInfo.CurrentCulture);
            }
            else if (IdentifyMatch(identify, "DefaultBackground"))
            {
                this._config.DefaultBackground = new Uri(Convert.ToString(value, CultureInfo.CurrentCulture));
            }
            else if (IdentifyMatch(identify, "ThumbnailFile"))
            {
                var thumbnailFile = Convert.ToString(value, CultureInfo.CurrentCulture);
                this._config.ThumbnailSource = new FrameSource(thumbnailFile);
            }
            else if (IdentifyMatch(identify, "DefaultDuration"))
            {
                // Unboxing to double needs a boxed double; a boxed int or a string throws
                // InvalidCastException, and the same holds for MinimumDuration.
                this._config.DefaultDurationInSecond = (double) value;
            }
            else if (IdentifyMatch(identify, "MinimumDuration"))
            {
                this._config.MinDurationInSecond = (double) value;
            }
            else if (IdentifyMatch(identify, "PreviewVideoFile"))
            {
                this._config.PreviewVideoFile = new Uri(Convert.ToString(value, CultureInfo.CurrentCulture));
            }
        }

        public override void New(Guid guid)
        {
            this._currentAsset = this.GetExistingAsset(guid);
            if (this._currentAsset == null)
            {
                // The placeholder is named "Dummy" and never renamed here, because the Name key
                // goes to the config and not to the asset.
                this._currentAsset = new PictureInPictureAsset("Dummy");
                this._assetList.Add(this._currentAsset);
            }
            this._config = new PictureInPictureConfig();
            this._config.Guid = guid;
        }

        public override void SetEnabled(bool enabled)
        {
            if (this._currentAsset != null)
            {
                this._currentAsset.CanUse = enabled;
            }
        }

        /// <summary>
        /// Always returns true, whether or not a config was added.
        /// </summary>
        public override bool Done()
        {
            this.SaveConfigToAsset();

            return true;
        }

        #endregion

        private void SaveConfigToAsset()
        {
            if (this._config != null && this._currentAsset != null)
            {
                this._currentAsset.AddNewConfig(this._config);
            }
        }

        /// <summary>
        /// Linear scan over the collected assets, which are matched by Guid.
        /// </summary>
        private PictureInPictureAsset GetExistingAsset(Guid guid)
        {
            foreach (var asset in this._assetList)
            {
                var pipAsset = asset as PictureInPictureAsset;
                if (pipAsset.Guid == guid)
                {
                    return pipAsset;
                }
            }
            return null;
        }

        private PictureInPictureAsset _currentAsset;
        private PictureInPictureConfig _config;
        private IList<Asset> _assetList = new List<Asset>();
    }
}
