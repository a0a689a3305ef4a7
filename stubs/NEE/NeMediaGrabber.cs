// Stand-in for the NEE media grabber (NeMediaGrabberClass, NMDGrabbedFrame): a renderer, so it hands back a blank frame of the asked size and pixel format.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace NEE
{
    public enum NMDPixelFormat
    {
        NMDPF_ARGB,
        NMD_PIXEL_FMT_RGB24
    }

    /// <summary>
    /// Kind of a grabbed frame; both spellings name the picture frame.
    /// </summary>
    public enum NMDFrameType
    {
        NMDFT_Unknown,
        NMDFT_Image,
        NMD_FRAME_TYPE_VIDEO = NMDFT_Image
    }

    public struct NMDGrabbedFrame
    {
        public NMDFrameType Type;
        /// <summary>The frame as an image file (BMP).</summary>
        public IStream frameData;
    }

    public interface INeMediaGrabber
    {
        NMDPixelFormat FrameColor { get; set; }
        uint FrameWidth { get; set; }
        uint FrameHeight { get; set; }
        bool IsSkipBlackVideo { get; set; }
        bool EnableRotation { get; set; }
        void GrabbingFromMediaFile(string fileName, int streamIndex);
        void GrabbingFromTimelineGroup(NeTimelineGroup group);
        NMDGrabbedFrame Grab(long position);
    }

    public interface INeMediaGrabberEx
    {
        int GrabTimeout { get; set; }
    }

    public class NeMediaGrabberClass : INeMediaGrabber, INeMediaGrabberEx
    {
        private object _source;

        public NMDPixelFormat FrameColor { get; set; }

        public uint FrameWidth { get; set; }

        public uint FrameHeight { get; set; }

        public bool IsSkipBlackVideo { get; set; }

        public bool EnableRotation { get; set; }

        public int GrabTimeout { get; set; }

        public void GrabbingFromMediaFile(string fileName, int streamIndex)
        {
            if (!File.Exists(fileName))
            {
                throw new COMException("Cannot open media file " + fileName, unchecked((int)0x80070002));
            }
            _source = fileName;
        }

        public void GrabbingFromTimelineGroup(NeTimelineGroup group)
        {
            if (group == null)
            {
                throw new COMException("No timeline group", unchecked((int)0x80004003));
            }
            _source = group;
        }

        /// <summary>
        /// The position argument is never read, so every call yields the same black picture of the
        /// current FrameWidth, FrameHeight and FrameColor, while a grabber in the engine returns
        /// the picture found at that position of its source.
        /// </summary>
        public NMDGrabbedFrame Grab(long position)
        {
            if (_source == null)
            {
                throw new COMException("The grabber has no source", unchecked((int)0x8000FFFF));
            }
            if (FrameWidth == 0 || FrameHeight == 0)
            {
                throw new COMException("No frame size", unchecked((int)0x80070057));
            }

            return new NMDGrabbedFrame
            {
                Type = NMDFrameType.NMDFT_Image,
                frameData = new NeByteStream(BlankBitmap((int)FrameWidth, (int)FrameHeight, FrameColor == NMDPixelFormat.NMDPF_ARGB ? 32 : 24))
            };
        }

        /// <summary>
        /// A black bottom-up BMP of the given size and bit count (24 or 32).
        /// </summary>
        private static byte[] BlankBitmap(int width, int height, int bitCount)
        {
            int stride = ((width * bitCount + 31) / 32) * 4;
            int imageSize = stride * height;
            byte[] data = new byte[54 + imageSize];
            using (BinaryWriter writer = new BinaryWriter(new MemoryStream(data)))
            {
                writer.Write((byte)'B');
                writer.Write((byte)'M');
                writer.Write(data.Length);
                writer.Write(0);
                writer.Write(54);
                writer.Write(40);
                writer.Write(width);
                writer.Write(height);
                writer.Write((short)1);
                writer.Write((short)bitCount);
                writer.Write(0);
                writer.Write(imageSize);
                writer.Write(2835);
                writer.Write(2835);
                writer.Write(0);
                writer.Write(0);
            }
            if (bitCount == 32)
            {
                for (int i = 54 + 3; i < data.Length; i += 4)
                {
                    data[i] = 0xFF;
                }
            }
            return data;
        }
    }

    /// <summary>
    /// An IStream over a byte array, as the engine hands out frame data.
    /// </summary>
    internal class NeByteStream : IStream
    {
        private readonly MemoryStream _stream;

        internal NeByteStream(byte[] data)
        {
            _stream = new MemoryStream(data);
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int read = _stream.Read(pv, 0, cb);
            if (pcbRead != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbRead, read);
            }
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            _stream.Write(pv, 0, cb);
            if (pcbWritten != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbWritten, cb);
            }
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            long position = _stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero)
            {
                Marshal.WriteInt64(plibNewPosition, position);
            }
        }

        public void SetSize(long libNewSize)
        {
            _stream.SetLength(libNewSize);
        }

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            byte[] buffer = new byte[Math.Min(cb, _stream.Length - _stream.Position)];
            int read = _stream.Read(buffer, 0, buffer.Length);
            pstm.Write(buffer, read, IntPtr.Zero);
            if (pcbRead != IntPtr.Zero)
            {
                Marshal.WriteInt64(pcbRead, read);
            }
            if (pcbWritten != IntPtr.Zero)
            {
                Marshal.WriteInt64(pcbWritten, read);
            }
        }

        public void Commit(int grfCommitFlags)
        {
        }

        public void Revert()
        {
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
        }

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            pstatstg = new STATSTG { type = 2, cbSize = _stream.Length };
        }

        /// <summary>
        /// Under the COM IStream contract a clone shares the original's bytes and starts at the
        /// original's seek position. Here the clone gets its own copy of the bytes and starts at
        /// offset zero, so writes through one never show in the other.
        /// </summary>
        public void Clone(out IStream ppstm)
        {
            ppstm = new NeByteStream(_stream.ToArray());
        }
    }
}
