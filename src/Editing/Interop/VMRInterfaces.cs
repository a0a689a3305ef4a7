/*
 * Video Mixing Renderer COM classes and interfaces (strmif.h for the VMR-7, vmr9.h for the VMR-9)
 * that the players and the custom allocator use, with the identifiers and the method order of the
 * SDK headers. Every method up to the last one called is declared, the earlier unused ones as
 * placeholders that keep their vtable slot.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace SelleVan.Editing.Interop
{
    /// <summary>
    /// CLSID_VideoMixingRenderer (VMR-7).
    /// </summary>
    [ComImport, Guid("B87BEB7B-8D29-423f-AE4D-6582C10175AC")]
    public class VideoMixingRenderer
    {
    }

    /// <summary>
    /// CLSID_VideoMixingRenderer9.
    /// </summary>
    [ComImport, Guid("51B4ABF3-748F-4E3B-A276-C828330E926A")]
    public class VideoMixingRenderer9
    {
    }

    /// <summary>
    /// IVMRFilterConfig, up to SetRenderingMode.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("9e5530c5-7034-48b4-bb46-0b8a6efc8e36")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVMRFilterConfig
    {
        // placeholder
        [PreserveSig] int SetImageCompositor(IntPtr lpVMRImgCompositor);

        /// <summary>
        /// SetNumberOfStreams is the second method after IUnknown's three, so the unused
        /// SetImageCompositor above it must stay declared; without it every call would land one
        /// vtable slot too early.
        /// </summary>
        [PreserveSig]
        int SetNumberOfStreams(int dwMaxStreams);

        // placeholders
        [PreserveSig] int GetNumberOfStreams(out int pdwMaxStreams);
        /// <summary>
        /// These placeholders keep SetRenderingMode in its slot; deleting or reordering them would
        /// send a call to a different method.
        /// </summary>
        [PreserveSig] int SetRenderingPrefs(VMRRenderPrefs dwRenderFlags);
        [PreserveSig] int GetRenderingPrefs(out VMRRenderPrefs pdwRenderFlags);

        /// <summary>
        /// With PreserveSig the HRESULT comes back as the int instead of being thrown, so a caller
        /// passes it to DsError.ThrowExceptionForHR or checks its sign itself.
        /// </summary>
        [PreserveSig]
        int SetRenderingMode(VMRMode Mode);
    }

    /// <summary>
    /// IVMRFilterConfig9, up to SetRenderingMode.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("5a804648-4f66-4867-9c43-4f5c822cf1b8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVMRFilterConfig9
    {
        // placeholder
        [PreserveSig] int SetImageCompositor(IntPtr lpVMRImgCompositor);

        /// <summary>
        /// Same slot layout as IVMRFilterConfig but with the VMR-9 enums; the two are distinct
        /// interfaces with their own identifiers, so one cannot be cast to the other.
        /// </summary>
        [PreserveSig]
        int SetNumberOfStreams(int dwMaxStreams);

        // placeholders
        [PreserveSig] int GetNumberOfStreams(out int pdwMaxStreams);
        [PreserveSig] int SetRenderingPrefs(VMR9RenderPrefs dwRenderFlags);
        [PreserveSig] int GetRenderingPrefs(out VMR9RenderPrefs pdwRenderFlags);

        /// <summary>
        /// As for the VMR-7, a negative return is a failure and zero or above is success.
        /// </summary>
        [PreserveSig]
        int SetRenderingMode(VMR9Mode Mode);
    }

    /// <summary>
    /// IVMRWindowlessControl, up to DisplayModeChanged.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("0eb1088c-4dcd-46f0-878f-39dae86a51b7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVMRWindowlessControl
    {
        /// <summary>
        /// The four outputs are the video's native size and its aspect ratio; they are only
        /// meaningful when the return is not negative.
        /// </summary>
        [PreserveSig]
        int GetNativeVideoSize(out int lpWidth, out int lpHeight, out int lpARWidth, out int lpARHeight);

        // placeholders
        [PreserveSig] int GetMinIdealVideoSize(out int lpWidth, out int lpHeight);
        [PreserveSig] int GetMaxIdealVideoSize(out int lpWidth, out int lpHeight);

        /// <summary>
        /// DsRect is a class, so each argument passes as a pointer to its four ints, and a null
        /// reference reaches the renderer as a NULL pointer.
        /// </summary>
        [PreserveSig]
        int SetVideoPosition([In] DsRect lpSRCRect, [In] DsRect lpDSTRect);

        // placeholders
        [PreserveSig] int GetVideoPosition([Out] DsRect lpSRCRect, [Out] DsRect lpDSTRect);
        /// <summary>
        /// GetVideoPosition above needs two non-null DsRect instances, which it fills; these
        /// placeholders keep SetVideoClippingWindow at its position.
        /// </summary>
        [PreserveSig] int GetAspectRatioMode(out VMRAspectRatioMode lpAspectRatioMode);
        [PreserveSig] int SetAspectRatioMode(VMRAspectRatioMode AspectRatioMode);

        /// <summary>
        /// The handle names the window that the renderer clips against and draws into in windowless
        /// mode.
        /// </summary>
        [PreserveSig]
        int SetVideoClippingWindow(IntPtr hwnd);

        /// <summary>
        /// Both arguments are raw handles passed through unchanged; nothing here takes ownership of
        /// the window or the device context.
        /// </summary>
        [PreserveSig]
        int RepaintVideo(IntPtr hwnd, IntPtr hdc);

        [PreserveSig]
        int DisplayModeChanged();
    }

    /// <summary>
    /// IVMRWindowlessControl9, up to DisplayModeChanged.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("8f537d09-f85e-4414-b23b-502e54c79927")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVMRWindowlessControl9
    {
        /// <summary>
        /// The layout matches IVMRWindowlessControl method for method, so each member here must
        /// stay at the same position as its VMR-7 twin.
        /// </summary>
        [PreserveSig]
        int GetNativeVideoSize(out int lpWidth, out int lpHeight, out int lpARWidth, out int lpARHeight);

        // placeholders
        [PreserveSig] int GetMinIdealVideoSize(out int lpWidth, out int lpHeight);
        [PreserveSig] int GetMaxIdealVideoSize(out int lpWidth, out int lpHeight);

        [PreserveSig]
        int SetVideoPosition([In] DsRect lpSRCRect, [In] DsRect lpDSTRect);

        // placeholders
        [PreserveSig] int GetVideoPosition([Out] DsRect lpSRCRect, [Out] DsRect lpDSTRect);
        [PreserveSig] int GetAspectRatioMode(out VMR9AspectRatioMode lpAspectRatioMode);
        [PreserveSig] int SetAspectRatioMode(VMR9AspectRatioMode AspectRatioMode);

        [PreserveSig]
        int SetVideoClippingWindow(IntPtr hwnd);

        [PreserveSig]
        int RepaintVideo(IntPtr hwnd, IntPtr hdc);

        [PreserveSig]
        int DisplayModeChanged();
    }

    /// <summary>
    /// Aspect ratio control for the VMR-7, apart from the windowless control; the unused getter
    /// keeps SetAspectRatioMode in the second slot after IUnknown.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("ede80b5c-bad6-4623-b537-65586c9f8dfd")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVMRAspectRatioControl
    {
        // placeholder
        [PreserveSig] int GetAspectRatioMode(out VMRAspectRatioMode lpdwARMode);

        [PreserveSig]
        int SetAspectRatioMode(VMRAspectRatioMode dwARMode);
    }

    /// <summary>
    /// The VMR-9 counterpart, with the same two-slot layout and the VMR-9 enum.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("00d96c29-bbde-4efc-9901-bb5036392146")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVMRAspectRatioControl9
    {
        // placeholder
        [PreserveSig] int GetAspectRatioMode(out VMR9AspectRatioMode lpdwARMode);

        [PreserveSig]
        int SetAspectRatioMode(VMR9AspectRatioMode dwARMode);
    }

    /// <summary>
    /// Implemented by a custom allocator-presenter (VMR9CustomAllocator); the renderer calls it.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("8d5148ea-3f5d-46cf-9df1-d1b896eedb1f")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVMRSurfaceAllocator9
    {
        /// <summary>
        /// Both refs are in and out, so the allocator may change the allocation info and the buffer
        /// count it was asked for, and the renderer reads them back; dwUserID is the pointer-sized
        /// cookie the allocator was registered under.
        /// </summary>
        [PreserveSig]
        int InitializeDevice([In] IntPtr dwUserID, [In, Out] ref VMR9AllocationInfo lpAllocInfo, [In, Out] ref int lpNumBuffers);

        [PreserveSig]
        int TerminateDevice([In] IntPtr dwID);

        /// <summary>
        /// The surface comes back as a raw IDirect3DSurface9 pointer; by COM rules the receiver
        /// owns the reference it carries.
        /// </summary>
        [PreserveSig]
        int GetSurface([In] IntPtr dwUserID, [In] int SurfaceIndex, [In] int SurfaceFlags, [Out] out IntPtr lplpSurface);

        /// <summary>
        /// The renderer hands over its notify interface here, which the allocator keeps in order to
        /// set the device and to call AllocateSurfaceHelper.
        /// </summary>
        [PreserveSig]
        int AdviseNotify([In] IVMRSurfaceAllocatorNotify9 lpIVMRSurfAllocNotify);
    }

    /// <summary>
    /// Implemented by a custom allocator-presenter (VMR9CustomAllocator); the renderer calls it.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("69188c61-12a3-40f0-8ffc-342e7b433fd7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVMRImagePresenter9
    {
        [PreserveSig]
        int StartPresenting([In] IntPtr dwUserID);

        [PreserveSig]
        int StopPresenting([In] IntPtr dwUserID);

        /// <summary>
        /// The presentation info is [In] only: the renderer's structure is read and nothing is
        /// copied back.
        /// </summary>
        [PreserveSig]
        int PresentImage([In] IntPtr dwUserID, [In] ref VMR9PresentationInfo lpPresInfo);
    }

    /// <summary>
    /// IVMRSurfaceAllocatorNotify9, up to AllocateSurfaceHelper. Devices and surfaces pass as raw
    /// IDirect3DDevice9 / IDirect3DSurface9 pointers.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("dca3f5df-bb3a-4d03-bd81-84614bfbfa0c")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVMRSurfaceAllocatorNotify9
    {
        /// <summary>
        /// Registers the allocator with the renderer under a cookie; the same value returns as
        /// dwUserID in the allocator's and presenter's calls, which lets one allocator serve
        /// several streams.
        /// </summary>
        [PreserveSig]
        int AdviseSurfaceAllocator([In] IntPtr dwUserID, [In] IVMRSurfaceAllocator9 lpIVRMSurfaceAllocator);

        /// <summary>
        /// The device and monitor pass as raw pointers and handles, so no runtime callable wrapper
        /// takes a reference to the device.
        /// </summary>
        [PreserveSig]
        int SetD3DDevice([In] IntPtr lpD3DDevice, [In] IntPtr hMonitor);

        [PreserveSig]
        int ChangeD3DDevice([In] IntPtr lpD3DDevice, [In] IntPtr hMonitor);

        /// <summary>
        /// lplpSurface must already hold at least lpNumBuffers elements, since it passes as a plain
        /// pointer and the renderer writes one surface pointer per buffer; for example, asking for
        /// 3 buffers needs an IntPtr[3], and each pointer written carries a reference that the
        /// caller then owns.
        /// </summary>
        [PreserveSig]
        int AllocateSurfaceHelper([In] ref VMR9AllocationInfo lpAllocInfo, [In, Out] ref int lpNumBuffers,
                                  [Out, MarshalAs(UnmanagedType.LPArray)] IntPtr[] lplpSurface);
    }
}
