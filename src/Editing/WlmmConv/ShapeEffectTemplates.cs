/*
 * Three shape effect templates: horizontal mirror, vertical mirror and a 360-degree spin.
 */
namespace SelleVan.Editing.WlmmConv
{
    public enum ShapeEffectTemplates
    {
        MirrorHorizontalEffectTemplate,
        MirrorVerticalEffectTemplate,
        Spin360EffectTemplate
    }
}
