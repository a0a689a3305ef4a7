/*
 * Lists item interaction steps grouped by gesture: drag, cut, slip, roll and trim. Each gesture
 * ends in an End step, and double-click stands alone.
 */
using NeeLib = NEE;
using SelleVan.Utilities;
using SelleVan.Common;

namespace SelleVan.Movie.Interface
{
    public enum ItemAction
    {
        DragStart,
        DragOver,
        DragEnd,

        CutOver,
        CutEnd,

        SlipOver,
        SlipEnd,

        RollLeftOver,
        RollRightOver,
        RollEnd,

        TrimStart,
        TrimOver,
        TrimEnd,

        DoubleClick
    }
}
