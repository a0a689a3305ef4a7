using SelleVan.Movie.Clip.Trim;
using NeeLib = NEE;
using SelleVan.Movie.Audio;
using SelleVan.Utilities;
using SelleVan.Movie.Transition;
using AbtLib = SelleVan.Editing.AbT;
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
