/*
 * Transition kinds: unset, fade in, fade out and cross.
 */
namespace SelleVan.Editing
{
    public enum TransitionType
    {
        UnSet, 
        FadeIn,
        FadeOut,
        Cross,
    }
}
