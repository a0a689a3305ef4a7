/*
 * Exposes one list of music assets that starts empty. The getter hands out that same list, so
 * callers fill it themselves.
 */
using System.Collections.Generic;
using SelleVan.AssetsManager;
using SelleVan.Common;

namespace SelleVan.Assets
{
    class SampleMusicProvider
    {
        public IList<Asset> MusicList
        {
            get
            {
                return this._musicList;
            }
        }

        private IList<Asset> _musicList = new List<Asset>();
    }
}
