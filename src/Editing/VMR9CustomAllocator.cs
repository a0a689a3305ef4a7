/*
 * Supplies Direct3D surfaces to the DirectShow VMR-9 renderer and copies each rendered frame into
 * a shared surface provided by PresentHelper. The constructor creates a Direct3D 9 device, using
 * the Ex interface on Windows 6 or later. The renderer then calls AdviseNotify, followed by
 * InitializeDevice, which allocates the renderer's surfaces into DxSurfaces and a second set that
 * is handed to PresentHelper. GetSurface gives the renderer its surfaces, and PresentImage copies
 * each frame, stores its time stamp and raises OnPresentImage on the dispatcher thread.
 * TerminateDevice, CreateDevice and Dispose release the surfaces, and lock(this) guards the
 * surface array because the renderer calls in from its own threads.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;

namespace SelleVan.Editing
{
    using SelleVan.Editing.Interop;

    /// <summary>
    /// Implmeents IVMRSurfaceAllocator9 and IVMRImagePresenter9
    /// Because it implements IVMRImagePresenter9, we can support VideoItem
    /// Because it imlements IVMRSurfaceAllocator9, we can support scaling
    /// in the map, because if there's no the VMRGetSurface. When D3D
    /// device is lost, it can recreate the surface and device itself.
    /// </summary>
    internal class VMR9CustomAllocator : DispatcherObject,
                                         IVMRSurfaceAllocator9, IVMRImagePresenter9, IDisposable
    {
        private const int E_FAIL = -2147467259;
        private const ushort D3D_SDK_VERSION = 32;

        /// <summary>
        /// Only one of _d3d and _d3dEx is ever created, and the IsVistaOrBetter check selects which
        /// one every method uses.
        /// </summary>
        private IDirect3D9 _d3d;
        private IDirect3D9Ex _d3dEx;
        private bool _disposed;
        /// <summary>
        /// Renderer callback object stored by AdviseNotify. InitializeDevice fails with E_FAIL
        /// until it is set.
        /// </summary>
        private IVMRSurfaceAllocatorNotify9 _allocatorNotify;
        /// <summary>
        /// Window handle passed to every device creation, including recreation after a lost device.
        /// </summary>
        private readonly IntPtr _hWnd;
        private IDirect3DDevice9 _device;

        /// <summary>
        /// Array get in VideoSurface bitmaps, used to blt
        /// </summary>
        private IntPtr[] DxSurfaces { get; set; }

        /// <summary>
        /// Raised asynchronously on this object's dispatcher thread, once for each presented frame,
        /// carrying the frame's start time.
        /// </summary>
        public event EventHandler<PresentImageArgs> OnPresentImage;

        /// <summary>
        /// Must be set before InitializeDevice and PresentImage, which call it without a null
        /// check; FreeSurfaces checks for null.
        /// </summary>
        public PresentHelper PresentHelper { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public VMR9CustomAllocator(IntPtr hWnd)
        {
            if (IsVistaOrBetter)
            {
                Direct3D.Direct3DCreate9Ex(D3D_SDK_VERSION, out _d3dEx);
            }
            else
            {
                _d3d = Direct3D.Direct3DCreate9(D3D_SDK_VERSION);
            }

            _hWnd = hWnd;

            // The device has to exist before the renderer calls AdviseNotify, which passes it on
            // straight away.
            CreateDevice();
        }

        /// <summary>
        /// Invoke present event, PresentImage method
        /// </summary>
        private void InvokePresentImage(long pts)
        {
            // BeginInvoke queues the handler on the thread that created this object and returns
            // without waiting. The renderer thread therefore never blocks on the interface.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // The handler is read inside the queued call, so subscribers at the time the call
                // runs are the ones raised.
                var handle = OnPresentImage;
                if (handle != null)
                {
                    handle(this, new PresentImageArgs(pts, -1));
                }
            }));
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // free managed resources
            if (disposing)
            {
                // free native resources
                TerminateDevice(IntPtr.Zero);
                if (_device != null)
                {
                    if (Marshal.IsComObject(_device)) Marshal.ReleaseComObject(_device);
                }

                _device = null;

                if (_d3d != null)
                {
                    if (Marshal.IsComObject(_d3d)) Marshal.ReleaseComObject(_d3d);
                }

                _d3d = null;

                if (_d3dEx != null)
                {
                    if (Marshal.IsComObject(_d3dEx)) Marshal.ReleaseComObject(_d3dEx);
                }

                _d3dEx = null;

                if (_allocatorNotify != null)
                {
                    if (Marshal.IsComObject(_allocatorNotify)) Marshal.ReleaseComObject(_allocatorNotify);
                }
            }

            _disposed = true;
        }

        /// <summary>
        /// Called when presenter started
        /// </summary>
        public int StartPresenting(IntPtr dwUserID)
        {
            // Returning E_FAIL when there is no device keeps the renderer from starting.
            return _device == null ? E_FAIL : 0;
        }

        /// <summary>
        /// Called when preseter stopped
        /// </summary>
        public int StopPresenting(IntPtr dwUserID)
        {
            return 0;
        }

        /// <summary>
        /// Called when it is required to present a surface
        /// </summary>
        public int PresentImage(IntPtr dwUserID, ref VMR9PresentationInfo lpPresInfo)
        {
            // IMPORTANT: The surface can be returned BEFORE the
            // physical surface is flipped - PresentImage can only
            // update the offscreen surface.

            int hr = 0;
            // Holding the lock keeps FreeSurfaces and InitializeDevice from replacing surfaces
            // while the frame is copied.
            lock (this)
            {
                // A lost device is recreated before the frame is copied.
                TestRestoreLostDevice();

                IntPtr pSurface = lpPresInfo.lpSurf;
                long pts = lpPresInfo.rtStart;

                // The destination surface stays locked inside PresentHelper until UnLockPresent.
                // When none is available, the frame is dropped and success is still reported.
                SurfaceInfo surf = PresentHelper.LockPresent();
                if (surf == null)
                {
                    // something went wrong...decoder is not waiting for present() to return 
                    // but giving us more samples
                    // this should never happen!
                    return hr;
                }

                // get the DX backbuffers
                if (pSurface != IntPtr.Zero && surf.Surface != IntPtr.Zero)
                {
                    // StretchRect() requires a source rectangle, so specify the whole surface
                    _device.StretchRect(pSurface, IntPtr.Zero, surf.Surface, IntPtr.Zero,
                                        D3DTEXTUREFILTERTYPE.D3DTEXF_NONE);
                }
                // The time stamp is stored before unlocking, so whoever reads the surface sees the
                // frame and its time together.
                surf.Pts = pts;

                PresentHelper.UnLockPresent(surf);

                InvokePresentImage(pts);
            }
            return hr;
        }

        /// <summary>
        /// Tests if the D3D device is lost, and if so it recreates that
        /// and notifies the presenter about this via the Notify interface.
        /// </summary>
        private void TestRestoreLostDevice()
        {
            // Sleeping for 1.500 seconds was probably chosen by 
            // experimentation as a value that works well on most graphics cards.

            // Test the CooperativeLevel
            if (_device == null)
            {
                return;
            }
            // TestCooperativeLevel returns 0 while the device can be used, and any other value
            // leads to recreation.
            var coopLevel = _device.TestCooperativeLevel();
            if (coopLevel == 0)
            {
                //everything is ok
                return;
            }

            Thread.Sleep(1500);
            // CreateDevice also frees every surface, so the renderer must allocate again through
            // InitializeDevice.
            CreateDevice();

            // We have recreated our d3d device.
            // The surfaces have already been destroyed, and have to be recreated (AllocateSurface)
            // We need to let the filter know about this device so that it can renegotiate a new allocator if needed.
            IntPtr p = GetCOMPointer(_device);
            // Hands the new device and the primary adapter's monitor to the renderer, which can
            // then negotiate its surfaces again.
            _allocatorNotify.ChangeD3DDevice(p, GetAdapterMonitor(0));
        }

        /// <summary>
        /// help method to retrieve the monitor handle for a given adapter.
        /// graphicsAdapter 0 is the primary adapter
        /// </summary>
        private IntPtr GetAdapterMonitor(uint AdapterOrdinal)
        {
            return IsVistaOrBetter ? _d3dEx.GetAdapterMonitor(AdapterOrdinal) : _d3d.GetAdapterMonitor(AdapterOrdinal);
        }

        /// <summary>
        /// Allocate the Allocation surfaces and create the inner surface for texture creation.
        /// Called when the graph is connected.
        /// </summary>
        public int InitializeDevice(IntPtr dwUserID, ref VMR9AllocationInfo lpAllocInfo, ref int lpNumBuffers)
        {
            //A nootification object is required for communication
            if (_allocatorNotify == null)
            {
                return E_FAIL;
            }

            int hr;
            try
            {
                IntPtr p;

                lock (this)
                {
                    //Associate the Direct3D device with the IVMRSurfaceAllocatorNotify9 interface.
                    //The allocator calls methods of this interface to negotiate the allocation surfaces.
                    p = GetCOMPointer(_device);

                    IntPtr hMonitor;
                    hMonitor = GetAdapterMonitor(0);

                    hr = _allocatorNotify.SetD3DDevice(p, hMonitor);
                    DsError.ThrowExceptionForHR(hr);

                    lpAllocInfo.dwFlags |= VMR9SurfaceAllocationFlags.TextureSurface;
                    lpAllocInfo.Format = (int)D3DFORMAT.D3DFMT_X8R8G8B8;

                    // Any surfaces from an earlier connection are released first, so repeated
                    // calls do not keep old references.
                    FreeSurfaces();
                    DxSurfaces = new IntPtr[lpNumBuffers];
                    // The helper creates the surfaces and writes their pointers into DxSurfaces.
                    // lpNumBuffers is passed by reference, so it comes back holding the count the
                    // helper reports.
                    hr = _allocatorNotify.AllocateSurfaceHelper(ref lpAllocInfo, ref lpNumBuffers, DxSurfaces);

                    int numSurfaces = PresentHelper.SurfaceNum;
                    // Allocate a dummy surface to take the real one until we have to present the real
                    // surface
                    // This should never be presented!
                    var dummySurface = new IntPtr[numSurfaces];
                    hr = _allocatorNotify.AllocateSurfaceHelper(ref lpAllocInfo, ref numSurfaces, dummySurface);

                    PresentHelper.Initialize(dummySurface);
                }
            }
            catch (Exception)
            {
                hr = E_FAIL;
            }
            return hr;
        }

        /// <summary>
        /// Called when renderer come to stop state, free all surfaces
        /// </summary>
        public int TerminateDevice(IntPtr dwID)
        {
            FreeSurfaces();
            return 0;
        }

        /// <summary>
        /// Get surface by user id and surface index
        /// </summary>
        public int GetSurface(IntPtr dwUserID, int surfaceIndex, int surfaceFlags, out IntPtr lplpSurface)
        {
            // The out pointer is set to zero first, so every failure returns IntPtr.Zero.
            lplpSurface = IntPtr.Zero;

            if (DxSurfaces == null)
            {
                return E_FAIL;
            }

            // Range check against the current array. For example, with three surfaces, index 3
            // gives E_FAIL.
            if (surfaceIndex >= DxSurfaces.Length)
            {
                return E_FAIL;
            }

            lock (this)
            {
                // Checked again under the lock because FreeSurfaces may have cleared the array
                // after the first check.
                if (DxSurfaces == null)
                {
                    return E_FAIL;
                }

                lplpSurface = DxSurfaces[surfaceIndex];
                // The renderer receives its own reference and releases it, while the reference in
                // DxSurfaces stays owned here.
                Marshal.AddRef(lplpSurface);
            }
            return 0;
        }

        /// <summary>
        /// Advise notify
        /// </summary>
        public int AdviseNotify(IVMRSurfaceAllocatorNotify9 lpIVMRSurfAllocNotify)
        {
            int hr;

            lock (this)
            {
                _allocatorNotify = lpIVMRSurfAllocNotify;

                IntPtr hMonitor = GetAdapterMonitor(0);

                // Associate the Direct3D device with the IVMRSurfaceAllocatorNotify9 interface.
                // The allocator calls methods of this interface to negotiate the allocation surfaces.
                IntPtr pIUnknown = GetCOMPointer(_device);

                hr = _allocatorNotify.SetD3DDevice(pIUnknown, hMonitor);
            }
            return hr;
        }

        /// <summary>
        /// Get ComPointer
        /// </summary>
        private static IntPtr GetCOMPointer(object COMObj)
        {
            if (!Marshal.IsComObject(COMObj))
            {
                throw new ArgumentException("The argument is not a COM object", "COMObj");
            }

            IntPtr pIUnknown = Marshal.GetIUnknownForObject(COMObj);
            Marshal.Release(pIUnknown);

            return pIUnknown;
        }

        ~VMR9CustomAllocator()
        {
           Dispose(false);
        }

        #region Private Methods

        private static bool IsVistaOrBetter
        {
            // Major version 6 or higher selects the Direct3D 9Ex path everywhere in the class.
            get { return Environment.OSVersion.Version.Major >= 6; }
        }

        /// <summary>
        /// Create direct3d device
        /// </summary>
        private void CreateDevice()
        {
            // Release all surfaces
            FreeSurfaces();

            if (_device != null)
            {
                if (Marshal.IsComObject(_device)) Marshal.FinalReleaseComObject(_device);
            }

            // Release the old device
            _device = null;

            // Create the new device
            var d3Dpresent = new D3DPRESENT_PARAMETERS();
            // A windowed device whose back buffer uses the same X8R8G8B8 format that
            // InitializeDevice requests for surfaces.
            d3Dpresent.Windowed = 1;
            d3Dpresent.Flags = 0x00000010;
            d3Dpresent.BackBufferFormat = D3DFORMAT.D3DFMT_X8R8G8B8;
            d3Dpresent.SwapEffect = D3DSWAPEFFECT.D3DSWAPEFFECT_DISCARD;

            IntPtr p;
            if (IsVistaOrBetter)
            {
                // Uses adapter 0, matching GetAdapterMonitor(0). D3DCREATE_MULTITHREADED is set
                // because the renderer and the interface call in from different threads, and
                // D3DCREATE_FPU_PRESERVE keeps Direct3D from lowering floating-point precision.
                _d3dEx.CreateDeviceEx(0, D3DDEVTYPE.D3DDEVTYPE_HAL, _hWnd,
                                      CreateFlags.D3DCREATE_FPU_PRESERVE |
                                      CreateFlags.D3DCREATE_MULTITHREADED |
                                      CreateFlags.D3DCREATE_SOFTWARE_VERTEXPROCESSING, ref d3Dpresent, IntPtr.Zero, out p);
            }
            else
            {
                _d3d.CreateDevice(0, D3DDEVTYPE.D3DDEVTYPE_HAL, _hWnd,
                                  CreateFlags.D3DCREATE_FPU_PRESERVE |
                                  CreateFlags.D3DCREATE_MULTITHREADED |
                                  CreateFlags.D3DCREATE_SOFTWARE_VERTEXPROCESSING, ref d3Dpresent, out p);
            }

            // The wrapper takes its own reference, so the reference returned by the create call is
            // released and the wrapper becomes the only owner.
            _device = (IDirect3DDevice9)Marshal.GetObjectForIUnknown(p);
            Marshal.Release(p);
        }

        /// <summary>
        /// Free all surfaces allocated
        /// </summary>
        private void FreeSurfaces()
        {
            //Change Device to NULL and clear up everything
            if (PresentHelper != null)
            {
                // Called outside the lock and before DxSurfaces, so PresentHelper's destination
                // surfaces are released first.
                PresentHelper.Release();
            }

            lock (this)
            {
                if (DxSurfaces != null)
                {
                    foreach (var sfs in DxSurfaces)
                    {
                        if (sfs != IntPtr.Zero)
                        {
                            // Releases the one reference each entry got from
                            // AllocateSurfaceHelper; zero entries are skipped.
                            Marshal.Release(sfs);
                        }
                    }
                }
                // A null array makes GetSurface return E_FAIL until the next InitializeDevice.
                DxSurfaces = null;
            }
        }

        #endregion
    }
}
