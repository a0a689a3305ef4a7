/*
 * Names the single audio effect template, an audio fade.
 */
namespace SelleVan.Editing.WlmmConv
{
    public enum AudioEffectTemplates
    {
        AudioFadeEffectTemplate
    }
}
