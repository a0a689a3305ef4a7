/*
 * Declares how a timeline item may be stretched: overwrite what lies in the new range, shift
 * content to make room, or grow into existing gaps. A separate option chooses whether a duration
 * is set or a gap is filled.
 */
using System.Windows.Media.Animation;
using SelleVan.Editing.Interface;
using SelleVan.Utilities;

namespace SelleVan.Editing
{
    /// <summary>
    /// Indicate the type of stretch
    /// </summary>
    public enum StretchType
    {
        Unknown,
        /// <summary>
        /// Being filled new contents
        /// </summary>
        Overwrite,
        /// <summary>
        /// Occupied a new area
        /// </summary>
        Shift,
        /// <summary>
        /// To use the existing gaps to extend itself
        /// </summary>
        UseGap,
        /// <summary>
        /// Extended at its end, then placed again on its track with OverwriteWithShifting
        /// </summary>
        AfterwardOneSide,
        /// <summary>
        /// Extended at its end only
        /// </summary>
        AfterwardOneSideWithShifting,
        /// <summary>
        /// Extended at its end after the following items, and those after its linked item, are shifted
        /// </summary>
        BothSides
    };

    /// <summary>
    /// Unknown is zero, so an unset option is recognisable.
    /// </summary>
    public enum StretchOption
    {
        Unknown,
        SetDuration,
        AutoFillGap
    };
}
