/*
 * DirectShow COM interfaces (strmif.h, control.h, amvideo.h) that the players call, with the IIDs
 * and the method order of the SDK headers. A COM vtable is laid out by declaration order, so every
 * method up to the last one called is declared, the earlier unused ones as placeholders that keep
 * their slot; methods after the last one called are left out.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace SelleVan.Editing.Interop
{
    /// <summary>
    /// CLSID_FilterGraph, the filter graph manager.
    /// </summary>
    [ComImport, Guid("e436ebb3-524f-11ce-9f53-0020af0ba770")]
    public class FilterGraph
    {
    }

    /// <summary>
    /// IBaseFilter (with the IPersist and IMediaFilter slots it inherits), up to EnumPins.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("56a86895-0ad4-11ce-b03a-0020af0ba770")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBaseFilter
    {
        // IPersist and IMediaFilter: placeholders
        [PreserveSig] int GetClassID(out Guid pClassID);
        [PreserveSig] int Stop();
        [PreserveSig] int Pause();
        [PreserveSig] int Run(long tStart);
        [PreserveSig] int GetState(int dwMilliSecsTimeout, out FilterState filtState);
        [PreserveSig] int SetSyncSource(IntPtr pClock);
        [PreserveSig] int GetSyncSource(out IntPtr pClock);

        [PreserveSig]
        int EnumPins(out IEnumPins ppEnum);
    }

    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("56a86892-0ad4-11ce-b03a-0020af0ba770")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumPins
    {
        /// <summary>
        /// Returns S_OK (0) when cPins pins were fetched; pcFetched may be zero when cPins is 1.
        /// </summary>
        [PreserveSig]
        int Next(int cPins, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IPin[] ppPins, IntPtr pcFetched);
    }

    /// <summary>
    /// IPin, up to EnumMediaTypes.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("56a86891-0ad4-11ce-b03a-0020af0ba770")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPin
    {
        // placeholders
        [PreserveSig] int Connect(IPin pReceivePin, AMMediaType pmt);
        [PreserveSig] int ReceiveConnection(IPin pReceivePin, AMMediaType pmt);
        [PreserveSig] int Disconnect();
        [PreserveSig] int ConnectedTo(out IPin ppPin);
        [PreserveSig] int ConnectionMediaType([Out] AMMediaType pmt);
        [PreserveSig] int QueryPinInfo(IntPtr pInfo);

        [PreserveSig]
        int QueryDirection(out PinDirection pPinDir);

        // placeholders
        [PreserveSig] int QueryId([MarshalAs(UnmanagedType.LPWStr)] out string Id);
        [PreserveSig] int QueryAccept(AMMediaType pmt);

        [PreserveSig]
        int EnumMediaTypes(out IEnumMediaTypes ppEnum);
    }

    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("89c31040-846b-11ce-97d3-00aa0055595a")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumMediaTypes
    {
        /// <summary>
        /// Each fetched entry is an AM_MEDIA_TYPE allocated with CoTaskMemAlloc that the caller frees.
        /// </summary>
        [PreserveSig]
        int Next(int cMediaTypes, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IntPtr[] ppMediaTypes, IntPtr pcFetched);
    }

    /// <summary>
    /// IFilterGraph, up to Disconnect.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("56a8689f-0ad4-11ce-b03a-0020af0ba770")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFilterGraph
    {
        [PreserveSig]
        int AddFilter([In] IBaseFilter pFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string pName);

        [PreserveSig]
        int RemoveFilter([In] IBaseFilter pFilter);

        // placeholder
        [PreserveSig] int EnumFilters(out IntPtr ppEnum);

        [PreserveSig]
        int FindFilterByName([In, MarshalAs(UnmanagedType.LPWStr)] string pName, out IBaseFilter ppFilter);

        [PreserveSig]
        int ConnectDirect([In] IPin ppinOut, [In] IPin ppinIn, [In] AMMediaType pmt);

        // placeholder
        [PreserveSig] int Reconnect([In] IPin ppin);

        [PreserveSig]
        int Disconnect([In] IPin ppin);
    }

    /// <summary>
    /// IGraphBuilder derives from IFilterGraph; the players only call the IFilterGraph methods,
    /// which the runtime reaches through the IFilterGraph interface of the same object.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("56a868a9-0ad4-11ce-b03a-0020af0ba770")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGraphBuilder : IFilterGraph
    {
    }

    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("56a868a6-0ad4-11ce-b03a-0020af0ba770")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFileSourceFilter
    {
        /// <summary>
        /// A null media type lets the source expose all its streams.
        /// </summary>
        [PreserveSig]
        int Load([In, MarshalAs(UnmanagedType.LPWStr)] string pszFileName, [In] AMMediaType pmt);
    }

    /// <summary>
    /// IMediaControl (dual), up to GetState.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("56a868b1-0ad4-11ce-b03a-0020af0ba770")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IMediaControl
    {
        [PreserveSig]
        int Run();

        [PreserveSig]
        int Pause();

        [PreserveSig]
        int Stop();

        [PreserveSig]
        int GetState([In] int msTimeout, [Out] out FilterState pfs);
    }

    /// <summary>
    /// IMediaEventEx (dual) with the IMediaEvent slots it inherits, up to SetNotifyWindow.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("56a868c0-0ad4-11ce-b03a-0020af0ba770")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IMediaEventEx
    {
        // placeholder
        [PreserveSig] int GetEventHandle(out IntPtr hEvent);

        [PreserveSig]
        int GetEvent(out EventCode lEventCode, out IntPtr lParam1, out IntPtr lParam2, int msTimeout);

        // placeholders
        [PreserveSig] int WaitForCompletion(int msTimeout, out EventCode pEvCode);
        [PreserveSig] int CancelDefaultHandling(EventCode lEvCode);
        [PreserveSig] int RestoreDefaultHandling(EventCode lEvCode);

        [PreserveSig]
        int FreeEventParams(EventCode lEvCode, IntPtr lParam1, IntPtr lParam2);

        [PreserveSig]
        int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData);
    }

    /// <summary>
    /// IMediaSeeking, up to GetRate.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("36b73880-c2c8-11cf-8b46-00805f6cef60")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaSeeking
    {
        [PreserveSig]
        int GetCapabilities(out AMSeekingSeekingCapabilities pCapabilities);

        // placeholders
        [PreserveSig] int CheckCapabilities(ref AMSeekingSeekingCapabilities pCapabilities);
        [PreserveSig] int IsFormatSupported([In, MarshalAs(UnmanagedType.LPStruct)] Guid pFormat);
        [PreserveSig] int QueryPreferredFormat(out Guid pFormat);
        [PreserveSig] int GetTimeFormat(out Guid pFormat);
        [PreserveSig] int IsUsingTimeFormat([In, MarshalAs(UnmanagedType.LPStruct)] Guid pFormat);

        [PreserveSig]
        int SetTimeFormat([In, MarshalAs(UnmanagedType.LPStruct)] Guid pFormat);

        [PreserveSig]
        int GetDuration(out long pDuration);

        // placeholder
        [PreserveSig] int GetStopPosition(out long pStop);

        [PreserveSig]
        int GetCurrentPosition(out long pCurrent);

        [PreserveSig]
        int ConvertTimeFormat(out long pTarget, [In, MarshalAs(UnmanagedType.LPStruct)] Guid pTargetFormat,
                              long Source, [In, MarshalAs(UnmanagedType.LPStruct)] Guid pSourceFormat);

        [PreserveSig]
        int SetPositions([In, Out] DsLong pCurrent, AMSeekingSeekingFlags dwCurrentFlags,
                         [In, Out] DsLong pStop, AMSeekingSeekingFlags dwStopFlags);

        // placeholders
        [PreserveSig] int GetPositions(out long pCurrent, out long pStop);
        [PreserveSig] int GetAvailable(out long pEarliest, out long pLatest);

        [PreserveSig]
        int SetRate(double dRate);

        [PreserveSig]
        int GetRate(out double pdRate);
    }

    /// <summary>
    /// IBasicAudio (dual): volume in hundredths of a decibel, balance from -10000 to 10000.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("56a868b3-0ad4-11ce-b03a-0020af0ba770")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBasicAudio
    {
        [PreserveSig]
        int put_Volume(int lVolume);

        [PreserveSig]
        int get_Volume(out int plVolume);

        [PreserveSig]
        int put_Balance(int lBalance);

        [PreserveSig]
        int get_Balance(out int plBalance);
    }

    /// <summary>
    /// IBasicVideo (dual), up to get_VideoHeight.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("56a868b5-0ad4-11ce-b03a-0020af0ba770")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBasicVideo
    {
        // placeholders
        [PreserveSig] int get_AvgTimePerFrame(out double pAvgTimePerFrame);
        [PreserveSig] int get_BitRate(out int pBitRate);
        [PreserveSig] int get_BitErrorRate(out int pBitErrorRate);

        [PreserveSig]
        int get_VideoWidth(out int pVideoWidth);

        [PreserveSig]
        int get_VideoHeight(out int pVideoHeight);
    }

    /// <summary>
    /// IQualProp: a renderer's quality counters.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity]
    [Guid("1bd0ecb0-f8e2-11ce-aac6-0020af0b99a3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IQualProp
    {
        [PreserveSig]
        int get_FramesDroppedInRenderer(out int pcFrames);

        [PreserveSig]
        int get_FramesDrawn(out int pcFramesDrawn);

        [PreserveSig]
        int get_AvgFrameRate(out int piAvgFrameRate);

        [PreserveSig]
        int get_Jitter(out int iJitter);

        [PreserveSig]
        int get_AvgSyncOffset(out int piAvg);

        [PreserveSig]
        int get_DevSyncOffset(out int piDev);
    }

    /// <summary>
    /// Target control of the engine's resize filter (NeResizeFilter): output size, display aspect,
    /// scaling method and frame placement. Its COM identity comes with the engine.
    /// </summary>
    public interface INeResize
    {
        int SetTarget(int width, int height, int aspectX, int aspectY, NeResizeMethod method, NeFramePlacement placement);
    }
}
