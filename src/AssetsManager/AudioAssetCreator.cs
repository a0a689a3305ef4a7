/*
 * Builds sample audio assets from a series of metadata calls. New clears the working asset. An
 * AbsolutePath entry looks up the audio file known to MediaAssetManager and works on the object
 * from its Clone(). The Name, Artist, Genre and Category entries and SetEnabled then fill that
 * object, and Done appends it to AssetList marked as a sample file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SelleVan.Common;

namespace SelleVan.AssetsManager
{
    class AudioAssetCreator : AcmeMetadataSinkBase
    {
        public AudioAssetCreator()
        {
            CategoryType = CategoryType.Music;
        }

        public override IList<Asset> AssetList
        {
            get { return _assetList; }
        }

        /// <summary>
        /// Values are kept only once AbsolutePath has produced an asset. After New, any Name,
        /// Artist, Genre or Category that arrives before AbsolutePath is dropped, and so is every
        /// value when the path does not resolve to an AudioFile.
        /// </summary>
        public override void SetMetadata(string identify, object value)
        {
            if (IdentifyMatch(identify, "AbsolutePath"))
            {
                string file = Convert.ToString(value, CultureInfo.CurrentCulture);
                // The as-cast gives null both for an unknown path and for an asset that is not an
                // AudioFile, which turns every later setter, SetEnabled and Done into a no-op.
                _currentAsset = MediaAssetManager.Instant.TryGetMediaAsset(file) as AudioFile;

                if (_currentAsset != null)
                {
                    _currentAsset = _currentAsset.Clone() as AudioFile;
                }
            }
            else if (IdentifyMatch(identify, "Name"))
            {
                if (_currentAsset != null)
                {
                    _currentAsset.Name = Convert.ToString(value, CultureInfo.CurrentCulture);
                }
            }
            else if (IdentifyMatch(identify, "Artist"))
            {
                if (_currentAsset != null)
                {
                    _currentAsset.Artist = Convert.ToString(value, CultureInfo.CurrentCulture);
                }
            }
            else if (IdentifyMatch(identify, "Genre"))
            {
                if (_currentAsset != null)
                {
                    _currentAsset.Genre = Convert.ToString(value, CultureInfo.CurrentCulture);
                }
            }
            else if (IdentifyMatch(identify, "Category"))
            {
                if (_currentAsset != null)
                {
                    _currentAsset.GroupName = Convert.ToString(value, CultureInfo.CurrentCulture);
                }
            }
        }

        public override void New(Guid guid)
        {
            _currentAsset = null;
        }

        public override bool Done()
        {
            // Returns true whether or not an asset was added.
            SaveCurrentAsset();
            return true;
        }

        public override void SetEnabled(bool enabled)
        {
            if (_currentAsset != null)
            {
                _currentAsset.CanUse = enabled;
            }
        }

        private void SaveCurrentAsset()
        {
            if (_currentAsset != null)
            {
                _currentAsset.IsSampleFile = true;
                _assetList.Add(_currentAsset);
            }
        }

        private AudioFile _currentAsset;
        private IList<Asset> _assetList = new List<Asset>();
    }
}
