using System;
using System.Collections.ObjectModel;
using System.Windows;
using Ellemex.License;
using SelleVan.Utilities.Logging;

namespace SelleVan.Utilities.ExternalFunction
{
    public interface IExternalFunctionManager
    {
        IMediaDetector GetMediaDetector();
        ILicenseManager GetLicenseManager();
        /// <summary>
        /// Scene detection may be cancelled through CancelSceneDetection; silenceMode is passed
        /// through to the host unchanged.
        /// </summary>
        Collection<ClipInfo> OnNotifySceneDetection(string filePath, ClipInfo itemInfo, bool silenceMode);
        void CancelSceneDetection();
        Collection<ClipInfo> OnNotifyMusicDetection(string filePath, ClipInfo itemInfo);
        Collection<ClipInfo> OnNotifyCommercialDetection(string filePath, ClipInfo itemInfo);
        Collection<ImportFileInfo> OnNotifyImportFromSources(string importType);
        Collection<DeviceInfo> OnNotifyGetDeviceNameList(string importType);
        void Trace(string text);
        /// <summary>
        /// Both arguments are passed by reference: the host may replace the path with a located
        /// file and report through isLoaded whether it was loaded.
        /// </summary>
        void OnNotifyMissingFile(ref string fullName, ref bool isLoaded);
        /// <summary>
        /// Path of the project file the host has open; empty when there is none.
        /// </summary>
        string GetNVProjectPath();
        /// <summary>
        /// Path of a thumbnail picture the host made for the media file; null or empty when it has
        /// none.
        /// </summary>
        string GetThumbnail(string fileName);
    }

    public interface ILicenseManager
    {
        int GetLimitation(LicenseLimitationId limitationId);

        /// <summary>
        /// The overload with addToAdvertise lets the caller decide whether hitting this limit
        /// should be recorded for the advertise list.
        /// </summary>
        int GetLimitation(LicenseLimitationId limitationId, bool addToAdvertise);

        int GetLimitationGlobal(LicenseLimitationId limitationId);

        void ShowLimitationMessage(LicenseLimitationId limitationId, IntPtr parentWindowHandle);

        bool IsApplicationAllowed(EllemexApplicationId appId);

        bool IsApplicationInstalled(EllemexApplicationId appId);

        void ShowApplicationMessage(EllemexApplicationId appId, IntPtr parentWindowHandle);

        void ResetAdvertiseSession();

        /// <summary>
        /// Returns the limits collected since the last ResetAdvertiseSession; showAdvertise is
        /// forwarded to the host.
        /// </summary>
        LicenseLimitationId[] GetInterceptedLimitationList(bool showAdvertise);

        EllemexApplicationVariant GetApplicationVariant();

        bool IsLimitationVisible(LicenseLimitationId id);

        bool IsTrialVersion();

        bool OpenWebLink(int webLinkId);
    }

    public interface IMediaDetector
    {
        ExternalMediaInfo GetMediaInfo(string fileName);
    }
    /// <summary>
    /// Video sample format types.
    /// </summary>
    [Flags]
    public enum SampleFormatTypes
    {
        None = 0x00,            // Not detected
        Progressive = 0x01,     // Progressive type
        InterlaceTopFirst = 0x02,     // Interlace type
        InterlaceBottomFirst = 0x04      // Interlace type
    }
}
