using System;

namespace SelleVan.Editing
{
    /// <summary>
    /// Simple enum for interpolating in timeline keyframe animation
    /// </summary>
    [Flags]
    public enum InterpolateMethod
    {
        None = 0,
        Jump = 1,
        Linear = 2,
        Bezier = 4
    }
}
