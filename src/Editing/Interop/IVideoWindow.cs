using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace SelleVan.Editing.Interop
{
    /// <summary>
    ///   Layout of the COM IVideoWindow interface
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("56a868b4-0ad4-11ce-b03a-0020af0ba770")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IVideoWindow
    {
        #region Video window properties

        /// <summary>
        ///   Set the window caption
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int put_Caption([In, MarshalAs(UnmanagedType.BStr)] string caption);

        /// <summary>
        ///   Retrieves the window caption
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int get_Caption([MarshalAs(UnmanagedType.BStr)] out string caption);

        /// <summary>
        ///   Set the window style
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int put_WindowStyle([In] WindowStyle windowStyle);

        /// <summary>
        ///   Read the window style
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int get_WindowStyle(out WindowStyle windowStyle);

        /// <summary>
        ///   Set the extended window style
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int put_WindowStyleEx([In] WindowStyleEx windowStyleEx);

        /// <summary>
        ///   Read the extended window style
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int get_WindowStyleEx(out WindowStyleEx windowStyleEx);

        /// <summary>
        ///   Set the AutoShow property
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int put_AutoShow([In] OABool autoShow);

        /// <summary>
        ///   Read the AutoShow property
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int get_AutoShow(out OABool autoShow);

        /// <summary>
        ///   Set the normal/minimized/maximized state
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int put_WindowState([In] WindowState windowState);

        /// <summary>
        ///   Read the normal/minimized/maximized state
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int get_WindowState(out WindowState windowState);

        /// <summary>
        ///   Set the BackgroundPalette property
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int put_BackgroundPalette([In] OABool backgroundPalette);

        /// <summary>
        ///   Read the BackgroundPalette property
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int get_BackgroundPalette(out OABool backgroundPalette);

        /// <summary>
        ///   Set the visibility status
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int put_Visible([In] OABool visible);

        /// <summary>
        ///   Read the visibility status
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int get_Visible(out OABool visible);

        /// <summary>
        ///   Set the left coordinate
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int put_Left([In] int left);

        /// <summary>
        ///   Get the left coordinate
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int get_Left(out int left);

        /// <summary>
        ///   Set the width
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int put_Width([In] int width);

        /// <summary>
        ///   Get the width
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int get_Width(out int width);

        /// <summary>
        ///   Set the top coordinate
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int put_Top([In] int top);

        /// <summary>
        ///   Get the top coordinate
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int get_Top(out int top);

        /// <summary>
        ///   Set the height
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int put_Height([In] int height);

        /// <summary>
        ///   Get the height
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int get_Height(out int height);

        /// <summary>
        ///   Set the owner window
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int put_Owner([In] IntPtr owner);

        /// <summary>
        ///   Get the owner window
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int get_Owner(out IntPtr owner);

        /// <summary>
        ///   Set the message drain window
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int put_MessageDrain([In] IntPtr drain);

        /// <summary>
        ///   Get the message drain window
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int get_MessageDrain(out IntPtr drain);

        /// <summary>
        ///   Get the border color
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int get_BorderColor(out int color);

        /// <summary>
        ///   Set the border color
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int put_BorderColor([In] int color);

        /// <summary>
        ///   Is the video in full screen mode?
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int get_FullScreenMode(out OABool fullScreenMode);

        /// <summary>
        ///   Set whether we are in full screen mode or not
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int put_FullScreenMode([In] OABool fullScreenMode);

        #endregion

        #region Owner window functions

        /// <summary>
        ///   Make the video window come to the foreground
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetWindowForeground([In] OABool focus);

        /// <summary>
        ///   Notify the video window of an event
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int NotifyOwnerMessage(
            [In] IntPtr hwnd,
            [In] int msg,
            [In] IntPtr wParam,
            [In] IntPtr lParam);

        #endregion

        #region Helper functions

        /// <summary>
        ///   Set the position of the video window within its parent
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetWindowPosition(
            [In] int left,
            [In] int top,
            [In] 
            int width,
            [In] int height);

        /// <summary>
        ///   Retrieves the position of the video window
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetWindowPosition(
            out int left,
            out int top,
            out int width,
            out int height);

        /// <summary>
        ///   Returns the ideal size for the input video
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetMinIdealImageSize(out int width, out int height);

        /// <summary>
        ///   Returns the maximum ideal size for the video
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetMaxIdealImageSize(out int width, out int height);

        /// <summary>
        ///   Returns the video window restored position
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetRestorePosition(out int left, out int top, out int width, out int height);

        /// <summary>
        ///   Allows the explicit hiding of the mouse cursor
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int HideCursor([In] OABool hideCursor);

        /// <summary>
        ///   Determines whether the cursor has been hidden
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int IsCursorHidden(out OABool hideCursor);

        #endregion
    }
}
