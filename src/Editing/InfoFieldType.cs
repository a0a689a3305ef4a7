/*
 * Info field kinds with fixed values, from TimelineDrag = 0 to EasymodeMusic = 3.
 */
namespace SelleVan.Editing
{
    public enum InfoFieldType
    {
        TimelineDrag = 0,
        TimelinePaste = 1,
        BackgroundRendering = 2,
        EasymodeMusic = 3
    }
}
