/*
 * Names twenty shape transition templates, from blurs and crossfade to slides, flips, spins and
 * numbered narrow and wide slide-down variants.
 */
namespace SelleVan.Editing.WlmmConv
{
    /// <summary>
    /// Members take the implicit values 0 through 19 in declaration order, for example
    /// SlideTransitionTemplate is 5, so inserting or reordering a member shifts any stored numeric
    /// value.
    /// </summary>
    public enum ShapeTransitionTemplates
    {
        BlurThroughBlackTransitionTemplate,
        BlurTransitionTemplate,
        CinematicBlurTransitionTemplate,
        CinematicFadeThroughGrayTransitionTemplate,
        CrossfadeTransitionTemplate,
        SlideTransitionTemplate,
        RollTransitionTemplate,
        FlipTransitionTemplate,
        PixelateTransitionTemplate,
        ShrinkInTransitionTemplate,
        SlideUpCenterTransitionTemplate,
        SpinTransitionTemplate,
        ContemporarySlideDownNarrow1TransitionTemplate,
        ContemporarySlideDownWide1TransitionTemplate,
        SlideDownGapTransitionTemplate,
        SlideDownTogetherTransitionTemplate,
        ContemporarySlideDownNarrow2TransitionTemplate,
        ContemporarySlideDownWide2TransitionTemplate,
        ContemporarySlideDownNarrow3TransitionTemplate,
        ContemporarySlideDownWide3TransitionTemplate
    }
}
