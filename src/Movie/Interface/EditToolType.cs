/*
 * Flags enum over uint with one bit per edit tool: the standard tool, four selection tools, cut,
 * roll and slip. Unknown is zero.
 */
using System;

namespace SelleVan.Movie.Interface
{
    [Flags]
    public enum EditToolType : uint
    {
        Unknown = 0x00000000,
        Standard = 0x00000001,
        SelectRect = 0x00000002,
        SelectLR = 0x00000004,
        SelectLeft = 0x00000008,
        SelectRight = 0x00000010,
        Cut = 0x00000020,
        Roll = 0x00000040,
        Slip = 0x00000080
    }
}
