// Stand-in for the host program's external functions (src's IExternalFunctionManager, ILicenseManager, IMediaDetector): a licence manager that refuses everything, media info from the NEE media detector, thumbnails from the NEE media grabber, no host dialogs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using Ellemex.License;
using NEE;
using SelleVan.Utilities.ExternalFunction;

namespace SelleVan.Stubs.Host
{
    /// <summary>
    /// Registered by the program's start through Router.ExternalFunctionManager.
    /// </summary>
    public class HostExternalFunctionManager : IExternalFunctionManager
    {
        private readonly ILicenseManager _licenseManager;
        private readonly IMediaDetector _mediaDetector = new HostMediaDetector();

        public HostExternalFunctionManager()
            : this(new RefusingLicenseManager())
        {
        }

        /// <summary>With another licence manager (a test's purchase stand-in).</summary>
        public HostExternalFunctionManager(ILicenseManager licenseManager)
        {
            _licenseManager = licenseManager;
        }

        public IMediaDetector GetMediaDetector()
        {
            return _mediaDetector;
        }

        public ILicenseManager GetLicenseManager()
        {
            return _licenseManager;
        }

        // The host's detection, import and device dialogs: there is no host user interface here, so
        // they find nothing.
        public Collection<ClipInfo> OnNotifySceneDetection(string filePath, ClipInfo itemInfo, bool silenceMode)
        {
            return new Collection<ClipInfo>();
        }

        public void CancelSceneDetection()
        {
        }

        public Collection<ClipInfo> OnNotifyMusicDetection(string filePath, ClipInfo itemInfo)
        {
            return new Collection<ClipInfo>();
        }

        public Collection<ClipInfo> OnNotifyCommercialDetection(string filePath, ClipInfo itemInfo)
        {
            return new Collection<ClipInfo>();
        }

        public Collection<ImportFileInfo> OnNotifyImportFromSources(string importType)
        {
            return new Collection<ImportFileInfo>();
        }

        public Collection<DeviceInfo> OnNotifyGetDeviceNameList(string importType)
        {
            return new Collection<DeviceInfo>();
        }

        public void Trace(string text)
        {
            System.Diagnostics.Trace.WriteLine(text);
        }

        /// <summary>No one is asked to locate the file: it stays missing.</summary>
        public void OnNotifyMissingFile(ref string fullName, ref bool isLoaded)
        {
            isLoaded = false;
        }

        /// <summary>The host has no project open.</summary>
        public string GetNVProjectPath()
        {
            return string.Empty;
        }

        /// <summary>
        /// The first frame of the file's first video or image stream, grabbed by the NEE grabber at the
        /// stream's size and written to a BMP file in the temp folder; none for a file without a picture.
        /// </summary>
        public string GetThumbnail(string fileName)
        {
            INeMediaInfo mediaInfo = new NeMediaDetectorClass().GetMediaInfo(fileName, null);
            for (uint i = 0; i < mediaInfo.StreamsCount; i++)
            {
                INeStreamInfo stream = mediaInfo.GetStreamInfo(i);
                if (stream.Type != NMDStreamType.NMDST_Video && stream.Type != NMDStreamType.NMDST_Image)
                    continue;
                bool isVideo = stream.Type == NMDStreamType.NMDST_Video;
                var grabber = new NeMediaGrabberClass
                {
                    FrameWidth = (uint)(isVideo ? stream.VideoInfo.lWidth : stream.ImageInfo.lWidth),
                    FrameHeight = (uint)(isVideo ? stream.VideoInfo.lHeight : stream.ImageInfo.lHeight)
                };
                grabber.GrabbingFromMediaFile(fileName, (int)i);
                IStream frameData = grabber.Grab(0).frameData;
                frameData.Stat(out STATSTG stat, 1);
                byte[] data = new byte[stat.cbSize];
                frameData.Read(data, data.Length, IntPtr.Zero);
                string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bmp");
                File.WriteAllBytes(path, data);
                return path;
            }
            return null;
        }
    }

    /// <summary>
    /// Nothing is licensed or purchased: every limitation is 0, no application is allowed or
    /// installed, and the variant is the Essential trial. The limits hit with addToAdvertise are
    /// kept until ResetAdvertiseSession.
    /// </summary>
    public class RefusingLicenseManager : ILicenseManager
    {
        private readonly List<LicenseLimitationId> _intercepted = new List<LicenseLimitationId>();

        public int GetLimitation(LicenseLimitationId limitationId)
        {
            return GetLimitation(limitationId, false);
        }

        public int GetLimitation(LicenseLimitationId limitationId, bool addToAdvertise)
        {
            if (addToAdvertise)
            {
                lock (_intercepted)
                {
                    if (!_intercepted.Contains(limitationId))
                        _intercepted.Add(limitationId);
                }
            }
            return 0;
        }

        public int GetLimitationGlobal(LicenseLimitationId limitationId)
        {
            return 0;
        }

        /// <summary>There is no host window to show the message in; the limitation stays.</summary>
        public void ShowLimitationMessage(LicenseLimitationId limitationId, IntPtr parentWindowHandle)
        {
        }

        public bool IsApplicationAllowed(EllemexApplicationId appId)
        {
            return false;
        }

        public bool IsApplicationInstalled(EllemexApplicationId appId)
        {
            return false;
        }

        public void ShowApplicationMessage(EllemexApplicationId appId, IntPtr parentWindowHandle)
        {
        }

        public void ResetAdvertiseSession()
        {
            lock (_intercepted)
            {
                _intercepted.Clear();
            }
        }

        public LicenseLimitationId[] GetInterceptedLimitationList(bool showAdvertise)
        {
            lock (_intercepted)
            {
                return _intercepted.ToArray();
            }
        }

        public EllemexApplicationVariant GetApplicationVariant()
        {
            return EllemexApplicationVariant.Essential;
        }

        /// <summary>A refused feature is shown as locked rather than hidden.</summary>
        public bool IsLimitationVisible(LicenseLimitationId id)
        {
            return true;
        }

        public bool IsTrialVersion()
        {
            return true;
        }

        /// <summary>No shop is reachable from here.</summary>
        public bool OpenWebLink(int webLinkId)
        {
            return false;
        }
    }

    /// <summary>
    /// The host's media detection, through the NEE media detector: which streams the file has and
    /// how long they last (100-ns units, -1 when the file has no such stream). Nothing here knows of
    /// DRM, slideshows or licence limits a file would need.
    /// </summary>
    public class HostMediaDetector : IMediaDetector
    {
        public ExternalMediaInfo GetMediaInfo(string fileName)
        {
            INeMediaInfo mediaInfo = new NeMediaDetectorClass().GetMediaInfo(fileName, null);
            var result = new ExternalMediaInfo();
            for (uint i = 0; i < mediaInfo.StreamsCount; i++)
            {
                INeStreamInfo stream = mediaInfo.GetStreamInfo(i);
                if (stream.Type == NMDStreamType.NMDST_Video)
                {
                    result.HasVideo = true;
                    result.VideoDuration = Math.Max(result.VideoDuration, stream.Duration);
                    if (stream.VideoInfo.frameStruct == NMDFrameStruct.NMD_FRM_PROGRESSIVE)
                        result.SampleFormatType = SampleFormatTypes.Progressive;
                }
                else if (stream.Type == NMDStreamType.NMDST_Audio)
                {
                    result.HasAudio = true;
                    result.AudioDuration = Math.Max(result.AudioDuration, stream.Duration);
                }
            }
            return result;
        }
    }
}
