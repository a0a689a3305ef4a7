/*
 * Managed mirrors of the Video Mixing Renderer structures and flag sets, in a VMR9 family and an
 * older VMR family, for exchanging settings and frame data with the DirectShow renderer. The
 * structs use C#'s default sequential layout, so field order and field width define the native
 * layout, and reordering or retyping a field shifts every later field. The flag enums pair single
 * bits with Mask members that cover a whole group; ANDing a value with a mask isolates that group.
 * The two families often share member names but not always bit values, so a value from one set
 * should not be cast into the other.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace SelleVan.Editing.Interop
{
    public enum VMR9AspectRatioMode
    {
        None,
        LetterBox
    }

    [Flags]
    public enum VMR9RenderPrefs
    {
        /// <summary>
        /// Mask equals the only defined bit, so (prefs &amp; ~Mask) != 0 means bits outside the
        /// known set are present.
        /// </summary>
        None = 0,
        DoNotRenderBorder = 0x00000001,
        Mask = 0x00000001,
    }

    /// <summary>
    /// dwSize carries the struct's byte size: two 4-byte ints plus four 4-byte floats give 24.
    /// </summary>
    public struct VMR9ProcAmpControl
    {
        public int dwSize;
        /// <summary>
        /// Bits from VMR9ProcAmpControlFlags choose which of the four float fields are meant to be
        /// read or applied.
        /// </summary>
        public VMR9ProcAmpControlFlags dwFlags;
        public float Brightness;
        public float Contrast;
        public float Hue;
        public float Saturation;
    }

    [Flags]
    public enum VMR9ProcAmpControlFlags
    {
        None = 0x0,
        Brightness = 0x000000001,
        Contrast = 0x000000002,
        Hue = 0x000000004,
        Saturation = 0x000000008,
        /// <summary>
        /// Mask 0xF is the OR of all four property bits, 1 | 2 | 4 | 8.
        /// </summary>
        Mask = 0x00000000f,
    }

    /// <summary>
    /// dwProperty names a single property; the four floats then describe that property's range,
    /// default and step, again 24 bytes in total.
    /// </summary>
    public struct VMR9ProcAmpControlRange
    {
        public int dwSize;
        public VMR9ProcAmpControlFlags dwProperty;
        public float MinValue;
        public float MaxValue;
        public float DefaultValue;
        public float StepSize;
    }

    /// <summary>
    /// Bits fall into four groups, each with its own mask: decimation (0xF), filtering (0xFF0),
    /// render target (0xFF000) and dynamic (0xF00000); for example BiLinearFiltering |
    /// RenderTargetRGB is 0x1010, and ANDing it with FilteringMask leaves 0x10.
    /// </summary>
    [Flags]
    public enum VMR9MixerPrefs
    {
        None = 0,
        NoDecimation = 0x00000001,
        DecimateOutput = 0x00000002,
        ARAdjustXorY = 0x00000004,
        NonSquareMixing = 0x00000008,
        DecimateMask = 0x0000000F,
        BiLinearFiltering = 0x00000010,
        PointFiltering = 0x00000020,
        AnisotropicFiltering = 0x00000040,
        PyramidalQuadFiltering = 0x00000080,
        GaussianQuadFiltering = 0x00000100,
        /// <summary>
        /// Reserved bits 0x200 to 0x800 sit above GaussianQuadFiltering inside FilteringMask.
        /// </summary>
        FilteringReserved = 0x00000e00,
        FilteringMask = 0x00000ff0,
        RenderTargetRGB = 0x00001000,
        RenderTargetYUV = 0x00002000,
        RenderTargetReserved = 0x000fc000,
        RenderTargetMask = 0x000ff000,
        DynamicSwitchToBOB = 0x00100000,
        DynamicDecimateBy2 = 0x00200000,
        DynamicReserved = 0x00c00000,
        DynamicMask = 0x00f00000,
    }

    public enum VMR9SampleFormat
    {
        None = 0,
        Reserved = 1,
        ProgressiveFrame = 2,
        FieldInterleavedEvenFirst = 3,
        FieldInterleavedOddFirst = 4,
        FieldSingleEven = 5,
        FieldSingleOdd = 6,
    }

    /// <summary>
    /// The rate is a ratio; 30000 over 1001 gives about 29.97 frames per second.
    /// </summary>
    public struct VMR9Frequency
    {
        public int dwNumerator;
        public int dwDenominator;
    }

    [Flags]
    public enum VMR9SurfaceAllocationFlags
    {
        None = 0,
        ThreeDRenderTarget = 0x00000001,
        DXVATarget = 0x00000002,
        TextureSurface = 0x00000004,
        OffscreenSurface = 0x00000008,
        RGBDynamicSwitch = 0x00000010,
        UsageReserved = 0x000000E0,
        /// <summary>
        /// UsageMask 0xFF covers the five usage bits plus UsageReserved 0xE0.
        /// </summary>
        UsageMask = 0x000000FF,
    }

    /// <summary>
    /// Format and Pool are carried as plain ints; the two System.Drawing.Size fields each marshal
    /// as two 4-byte ints, width then height.
    /// </summary>
    public struct VMR9AllocationInfo
    {
        public VMR9SurfaceAllocationFlags dwFlags;
        public int dwWidth;
        public int dwHeight;
        public int Format;
        public int Pool;
        public int MinBuffers;
        public Size szAspectRatio;
        public Size szNativeSize;
    }

    [Flags]
    public enum VMR9Mode
    {
        None = 0,
        Windowed = 0x00000001,
        Windowless = 0x00000002,
        Renderless = 0x00000004,
        /// <summary>
        /// Mask 7 is Windowed | Windowless | Renderless.
        /// </summary>
        Mask = 0x00000007,
    }

    /// <summary>
    /// The dwFlags bits hDC, EntireDDS, SrcRect, SrcColorKey and FilterMode correspond to the hdc
    /// or pDDS source and to the rSrc, clrSrcKey and dwFilterMode fields.
    /// </summary>
    public struct VMR9AlphaBitmap
    {
        public VMR9AlphaBitmapFlags dwFlags;
        public IntPtr hdc;
        public IntPtr pDDS;
        public DsRect rSrc;
        public NormalizedRect rDest;
        public float fAlpha;
        public int clrSrcKey;
        /// <summary>
        /// Typed with the older VMRMixerPrefs set; its filtering bits 0x10 and 0x20 have the same
        /// values in VMR9MixerPrefs.
        /// </summary>
        public VMRMixerPrefs dwFilterMode;
    }

    [Flags]
    public enum VMR9AlphaBitmapFlags
    {
        None = 0,
        Disable = 0x00000001,
        hDC = 0x00000002,
        EntireDDS = 0x00000004,
        SrcColorKey = 0x00000008,
        SrcRect = 0x00000010,
        FilterMode = 0x00000020,
    }

    [Flags]
    public enum VMR9DeinterlaceTech
    {
        /// <summary>
        /// Unknown is 0, so test for it with equality: Enum.HasFlag(Unknown) returns true for every
        /// value.
        /// </summary>
        Unknown = 0x00,
        BOBLineReplicate = 0x01,
        BOBVerticalStretch = 0x02,
        MedianFiltering = 0x04,
        EdgeFiltering = 0x10,
        FieldAdaptive = 0x20,
        PixelAdaptive = 0x40,
        MotionVectorSteered = 0x80
    }

    [Flags]
    public enum VMR9DeinterlacePrefs
    {
        None = 0x00,
        NextBest = 0x01,
        BOB = 0x02,
        Weave = 0x04,
        /// <summary>
        /// Mask 7 is NextBest | BOB | Weave.
        /// </summary>
        Mask = 0x07,
    }

    /// <summary>
    /// Five 4-byte fields, so dwSize is 20.
    /// </summary>
    public struct VMR9DeinterlaceCaps
    {
        public int dwSize;
        public int dwNumPreviousOutputFrames;
        public int dwNumForwardRefSamples;
        public int dwNumBackwardRefSamples;
        public VMR9DeinterlaceTech DeinterlaceTechnology;
    }

    [Flags]
    public enum VMR9PresentationFlags
    {
        None = 0x00,
        SyncPoint = 0x00000001,
        Preroll = 0x00000002,
        Discontinuity = 0x00000004,
        /// <summary>
        /// TimeValid marks that rtStart and rtEnd in VMR9PresentationInfo carry meaning, and
        /// SrcDstRectsValid does the same for rcSrc and rcDst.
        /// </summary>
        TimeValid = 0x00000008,
        SrcDstRectsValid = 0x00000010,
    }

    public struct VMR9PresentationInfo
    {
        public VMR9PresentationFlags dwFlags;
        public IntPtr lpSurf;
        /// <summary>
        /// rtStart and rtEnd are DirectShow reference times in 100-nanosecond units, so one second
        /// is 10,000,000.
        /// </summary>
        public long rtStart;
        public long rtEnd;
        public Size szAspectRatio;
        public DsRect rcSrc;
        public DsRect rcDst;
        public int dwReserved1;
        public int dwReserved2;
    }

    /** VMR ( .ax ) interop structures **/

    public struct VMRGuid
    {
        /// <summary>
        /// A raw pointer followed by an inline 16-byte Guid.
        /// </summary>
        public IntPtr pGUID;
        public Guid GUID;
    }

    public enum VMRAspectRatioMode
    {
        None,    // Do not preserve aspect ratio.
        LetterBox // Preserve aspect ratio with letter boxing.
    }

    [Flags]
    public enum VMRRenderPrefs
    {
        /// <summary>
        /// RestrictToInitialMonitor, AllowOverlays and AllowOffscreen are all 0, so they cannot be
        /// detected with a bit test; (prefs &amp; AllowOverlays) is always zero.
        /// </summary>
        RestrictToInitialMonitor = 0x0000,
        ForceOffscreen = 0x0001,
        ForceOverlays = 0x0002,
        AllowOverlays = 0x0000,
        AllowOffscreen = 0x0000,
        DoNotRenderColorKeyAndBorder = 0x0008,
        Reserved = 0x0010,
        PreferAGPMemWhenMixing = 0x0020,
        /// <summary>
        /// Mask 0x3F covers bits 0x01 to 0x20, including the unnamed 0x04.
        /// </summary>
        Mask = 0x003f
    }

    [Flags]
    public enum VMRMode
    {
        None = 0,
        /// <summary>
        /// Values are taken from VMR9Mode so the two mode sets stay numerically identical and
        /// casting between them keeps the meaning.
        /// </summary>
        Windowed = VMR9Mode.Windowed,
        Windowless = VMR9Mode.Windowless,
        Renderless = VMR9Mode.Renderless
    }

    /// <summary>
    /// Bit values differ from VMR9MixerPrefs beyond the decimation group: RenderTargetRGB is 0x100
    /// here and 0x1000 there, and FilteringMask is 0xF0 here and 0xFF0 there.
    /// </summary>
    [Flags]
    public enum VMRMixerPrefs
    {
        None = 0x00000000,

        // Decimation flags.
        NoDecimation = 0x00000001,	// No decimation at any time.
        DecimateOutput = 0x00000002,    // Decimate monitor output.
        ARAdjustXorY = 0x00000004,    // Allow decimation to adjust x or y independently to preserve aspect ratio.
        DecimationReserved = 0x00000008,	// Decimation reserved for future use.
        DecimateMask = 0x0000000F,    // Decimate mask for validation.

        // Filtering flags.
        BiLinearFiltering = 0x00000010,   // Use bilinear filtering to stretch video, default
        PointFiltering = 0x00000020,   // Use point sampling to stretch video.
        FilteringMask = 0x000000f0,   // Stretch filtering mask for validation.

        // Render target type bits (returns).
        RenderTargetRGB = 0x00000100,   // Mix into a RGB 32/24/16 DDS surface.
        /// <summary>
        /// RenderTargetYUV 0x1000 lies above the planar YUV bits 0x200 to 0x800, still inside
        /// RenderTargetMask 0xFF00 and outside RenderTargetReserved 0xE000.
        /// </summary>
        RenderTargetYUV = 0x00001000,   // Mix into a YUV DDS surface, default. Falls back to RGB if not available
        RenderTargetYUV420 = 0x00000200,   // Mix into a YUV 420 planar surface (DDFORMAT_YUV420P)
        RenderTargetYUV422 = 0x00000400,   // Mix into a YUV 422 planar surface (DDFORMAT_YUV422P)
        RenderTargetYUV444 = 0x00000800,   // Mix into a YUV 444 planar surface, (DDFORMAT_YUV444P)
        RenderTargetReserved = 0x0000e000,   // Reserved for more render target formats.
        RenderTargetMask = 0x0000ff00,   // Mask.

        // Dynamic mixing prefs
        // Controls the mixers use of stretchblt and bob for stretching, default is off.
        DynamicSwitchToBOB = 0x00010000,   // Enable/disable switch to stretchblt and bob dynamically when stretching or shrinking.
        DynamicDecimateBy2 = 0x00020000,   // Enable/disable decimation up to 2X in each dimension when shrinking.
        DynamicReserved = 0x000c0000,   // Dynamic reserved.
        DynamicMask = 0x000f0000,   // Dynamic mask for validation.
    }

    [Flags]
    public enum VMRBitmap
    {
        None = 0x000,
        Disable = 0x0001,	// Turns off overlay.
        Hdc = 0x0002,	// Source is a handle to a GDI device context.
        EntireDDS = 0x0004,	// Source is a COM pointer to an IDirectDrawSurface that is the same size as the mixer's render target.
        SRCColorKey = 0x0008,	// Sets the source color key for the source bitmap/DDS. If this is not set, the entire source 
                                //bitmap/DDS becomes transparent.
        SRCRect = 0x0010	// Some portion of the source bitmap/DDS is being alpha blended onto the video.
    }

    /// <summary>
    /// Same layout as VMR9AlphaBitmap up to clrSrcKey, without the trailing filter mode field.
    /// </summary>
    public struct VMRAlphaBitmap
    {
        public VMRBitmap dwFlags; //  Flags.
        public IntPtr hdc; // Device context for bit blt of logo.
        public IntPtr pDDS; //  pointer to DDraw surface containing bitmap.
        public DsRect rSrc;	// Source Rectangle.
        public NormalizedRect rDest; // Destination rectangle in normalized (0->1) relative to window.
        public float fAlpha; // Global alpha value to use for the entire bitmap.
        public int clrSrcKey; // Source color key.
    }

    /// <summary>
    /// dwWidth and dwHeight, declared on one line, are still two sequential 4-byte fields.
    /// </summary>
    public struct VMRVideoStreamInfo
    {
        public IntPtr pddsVideoSurface; // Surface memory.  
                                        // Surface handle or surface memory pointer.
        public int dwWidth, dwHeight; // Width and Height of the surface memory.
        public int dwStrmID; // Stream ID for this stream.
        public float fAlpha; // Alpha value to use for this stream.
        public DDColorKey ddClrKey; // Source color key.

        public NormalizedRect rNormal; // Normalized Source Video Rect.
    };

    public struct VMRDeinterlaceCaps
    {
        public int dwSize; // size of VMRDeinterlaceCaps
        public int dwNumPreviousOutputFrames; // how many previous framebuffers to ask for
        public int dwNumForwardRefSamples; // number of forwards refs the algorithm wants
        public int dwNumBackwardRefSamples; // number of backwards refs the algorithm wants
        public VMRDeinterlaceTech DeinterlaceTechnology; // used for speed vs quality decisions 
    };

    [Flags]
    public enum VMRDeinterlaceTech
    {
        Unknown = 0x0000,
        BOBLineReplicate = 0x0001,
        BOBVerticalStretch = 0x0002,
        MedianFiltering = 0x0004,
        EdgeFiltering = 0x0010,
        FieldAdaptive = 0x0020,
        PixelAdaptive = 0x0040,
        MotionVectorSteered = 0x0080
    }

    [Flags]
    public enum VMRDeinterlacePrefs
    {
        None = 0x00,
        NextBest = 0x01,
        BOB = 0x02,
        Weave = 0x04,
        Mask = 0x07
    }

    /// <summary>
    /// Pack = 1 removes padding, yet every field here is 4-byte sized, so offsets are unchanged: 4
    /// + 4 + 4 + 4 (Win32 BOOL) + 4 + 8 + 8 gives 36 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.None)]
    public struct VMRVideoDesc
    {
        public int dwSize; // size of the VMRVideoDesc
        public int dwSampleWidth; // Width of a video sample
        public int dwSampleHeight; // Height of a video sample.
        /// <summary>
        /// UnmanagedType.Bool marshals the flag as a 4-byte Win32 BOOL rather than a 1-byte value.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool SingleFieldPerSample; // TRUE if each video sample only contains a single field of interlaced content
        public int dwFourCC; // FourCC code describing format. 0 if not known.
        public VMRFrequency InputSampleFreq;
        public VMRFrequency OutputFrameFreq;
    }

    public struct VMRFrequency
    {
        public int dwNumerator;
        public int dwDenominator;
    }
}
