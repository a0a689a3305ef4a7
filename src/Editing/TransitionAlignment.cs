/*
 * Flags enum that places a transition at a cut's start, center or end, with Custom as zero.
 */
using System;

namespace SelleVan.Editing
{
    [Flags]
    public enum TransitionAlignment
    {
        Custom = 0x00000000,
        CutStart = 0x00000001,
        CutCenter = 0x00000002,
        CutEnd = 0x00000004,
    }
}
