
/*
 * Favorite kinds; Unknown is -1 and the rest count up from Video = 0 to Backgrounds = 7.
 */
namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Favorite type
    /// </summary>
    public enum FavoriteType
    {
        Unknown = -1,

        Video = 0,

        Audio,

        Picture,

        Effect,

        Text,

        Transition,

        ClipArt,

        Backgrounds,
    }
}
