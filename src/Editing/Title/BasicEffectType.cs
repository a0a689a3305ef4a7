/*
 * Six basic effect properties: four transform values, then opacity and audio level.
 */
namespace SelleVan.Editing.Title
{
    public enum BasicEffectType
    {
        AnchorPoint,
        Position,
        Scale,
        Rotation,
        Opacity,
        AudioLevel,
    }
}
