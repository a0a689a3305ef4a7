/*
 * Collects asset metadata during a walk to find one background image whose aspect ratio matches a
 * target. For each asset the walker is expected to call New, then SetMetadata per field, then
 * Done. New clears the per-asset fields, SetMetadata records aspect ratio, path and background
 * category, and Done returns false to stop the walk at the first full match. ImagePath reports
 * that match, or an empty string when the current fields do not match.
 */
using SelleVan.AssetsManager;
using SelleVan.Common;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SelleVan.Editing
{
    internal sealed class BackgroundImageFetcher : IAcmeMetadataSink
    {
        // only the asset the walk stopped at (a background of the target aspect ratio), not the last one visited
        public string ImagePath { get { return _isBackground && _aspectRatio == _targetAr ? _imagePath : string.Empty; } }

        #region IAcmeMetadataSink Members

        public void SetMetadata(string identify, object value)
        {
            // VariantKeys.AspectRatio
            if (IdentifyMatch(identify, VariantKeys.AspectRatio))
            {
                // The value is cast directly, so this field must carry an AspectRatio.
                _aspectRatio = (AspectRatio)value;
            }
            else if (IdentifyMatch(identify, "AbsolutePath"))
            {
                _imagePath = Convert.ToString(value, CultureInfo.InvariantCulture);

                // only accept image '031'
                if (!_imagePath.Contains("031"))
                {
                    // Paths lacking that substring are cleared, so such an asset can never satisfy
                    // Done.
                    _imagePath = string.Empty;
                }
            }
            // make sure the asset that is 'Background' catagory.
            else if (IdentifyMatch(identify, "GraphicObjectType") &&
                        IdentifyMatch(Convert.ToString(value, CultureInfo.InvariantCulture), "Backgrounds"))
            {
                _isBackground = true;
            }
        }

        public void New(Guid guid)
        {
            _aspectRatio = default(AspectRatio);
            _imagePath = null;
            _isBackground = false;
        }

        /// <summary>
        /// Returning true continues the walk; false stops it and leaves the matching fields in
        /// place for ImagePath.
        /// </summary>
        public bool Done()
        {
            if (_isBackground && _aspectRatio == _targetAr && !string.IsNullOrEmpty(_imagePath))
            {
                // stop walk
                return false;
            }

            return true;
        }

        public void SetEnabled(bool enabled)
        {
        }

        /// <summary>
        /// Not used here, could be left 'not implemented'.
        /// </summary>
        public IList<Asset> AssetList 
        {
            // Throws on any read.
            get { throw new InvalidOperationException("Don't bother me!"); }
        }

        public SelleVan.AssetsManager.CategoryType CategoryType
        {
            // Fixed values; setters discard whatever is assigned.
            get { return SelleVan.AssetsManager.CategoryType.GraphicObject; }
            set { }
        }

        public MediaTypes MediaType
        {
            get { return MediaTypes.Image; }
            set { }
        }

        public AssetFormat Format { get; set; }
        #endregion

        /// <remarks>
        /// The aspect ratio is 'discrete', not'continuous'. Take care!
        /// </remarks>
        public BackgroundImageFetcher(double targetAspectRatio)
        {
            // Targets are discrete: a ratio below 1.4, such as 1.33, maps to 4:3, and anything
            // else, such as 1.78, maps to 16:9.
            if (targetAspectRatio < 1.4)
            {
                _targetAr = AspectRatio._4x3;
            }
            else
            {
                _targetAr = AspectRatio._16x9;
            }
        }

        #region Helper Methods

        private static bool IdentifyMatch(string a, string b)
        {
            // Ordinal and case-insensitive; two nulls compare equal.
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase) == 0;
        }

        #endregion

        #region Private States


        // pick the first one
        private string _imagePath;

        private AspectRatio _aspectRatio;
        private AspectRatio _targetAr;
        private bool _isBackground;
        #endregion
    }
}
