/*
 * Builds music assets from metadata records by looking each file up in MediaAssetManager and
 * editing a clone of the result. New clears the current asset, and the AbsolutePath key selects
 * it. The Name, Artist, Genre and Year keys only take effect once that lookup has found an asset.
 * Done appends the asset to the list, so AbsolutePath must come before the other keys in a record,
 * and a record with an unknown path adds nothing.
 */
namespace SelleVan.AssetsManager
{
    using System.Collections.Generic;
    using System.Globalization;

    using SelleVan.Assets.Interface;

    internal class MusicAssetCreator : AcmeMetadataSinkBase
    {
        public MusicAssetCreator()
        {
            this.CategoryType = CategoryType.Music;
        }

        #region AcmeMetadataSinkBase Members

        public override IList<Asset> AssetList
        {
            get { return this._assetList; }
        }

        public override void SetMetadata(string identify, object value)
        {
            if (IdentifyMatch(identify, "AbsolutePath"))
            {
                var absolutePath = System.Convert.ToString(value, CultureInfo.CurrentCulture);
                // The as-cast leaves the current asset null when the path is unknown or maps to
                // something other than a MusicAsset.
                this._currentAsset = MediaAssetManager.Instant.TryGetMediaAsset(absolutePath) as MusicAsset;
                if (this._currentAsset != null)
                {
                    // The edits that follow apply to the object returned by Clone, not to the one
                    // returned by the manager.
                    this._currentAsset = this._currentAsset.Clone() as MusicAsset;
                }
            }
            else if (IdentifyMatch(identify, "Name"))
            {
                if (this._currentAsset != null)
                {
                    this._currentAsset.Name = System.Convert.ToString(value, CultureInfo.CurrentCulture);
                }
            }
            else if (IdentifyMatch(identify, "Artist"))
            {
                if (this._currentAsset != null)
                {
                    this._currentAsset.Artist = System.Convert.ToString(value, CultureInfo.CurrentCulture);
                }
            }
            else if (IdentifyMatch(identify, "Genre"))
            {
                if (this._currentAsset != null)
                {
                    this._currentAsset.Genre = System.Convert.ToString(value, CultureInfo.CurrentCulture);
                }
            }
            else if (IdentifyMatch(identify, "Year"))
            {
                if (this._currentAsset != null)
                {
                    this._currentAsset.Year = System.Convert.ToString(value, CultureInfo.CurrentCulture);
                }
            }
        }

        public override void New(System.Guid guid)
        {
            // Without this reset, keys from the next record would edit the previous record's
            // asset.
            this._currentAsset = null;
        }

        /// <summary>
        /// Adds the asset only if the path lookup succeeded, and always returns true.
        /// </summary>
        public override bool Done()
        {
            this.SaveCurrentAsset();

            return true;
        }

        /// <summary>
        /// Has no effect when called before a successful AbsolutePath lookup in the current record.
        /// </summary>
        public override void SetEnabled(bool enabled)
        {
            if (this._currentAsset != null)
            {
                this._currentAsset.CanUse = enabled;
            }
        }

        #endregion

        private void SaveCurrentAsset()
        {
            if (this._currentAsset != null)
            {
                this._assetList.Add(this._currentAsset);
            }
        }

        private System.Collections.Generic.IList<Asset> _assetList = new List<Asset>();
        private MusicAsset _currentAsset;
    }
}
