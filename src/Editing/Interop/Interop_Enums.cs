/*
 * Integer-backed enums for the playback graph and renderer; their numeric values are what crosses
 * the interop boundary, so reordering members with implicit values (NeFramePlacement,
 * NeResizeMethod) or renumbering explicit ones changes what is sent.
 */
using System;

namespace SelleVan.Editing.Interop
{
    [Flags]
    public enum NotifyFlags
    {
        None = 0,
        NoNotify = 1
    }

    public enum NeFramePlacement
    {
        NeFramePlacement_Letterbox,
        NeFramePlacement_Stretch,
        NeFramePlacement_PanAndScan
    }

    public enum NeResizeMethod
    {
        NeResizeMethod_Bilinear,
        NeResizeMethod_Bicubic,
        NeResizeMethod_Lanczos,
        NeResizeMethod_SimpleBilinear,
        NeResizeMethod_SimpleBicubic,
        NeResizeMethod_SimpleLanczos,
        NeResizeMethod_Superresolution
    }

    public enum InterleavingMode
    {
        None = 0,
        Capture = 1,
        Full = 2,
        NoneBuffered = 3
    }

    public enum KSPropertySupport
    {
        Get = 1,
        Set = 2
    }

    /// <summary>
    /// Follows the COM VARIANT_BOOL convention, where true is all bits set (-1) rather than 1; the
    /// IVideoWindow getters and setters use it.
    /// </summary>
    public enum OABool
    {
        False = 0,
        True = -1
    }

    public enum PinConnectedStatus
    {
        Unconnected = 0,
        Connected = 1
    }

    public enum PinDirection
    {
        Input = 0,
        Output = 1
    }

    [Flags]
    public enum RemFilterFlags
    {
        None = 0,
        LeaveConnected = 1
    }
}
