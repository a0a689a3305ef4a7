/*
 * Collects movie theme assets from a sequence of metadata callbacks. Each record starts with New,
 * which either reuses the collected asset with the same Guid or adds a placeholder asset, and
 * which always opens a fresh MovieThemeConfig. SetMetadata then fills fields on the asset or on
 * the config, and Done attaches the config to the asset. Several records with one Guid therefore
 * add several configurations to one asset. SetMetadata ignores everything until New has run, and
 * it also ignores the rest of a record after an unrecognized aspect ratio.
 */
namespace SelleVan.AssetsManager
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    using SelleVan.Assets.Interface;
    using SelleVan.Common;

    internal class MovieThemesCreator : AcmeMetadataSinkBase
    {
        public MovieThemesCreator()
        {
            this.CategoryType = CategoryType.MovieWizardTemplate;
        }

        #region AcmeMetadataSinkBase Members

        public override IList<Asset> AssetList
        {
            get { return this._assetList; }
        }

        /// <summary>
        /// Keys are matched one at a time through IdentifyMatch, and the first matching key wins;
        /// unknown keys are ignored. String and number keys go through Convert, but the aspect
        /// ratio and performance values are unboxed directly, so a value of another type throws
        /// InvalidCastException.
        /// </summary>
        public override void SetMetadata(string identify, object value)
        {
            if (this._currentAsset == null || this._config == null)
            {
                return;
            }

            if (IdentifyMatch(identify, "Category"))
            {
                this._currentAsset.Category = Convert.ToString(value, CultureInfo.CurrentCulture);
            }
            else if (IdentifyMatch(identify, "Author"))
            {
                this._currentAsset.Author = Convert.ToString(value, CultureInfo.CurrentCulture);
            }
            else if (IdentifyMatch(identify, VariantKeys.AspectRatio))
            {
                switch ((AspectRatio) value)
                {
                    case AspectRatio.FormatTo4x3:
                        // The ratio is stored as width divided by height, so 4/3d is about 1.333
                        // and 16/9d is about 1.778.
                        this._config.AspectRatio = 4/3d;
                        break;

                    case AspectRatio.FormatTo16x9:
                        this._config.AspectRatio = 16/9d;
                        break;

                    case AspectRatio.FormatTo9x16:
                        // 9/16 gives 0.5625, below 1, and this is the only case that also marks
                        // the asset as portrait.
                        this._config.AspectRatio = 9/16d;
                        this._currentAsset.IsPortrait = true;
                        break;

                    default:
                        // Dropping the config makes later calls in this record return early and
                        // makes Done add nothing, while the asset stays in the list.
                        this._config = null;
                        break;
                }
            }
            else if (IdentifyMatch(identify, VariantKeys.Performance))
            {
                // Any quality other than High counts as non-HD.
                if ((PerformanceQuality) value == PerformanceQuality.High)
                {
                    this._config.IsHd = true;
                }
                else
                {
                    this._config.IsHd = false;
                }
            }
            else if (IdentifyMatch(identify, "DefaultAuthoringMenu"))
            {
                this._config.DefaultAuthoringMenu = Convert.ToString(value, CultureInfo.CurrentCulture);
            }
            else if (IdentifyMatch(identify, "AbsolutePath"))
            {
                this._config.TemplateFile = Convert.ToString(value, CultureInfo.CurrentCulture);
            }
            else if (IdentifyMatch(identify, "Name"))
            {
                this._currentAsset.Name = Convert.ToString(value, CultureInfo.CurrentCulture);
            }
            else if (IdentifyMatch(identify, "Lable"))
            {
                this._config.Label = Convert.ToString(value, CultureInfo.CurrentCulture);
            }
            else if (IdentifyMatch(identify, "ThumbnailFile"))
            {
                var thumbnailFile = Convert.ToString(value, CultureInfo.CurrentCulture);
                this._config.Thumbnail = new FrameSource(thumbnailFile);
            }
            else if (IdentifyMatch(identify, "PackageAffiliation"))
            {
                var packageID = Convert.ToInt32(value, CultureInfo.CurrentCulture);
                this._currentAsset.PackageAffiliation = packageID;
            }
            else if (IdentifyMatch(identify, "SortPriority"))
            {
                var sortPriority = Convert.ToDouble(value, CultureInfo.CurrentCulture);
                this._currentAsset.SortPriority = sortPriority;
            }
        }

        public override void New(Guid guid)
        {
            this._currentAsset = this.GetExistingAsset(guid);
            if (this._currentAsset == null)
            {
                // The placeholder keeps the name "Dummy" until a Name key arrives, and it is
                // listed at once even if Done is never called.
                this._currentAsset = new MovieThemeAsset("Dummy");
                this._assetList.Add(this._currentAsset);
            }
            this._config = new MovieThemeConfig();
            this._config.Guid = guid;
        }

        /// <summary>
        /// Always reports success, even when SaveConfigToAsset added nothing.
        /// </summary>
        public override bool Done()
        {
            this.SaveConfigToAsset();

            return true;
        }

        public override void SetEnabled(bool enabled)
        {
            if (this._currentAsset != null)
            {
                this._currentAsset.CanUse = enabled;
            }
        }

        #endregion

        private void SaveConfigToAsset()
        {
            if (this._config != null && this._currentAsset != null)
            {
                this._currentAsset.AddConfiguration(this._config);
            }
        }

        /// <summary>
        /// Linear scan over everything collected so far, so lookups grow with the number of assets.
        /// </summary>
        private MovieThemeAsset GetExistingAsset(Guid guid)
        {
            foreach (var asset in this._assetList)
            {
                var themeAsset = asset as MovieThemeAsset;
                if (themeAsset.Guid == guid)
                {
                    return themeAsset;
                }
            }
            return null;
        }

        /// <summary>
        /// Shared by New, SetMetadata and Done for the record in progress; both fields are null
        /// before the first New.
        /// </summary>
        private MovieThemeAsset _currentAsset;
        private MovieThemeConfig _config;
        private IList<Asset> _assetList = new List<Asset>();
    }
}
