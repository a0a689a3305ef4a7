/*
 * Library categories numbered 0 to 13; unlike the AssetsManager CategoryType, media is split into
 * Video, Audio and Image, and there is no Unknown.
 */
namespace SelleVan.Assets.New
{
    /// <summary>
    /// Library category of an asset.
    /// </summary>
    public enum CategoryType
    {
        Video = 0,
        Audio = 1,
        Image = 2,
        Graphics = 3,
        Music = 4,
        VideoEffect = 5,
        AudioEffect = 6,
        Text = 7,
        Transition = 8,
        MovieWizardTemplate = 9,
        SampleFile = 10,
        GraphicObject = 11,
        PictureInPictureTemplate = 12,
        Background = 13
    }
}
