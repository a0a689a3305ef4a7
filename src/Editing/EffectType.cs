/*
 * Effect kinds with fixed values, from AnchorPoint = 0 to BasicEffect = 7.
 */
namespace SelleVan.Editing
{
    public enum EffectType
    {
        AnchorPoint = 0,
        Position = 1,
        Scale = 2,
        Rotation = 3,
        Opacity = 4,
        AudioLevel = 5,
        Custom = 6,
        BasicEffect = 7
    }
}
