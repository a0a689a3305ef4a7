/*
 * Direct3D 9 COM interfaces, structures and enums (d3d9.h, d3d9types.h, d3d9caps.h) that the VMR9
 * custom allocator uses, with the identifiers and the method order of the SDK headers. A COM vtable
 * is laid out by declaration order, so every method up to the last one called is declared; the
 * earlier unused ones are placeholders that only keep their slot and are never called.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace SelleVan.Editing.Interop
{
    /// <summary>
    /// D3DFORMAT.
    /// </summary>
    public enum D3DFORMAT
    {
        D3DFMT_UNKNOWN = 0,
        D3DFMT_X8R8G8B8 = 22,
    }

    /// <summary>
    /// D3DTEXTUREFILTERTYPE.
    /// </summary>
    public enum D3DTEXTUREFILTERTYPE
    {
        D3DTEXF_NONE = 0,
        D3DTEXF_POINT = 1,
        D3DTEXF_LINEAR = 2,
    }

    /// <summary>
    /// D3DCREATE_* behaviour flags of CreateDevice(Ex).
    /// </summary>
    [Flags]
    public enum CreateFlags
    {
        D3DCREATE_FPU_PRESERVE = 0x00000002,
        D3DCREATE_MULTITHREADED = 0x00000004,
        D3DCREATE_SOFTWARE_VERTEXPROCESSING = 0x00000020,
    }

    /// <summary>
    /// D3DPRESENT_PARAMETERS in the field order of d3d9types.h (Windowed and
    /// EnableAutoDepthStencil are Win32 BOOLs).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct D3DPRESENT_PARAMETERS
    {
        public uint BackBufferWidth;
        public uint BackBufferHeight;
        public D3DFORMAT BackBufferFormat;
        public uint BackBufferCount;
        public int MultiSampleType;
        public int MultiSampleQuality;
        public D3DSWAPEFFECT SwapEffect;
        public IntPtr hDeviceWindow;
        public int Windowed;
        public int EnableAutoDepthStencil;
        public D3DFORMAT AutoDepthStencilFormat;
        public int Flags;
        public uint FullScreen_RefreshRateInHz;
        public uint PresentationInterval;
    }

    /// <summary>
    /// IDirect3D9, up to CreateDevice.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("81BDCBCA-64D4-426d-AE8D-AD0147F4275C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDirect3D9
    {
        // placeholders
        [PreserveSig] int RegisterSoftwareDevice();
        [PreserveSig] int GetAdapterCount();
        [PreserveSig] int GetAdapterIdentifier();
        [PreserveSig] int GetAdapterModeCount();
        [PreserveSig] int EnumAdapterModes();
        [PreserveSig] int GetAdapterDisplayMode();
        [PreserveSig] int CheckDeviceType();
        [PreserveSig] int CheckDeviceFormat();
        [PreserveSig] int CheckDeviceMultiSampleType();
        [PreserveSig] int CheckDepthStencilMatch();
        [PreserveSig] int CheckDeviceFormatConversion();
        [PreserveSig] int GetDeviceCaps();

        [PreserveSig]
        IntPtr GetAdapterMonitor(uint Adapter);

        [PreserveSig]
        int CreateDevice(uint Adapter, D3DDEVTYPE DeviceType, IntPtr hFocusWindow, CreateFlags BehaviorFlags,
                         [In, Out] ref D3DPRESENT_PARAMETERS pPresentationParameters, out IntPtr ppReturnedDeviceInterface);
    }

    /// <summary>
    /// IDirect3D9Ex: the IDirect3D9 slots followed by its own, up to CreateDeviceEx.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("02177241-69FC-400C-8FF1-93A44DF6861D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDirect3D9Ex
    {
        // placeholders (IDirect3D9)
        [PreserveSig] int RegisterSoftwareDevice();
        [PreserveSig] int GetAdapterCount();
        [PreserveSig] int GetAdapterIdentifier();
        [PreserveSig] int GetAdapterModeCount();
        [PreserveSig] int EnumAdapterModes();
        [PreserveSig] int GetAdapterDisplayMode();
        [PreserveSig] int CheckDeviceType();
        [PreserveSig] int CheckDeviceFormat();
        [PreserveSig] int CheckDeviceMultiSampleType();
        [PreserveSig] int CheckDepthStencilMatch();
        [PreserveSig] int CheckDeviceFormatConversion();
        [PreserveSig] int GetDeviceCaps();

        [PreserveSig]
        IntPtr GetAdapterMonitor(uint Adapter);

        // placeholders
        [PreserveSig] int CreateDevice();
        [PreserveSig] int GetAdapterModeCountEx();
        [PreserveSig] int EnumAdapterModesEx();
        [PreserveSig] int GetAdapterDisplayModeEx();

        /// <summary>
        /// pFullscreenDisplayMode must be zero for a windowed device.
        /// </summary>
        [PreserveSig]
        int CreateDeviceEx(uint Adapter, D3DDEVTYPE DeviceType, IntPtr hFocusWindow, CreateFlags BehaviorFlags,
                           [In, Out] ref D3DPRESENT_PARAMETERS pPresentationParameters, IntPtr pFullscreenDisplayMode,
                           out IntPtr ppReturnedDeviceInterface);
    }

    /// <summary>
    /// IDirect3DDevice9, up to StretchRect. Surfaces pass as raw IDirect3DSurface9 pointers and
    /// rectangles as RECT pointers (zero for the whole surface).
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("D0223B96-BF7A-43fd-92BD-A43B0D82B9EB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDirect3DDevice9
    {
        [PreserveSig]
        int TestCooperativeLevel();

        // placeholders
        [PreserveSig] int GetAvailableTextureMem();
        [PreserveSig] int EvictManagedResources();
        [PreserveSig] int GetDirect3D();
        [PreserveSig] int GetDeviceCaps();
        [PreserveSig] int GetDisplayMode();
        [PreserveSig] int GetCreationParameters();
        [PreserveSig] int SetCursorProperties();
        [PreserveSig] void SetCursorPosition();
        [PreserveSig] int ShowCursor();
        [PreserveSig] int CreateAdditionalSwapChain();
        [PreserveSig] int GetSwapChain();
        [PreserveSig] int GetNumberOfSwapChains();
        [PreserveSig] int Reset();
        [PreserveSig] int Present();
        [PreserveSig] int GetBackBuffer();
        [PreserveSig] int GetRasterStatus();
        [PreserveSig] int SetDialogBoxMode();
        [PreserveSig] void SetGammaRamp();
        [PreserveSig] void GetGammaRamp();
        [PreserveSig] int CreateTexture();
        [PreserveSig] int CreateVolumeTexture();
        [PreserveSig] int CreateCubeTexture();
        [PreserveSig] int CreateVertexBuffer();
        [PreserveSig] int CreateIndexBuffer();
        [PreserveSig] int CreateRenderTarget();
        [PreserveSig] int CreateDepthStencilSurface();
        [PreserveSig] int UpdateSurface();
        [PreserveSig] int UpdateTexture();
        [PreserveSig] int GetRenderTargetData();
        [PreserveSig] int GetFrontBufferData();

        [PreserveSig]
        int StretchRect(IntPtr pSourceSurface, IntPtr pSourceRect, IntPtr pDestSurface, IntPtr pDestRect,
                        D3DTEXTUREFILTERTYPE Filter);
    }
}
