/*
 * Zoom ratio change kinds: add, normal removal, removal by replacement, and modify.
 */
namespace SelleVan.Editing
{
    public enum ZoomRatioChangedType
    {
        Add,
        RemoveNormally,
        RemoveByReplace,
        Modify,
    }
}
