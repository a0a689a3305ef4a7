/*
 * Managed counterparts of Win32 and DirectShow types used with native media filters. They include
 * a BITMAPINFO with its colour table and flag sets for pin flow control, rendering, file sinks and
 * graph reconnection. Others cover filter removal, media-sample properties, video fields and frame
 * types, device category definitions, buffer requests and pin property ids. Numeric values must
 * equal the native constants, since they cross interop unchanged. Packed values are read with the
 * mask members some enums provide.
 */
using System;
using System.Runtime.InteropServices;

namespace SelleVan.Editing.Interop
{
    public struct BitmapInfo
    {
        public BitmapInfoHeader bmiHeader;
        /// <summary>
        /// Marshalled inline as exactly 256 four-byte entries, 1,024 bytes after the header. The
        /// marshaler rejects an array whose length differs from SizeConst, so the field needs a new
        /// int[256].
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.U4, SizeConst = 256)]
        public int[] bmiColors;
    };

    [Flags]
    public enum AMPinFlowControl
    {
        None = 0,
        Block = 0x00000001,
    }

    [Flags]
    public enum AMRenderExFlags
    {
        None = 0,
        RenderToExistingRenderers = 0x00000001, // new in DX8.2, render only onto existing renders.
    }

    [Flags]
    public enum AMFileSinkFlags
    {
        None = 0,
        OverWrite = 0x00000001,
    }

    [Flags]
    public enum AMGraphConfigReconnect
    {
        None = 0x00000000,
        DirectConnect = 0x00000001, // use the filtergraph's ConnectDirect method
        CacheRemovedFilters = 0x00000002, // reinsert any removed transform filters on a reconnect
        UseOnlyCachedFilters = 0x00000004, // don't enumerate, reuse cached ones
    }

    [Flags]
    public enum AMFilterFlags
    {
        None = 0,
        Removable = 0x00000001,    // don't recognise as necessary in FilterGraphConfig
    }

    [Flags]
    public enum AMSamplePropertyFlags
    {
        SplicePoint = 0x01,      // Samples can be spliced at this
        // point.

        PreRoll = 0x02,      // This sample is a pre-roll from
        // the previous one.

        DataDiscontinuity = 0x04, // The data is discontinuous
        // at this point (ie. it didn't follow
        // on from the last buffer.

        TypeChanged = 0x08, // The type of the stream has
        // changed at this sample.

        TimeValid = 0x10, // The time stamps are valid.

        MediaTimeValid = 0x20, // The media times are valid

        TimeDiscontinuity = 0x40, // Time has been reset by source

        FlushOnPause = 0x80, // Set if a sample arrives that should be
        // discarded if a pause is requested

        StopValid = 0x100,// Set if the stop time is valid

        EndOfStream = 0x200,// Duplicates the "end of stream" notification

        /// <summary>
        /// Media and Control name stream kinds rather than bits. Control has the same value as
        /// SplicePoint, so one combined value cannot tell the two apart.
        /// </summary>
        Media = 0,
        Control = 1
    }

    [Flags]
    public enum AMVideoFlag
    {
        InterleavedFrame = 0x0000,
        Field1 = 0x0001,
        Field2 = 0x0002,
        /// <summary>
        /// Mask the low bits with FieldMask: 0 means an interleaved frame, 1 Field1 only, 2 Field2
        /// only.
        /// </summary>
        FieldMask = 0x0003,
        Field1First = 0x0004,
        Weave = 0x0008,


        /// <summary>
        /// IPBMask selects the frame type. For flags 0x0025, 0x0025 &amp; 0x0030 = 0x0020 gives a B
        /// sample, 0x0025 &amp; FieldMask = 1 gives Field1, and bit 0x04 marks Field1First.
        /// </summary>
        IPBMask = 0x0030,
        ISample = 0x0000,
        PSample = 0x0010,
        BSample = 0x0020,

        RepeatField = 0x0040
    }

    [Flags]
    public enum CDef
    {
        None = 0x0,
        ClassDefault = 0x1,   // lpszClassDefault is present
        BypassClassManager = 0x2,   // don't register with class manager
        ClassLegacy = 0x4,
        MeritAboveDoNotUse = 0x8,   // bMerit is high, don't use for normal win32 app
        DevmonCMGRDevice = 0x10,  // supports ICreateDevEnum
        DevmonDMO = 0x20,  // device monikers only
        DevmonPNPDevice = 0x40,  // supports IKsPropertySet
        DevmonFilter = 0x80,  // devmon but use IPropertyBag

        /// <summary>
        /// Covers exactly the four Devmon bits: 0x10 | 0x20 | 0x40 | 0x80 = 0xF0.
        /// </summary>
        DevmonSelectiveMask = 0xF0,
    }

    [Flags]
    public enum AMGBF
    {
        None =              0x00000000,
        PrevFrameSkipped =  0x00000001,
        NotAsyncPoint =     0x00000002,
        NoWait =            0x00000004,
        NoDDSurfaceLock =   0x00000008,
    }

    /// <summary>
    /// Property ids of the DirectShow pin property set, numbered from 0 as in the native
    /// AMPROPERTY_PIN enumeration.
    /// </summary>
    public enum AMPropertyPin
    {
        Category,
        Medium,
    }
}
