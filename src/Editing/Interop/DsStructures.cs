/*
 * Managed mirrors of the DirectShow (strmif.h, control.h, uuids.h) and Win32 structures, enums and
 * identifiers that the players and the VMR structures use. Field order and width follow the SDK
 * headers, since they cross interop as raw memory; enum values are the SDK constants.
 */
using System;
using System.Runtime.InteropServices;

namespace SelleVan.Editing.Interop
{
    /// <summary>
    /// Win32 RECT. A class, so that it passes by reference to user32 and to the VMR, and an [Out]
    /// argument comes back filled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class DsRect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public DsRect()
        {
        }

        public DsRect(int left, int top, int right, int bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }
    }

    /// <summary>
    /// NORMALIZEDRECT: a rectangle in [0,1] coordinates relative to the output.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NormalizedRect
    {
        public float left;
        public float top;
        public float right;
        public float bottom;
    }

    /// <summary>
    /// DDCOLORKEY: low and high values of a source colour key range.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DDColorKey
    {
        public int dwColorSpaceLowValue;
        public int dwColorSpaceHighValue;
    }

    /// <summary>
    /// BITMAPINFOHEADER, 40 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ClrUsed;
        public int ClrImportant;
    }

    /// <summary>
    /// AM_MEDIA_TYPE. A class, so that a null reference passes as a NULL pointer (no type).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        [MarshalAs(UnmanagedType.Bool)]
        public bool fixedSizeSamples;
        [MarshalAs(UnmanagedType.Bool)]
        public bool temporalCompression;
        public int sampleSize;
        public Guid formatType;
        public IntPtr unkPtr;
        public int formatSize;
        public IntPtr formatPtr;
    }

    /// <summary>
    /// A LONGLONG passed by pointer (IMediaSeeking.SetPositions reads and may write it back).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class DsLong
    {
        private long Value;

        public DsLong(long value)
        {
            this.Value = value;
        }

        public static explicit operator DsLong(long value)
        {
            return new DsLong(value);
        }
    }

    /// <summary>
    /// Win32 WS_* window styles, as IVideoWindow carries them.
    /// </summary>
    [Flags]
    public enum WindowStyle
    {
        Overlapped = 0x00000000,
        Child = 0x40000000,
        Visible = 0x10000000,
        ClipSiblings = 0x04000000,
        ClipChildren = 0x02000000,
        Caption = 0x00C00000,
        Border = 0x00800000,
    }

    /// <summary>
    /// Win32 WS_EX_* extended window styles.
    /// </summary>
    [Flags]
    public enum WindowStyleEx
    {
        None = 0x00000000,
        TopMost = 0x00000008,
        Transparent = 0x00000020,
        ToolWindow = 0x00000080,
    }

    /// <summary>
    /// Win32 SW_* show states.
    /// </summary>
    public enum WindowState
    {
        Hide = 0,
        Normal = 1,
        ShowMinimized = 2,
        ShowMaximized = 3,
    }

    /// <summary>
    /// FILTER_STATE.
    /// </summary>
    public enum FilterState
    {
        Stopped = 0,
        Paused = 1,
        Running = 2
    }

    /// <summary>
    /// EC_* graph event codes (evcode.h).
    /// </summary>
    public enum EventCode
    {
        Complete = 0x01,
        UserAbort = 0x02,
        ErrorAbort = 0x03,
        Paused = 0x0E,
    }

    /// <summary>
    /// AM_SEEKING_SEEKING_FLAGS.
    /// </summary>
    [Flags]
    public enum AMSeekingSeekingFlags
    {
        NoPositioning = 0x00,
        AbsolutePositioning = 0x01,
        RelativePositioning = 0x02,
    }

    /// <summary>
    /// AM_SEEKING_SEEKING_CAPABILITIES.
    /// </summary>
    [Flags]
    public enum AMSeekingSeekingCapabilities
    {
        None = 0x00,
        CanSeekAbsolute = 0x01,
    }

    /// <summary>
    /// Major media type identifiers (uuids.h): MEDIATYPE_Video is 'vids' and MEDIATYPE_Audio 'auds'
    /// in the first group.
    /// </summary>
    public sealed class MediaType
    {
        private MediaType() { /* no instances of this class are possible */ }

        ///<summary>MEDIATYPE_Video {73646976-0000-0010-8000-00AA00389B71}</summary>
        public static readonly Guid Video = new Guid(0x73646976, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);

        ///<summary>MEDIATYPE_Audio {73647561-0000-0010-8000-00AA00389B71}</summary>
        public static readonly Guid Audio = new Guid(0x73647561, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
    }

    /// <summary>
    /// IMediaSeeking time formats (uuids.h).
    /// </summary>
    public sealed class TimeFormat
    {
        private TimeFormat() { /* no instances of this class are possible */ }

        ///<summary>TIME_FORMAT_NONE, GUID_NULL</summary>
        public static readonly Guid None = Guid.Empty;

        ///<summary>TIME_FORMAT_MEDIA_TIME {7B785574-8C82-11CF-BC0C-00AA00AC74F6}, 100-ns units</summary>
        public static readonly Guid MediaTime = new Guid(0x7B785574, 0x8C82, 0x11CF, 0xBC, 0x0C, 0x00, 0xAA, 0x00, 0xAC, 0x74, 0xF6);
    }
}
