/*
 * Managed mirrors of Direct3D 9 structures and enumerations for interop with native rendering
 * code. They cover pixel-shader 2.0 caps, device types, display modes, present flags, swap
 * effects, scanline ordering and device creation parameters. Enum values follow the Direct3D 9
 * numbering, and struct fields follow the native field order. Both must stay unchanged because
 * they pass through marshaling as raw integers and memory layouts.
 */
using System;

namespace SelleVan.Editing.Interop
{
    /// <summary>
    /// C# structs default to sequential layout, so this field order is the order the marshaler lays
    /// out in memory.
    /// </summary>
    public struct D3DPSHADERCAPS2_0
    {
        int Caps;
        int DynamicFlowControlDepth;
        int NumTemps;
        int StaticFlowControlDepth;
        int NumInstructionSlots;
    }

    [Flags]
    public enum D3DDEVTYPE
    {
        /// <summary>
        /// Values follow Direct3D 9 numbering and run in sequence.
        /// </summary>
        D3DDEVTYPE_HAL = 1,
        D3DDEVTYPE_REF = 2,
        D3DDEVTYPE_SW = 3,
        D3DDEVTYPE_NULLREF = 4
    }

    public struct D3DDISPLAYMODE
    {
        public uint Width;
        public uint Height;
        public uint RefreshRate;
        public D3DFORMAT Format;
    }

    /// <summary>
    /// Direct3D 9Ex expects Size to hold the structure's byte size before the struct is passed in,
    /// for example Marshal.SizeOf(typeof(D3DDISPLAYMODEEX)).
    /// </summary>
    public struct D3DDISPLAYMODEEX
    {
        public uint Size;
        public uint Width;
        public uint Height;
        public uint RefreshRate;
        public D3DFORMAT Format;
        public D3DSCANLINEORDERING ScanLineOrdering;
    }

    [Flags]
    public enum D3DPRESENTFLAG
    {
        D3DPRESENTFLAG_LOCKABLE_BACKBUFFER = 0x00000001,
        D3DPRESENTFLAG_DISCARD_DEPTHSTENCIL = 0x00000002,
        D3DPRESENTFLAG_DEVICECLIP = 0x00000004,
        D3DPRESENTFLAG_VIDEO = 0x00000010
    }

    [Flags]
    public enum D3DSWAPEFFECT
    {
        D3DSWAPEFFECT_DISCARD = 1,
        D3DSWAPEFFECT_FLIP = 2,
        D3DSWAPEFFECT_COPY = 3
    }

    public enum D3DSCANLINEORDERING
    {
        D3DSCANLINEORDERING_UNKNOWN = 0,
        D3DSCANLINEORDERING_PROGRESSIVE = 1,
        D3DSCANLINEORDERING_INTERLACED = 2,
    }

    public struct D3DDEVICE_CREATION_PARAMETERS
    {
        uint AdapterOrdinal;
        D3DDEVTYPE DeviceType;
        IntPtr hFocusWindow;
        int BehaviorFlags;
    }
}
