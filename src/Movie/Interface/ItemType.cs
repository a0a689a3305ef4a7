/*
 * Eleven movie item kinds, from visual, source and media items to scene, placeholder and composite
 * items.
 */
namespace SelleVan.Movie.Interface
{
    public enum ItemType
    {
        VisualItem,
        SourceItem,
        EffectItem,
        TransitionItem,
        AudioItem,
        VideoItem,
        TextItem,
        ImageItem,
        SceneItem,
        PlaceholderItem,
        CompositeItem
    }
}
