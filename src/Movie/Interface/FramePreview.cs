/*
 * Enumerates a frame preview layout and the phases of timeline edit gestures: adding by drag,
 * trim, roll, slip and cut. Each gesture set runs start, over and end, except cut, which has only
 * over and end, so code handling cut cannot wait for a start phase. Every value is implicit from
 * zero, so inserting or reordering members changes the numbers that callers compare.
 */
using System;

namespace SelleVan.Movie.Interface
{
    #region FramePreviewType

    /// <summary>
    /// frame preview type.
    /// </summary>
    public enum FramePreviewType
    {
        /// <summary>
        /// Single, LeftSide and RightSide are 0, 1 and 2; no member stands for an unset preview.
        /// </summary>
        Single, LeftSide, RightSide
    }

    #endregion

    #region ItemPreAddEventArgs

    /// <summary>
    /// Event action
    /// </summary>
    public enum ItemPreAddAction
    {
        /// <summary>
        /// Drag start
        /// </summary>
        DragStart,
        /// <summary>
        /// Drag over
        /// </summary>
        DragOver,
        /// <summary>
        /// Drag end
        /// </summary>
        DragEnd
    }

    #endregion

    #region ItemPreTrimEventArgs

    /// <summary>
    /// Trim action.
    /// </summary>
    public enum ItemPreTrimAction
    {
        /// <summary>
        /// Trim start
        /// </summary>
        TrimStart,
        /// <summary>
        /// Trim over
        /// </summary>
        TrimOver,
        /// <summary>
        /// Trim end
        /// </summary>
        TrimEnd
    }

    #endregion

    #region ItemPreRollEventArgs

    /// <summary>
    /// Roll action
    /// </summary>
    public enum ItemPreRollAction
    {
        /// <summary>
        /// roll start.
        /// </summary>
        RollStart,
        /// <summary>
        /// roll over.
        /// </summary>
        RollOver,
        /// <summary>
        /// roll end.
        /// </summary>
        RollEnd
    }

    #endregion

    #region ItemPreSlipEventArgs

    /// <summary>
    /// Slip action.
    /// </summary>
    public enum ItemPreSlipAction
    {
        /// <summary>
        /// Slip start.
        /// </summary>
        SlipStart,
        /// <summary>
        /// Slip over.
        /// </summary>
        SlipOver,
        /// <summary>
        /// Slip end.
        /// </summary>
        SlipEnd
    }

    #endregion

    #region ItemPreCutEventArgs

    /// <summary>
    /// Cut action.
    /// </summary>
    public enum ItemPreCutAction
    {
        /// <summary>
        /// Cut over.
        /// </summary>
        CutOver,
        /// <summary>
        /// Cut end.
        /// </summary>
        CutEnd,
    }

    #endregion
}
