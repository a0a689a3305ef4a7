/*
 * Serialized audio asset that adds group name, artist, genre and album text to MediaFile.
 */
using SelleVan.Assets.Interface;

namespace SelleVan.AssetsManager.Serialization
{
    public class AudioFile : MediaFile
    {
        public string GroupName;
        public string Artist;
        public string Genre;
        public string Album;
    }
}
