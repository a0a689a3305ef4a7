// Stand-in for the ACME content manager (COM ACMELib): the content packages and their licence status, with nothing bought and nothing installed.
using System;
using Ellemex.License;

namespace ACMELib
{
    public enum ACMEContentType
    {
        ACME_CONTENT_TYPE_SAMPLE_FILE_VIDEO,
        ACME_CONTENT_TYPE_SAMPLE_FILE_IMAGE,
        ACME_CONTENT_TYPE_MOVIE_WIZARD,
        ACME_CONTENT_TYPE_PIC_IN_PIC,
        ACME_CONTENT_TYPE_MUSIC,
        ACME_CONTENT_TYPE_AUDIO,
        ACME_CONTENT_TYPE_GRAPHICS,
        ACME_CONTENT_TYPE_VIDEO_FX,
        ACME_CONTENT_TYPE_AUDIO_FX,
        ACME_CONTENT_TYPE_TRANSITION
    }

    /// <summary>Index into _ACMEGUIDplusVariant.variantKey.</summary>
    public enum ACMEVariantType
    {
        ACME_VARIANT_TYPE_RESOLUTION = 0
    }

    public enum ACMEMetaDataType
    {
    }

    public enum ACMEMetaDataToken
    {
    }

    public enum ACMEPackageFamilies
    {
    }

    [Flags]
    public enum ACMEPackageStatusFlags : uint
    {
        ACME_PACKAGE_NOT_INSTALLED = 4
    }

    public struct _ACMEGUIDplusVariant
    {
        public Guid guid;
        public ushort[] variantKey;
    }

    public interface IACMEmetaData
    {
        uint GetNumberOfItems();
        void GetItemTraitUnicode(uint index, out ACMEMetaDataType dataType, out uint tokenCount, out string identifier, out ACMEMetaDataToken token);
        object GetItemByIdentifierUnicode(string identifier, uint tokenIndex);
    }

    public interface IACMEenumerateContent
    {
        void SetContentType(ACMEContentType contentType);
        /// <summary>1: licensed content only, 2: unlicensed only.</summary>
        void SetLicenseStatusFilter(uint status);
        void SetVariantIncludeFilter(uint variantType, ushort value);
        void Reset();
        uint Remaining();
        _ACMEGUIDplusVariant NextOne();
    }

    public interface IACMEcontentStatus
    {
        uint GetPackageStatus(uint packageFamily);
        uint GetSinglePackageStatus(EllemexApplicationId appId);
    }

    public interface IACMEmaster
    {
        void SetGenerationAndVersion(ushort generation, ushort version);
        void SetLanguageCode(string languageCode);
        IACMEenumerateContent GetEnumerateContentInterface();
        IACMEmetaData GetRootMetaDataInterface(ref _ACMEGUIDplusVariant content);
        IACMEcontentStatus GetContentStatusInterface();
    }

    /// <summary>
    /// No content package is installed, so every enumeration is empty, whatever its filters, and
    /// every package and family reports "not installed".
    /// </summary>
    public class ACMEmasterClass : IACMEmaster, IACMEenumerateContent, IACMEcontentStatus
    {
        public void SetGenerationAndVersion(ushort generation, ushort version)
        {
        }

        public void SetLanguageCode(string languageCode)
        {
        }

        public IACMEenumerateContent GetEnumerateContentInterface()
        {
            return this;
        }

        public IACMEmetaData GetRootMetaDataInterface(ref _ACMEGUIDplusVariant content)
        {
            throw new ArgumentException("No installed content " + content.guid, "content");
        }

        public IACMEcontentStatus GetContentStatusInterface()
        {
            return this;
        }

        public void SetContentType(ACMEContentType contentType)
        {
        }

        public void SetLicenseStatusFilter(uint status)
        {
        }

        public void SetVariantIncludeFilter(uint variantType, ushort value)
        {
        }

        public void Reset()
        {
        }

        public uint Remaining()
        {
            return 0;
        }

        public _ACMEGUIDplusVariant NextOne()
        {
            throw new InvalidOperationException("No content remains.");
        }

        public uint GetPackageStatus(uint packageFamily)
        {
            return (uint)ACMEPackageStatusFlags.ACME_PACKAGE_NOT_INSTALLED;
        }

        public uint GetSinglePackageStatus(EllemexApplicationId appId)
        {
            return (uint)ACMEPackageStatusFlags.ACME_PACKAGE_NOT_INSTALLED;
        }
    }
}
