using System;
using System.Runtime.InteropServices;
using System.Security;

namespace SelleVan.Editing.Interop
{
    /// <summary>
    /// The class for using native Direct3D9 implementations.
    /// </summary>
    public class Direct3D
    {
        /// <summary>
        /// Initializes Direct3D 9 and return the result to an IDirect3D9 object.
        /// Reference http://msdn.microsoft.com/en-us/library/bb174313.aspx .
        /// </summary>
        /// <param name="SDKVersion">
        /// Must be 32 to indicate that the version of Direct3D built with the DirectX 9 SDK is used.
        /// </param>
        /// <returns>The result will be an IDirect3D9 object, or null if the method fails.</returns>
        [DllImport("d3d9.dll", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IDirect3D9 Direct3DCreate9(UInt16 SDKVersion);

        /// <summary>
        /// Create full-screen Direct3D device which is able to display Windowless VMR9 filter,
        /// or D3DImage control.
        /// Reference http://msdn.microsoft.com/en-us/library/bb174518.aspx .
        /// </summary>
        /// <param name="SDKVersion">
        /// Must be 32 to indicate that the version of Direct3D built with the DirectX 9 SDK is used.
        /// </param>
        /// <param name="ex">The result object.</param>
        /// <returns>The HRESULT of the call.</returns>
        [DllImport("d3d9.dll", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int Direct3DCreate9Ex(UInt16 SDKVersion, out IDirect3D9Ex ex);
    }
}
