/*
 * Enumerates ACME content that matches a sink's category, media type and format, and streams each
 * item's variant flags and metadata into an IAcmeMetadataSink. OpenAcme picks a path by apartment.
 * MTA callers share one lazily built master under a lock, and other callers get a fresh master per
 * content type. Each content type is scanned twice, first with license status filter 1 and then
 * with filter 2. For each item the sink gets New, then the decoded variant values, then every
 * metadata value, then SetEnabled and finally Done, in that order; a Done that returns false ends
 * the whole scan.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SelleVan.Common;
using ACMELib;

namespace SelleVan.AssetsManager
{
  /// <summary>
  /// This class is to adapt the method for acquire information from filesystem and convert it to internal Asset. 
  /// </summary>
  public sealed class AcmeAdapter
  {
    /// <summary>
    /// Shared ACMEmaster instance used by MTA threads.
    /// Access to it is serialized by the private lock object.
    /// </summary>
    private static readonly object _sharedAcmeLock = new object();
    /// <summary>
    /// Built on first use by GetSharedAcmeMaster and not released in this class, so it outlives
    /// each scan and is reused by later MTA scans.
    /// </summary>
    private static ACMELib.IACMEmaster _sharedAcmeMaster = null;

    public static void OpenAcme(IAcmeMetadataSink metadataSink)
    {
      if (System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.MTA)
      {
        // The lock covers the entire scan, not just fetching the master, so concurrent MTA scans
        // run one after another on the shared master.
        lock (_sharedAcmeLock)
        {
          OpenAcmeInternal(metadataSink, useSharedMaster: true);
        }
      }
      else
      {
        // No lock is needed here because each non-MTA scan builds and releases its own masters.
        OpenAcmeInternal(metadataSink, useSharedMaster: false);
      }
    }

    /// <summary>
    /// Get or create the shared ACMEmaster instance.
    /// </summary>
    private static ACMELib.IACMEmaster GetSharedAcmeMaster()
    {
      // Not locked itself; its only caller reaches it with useSharedMaster set, which happens only
      // inside the lock in OpenAcme.
      if (_sharedAcmeMaster == null)
      {
        var master = new ACMELib.ACMEmasterClass();
        // Uses the same generation, suite and language settings as the per-scan masters in
        // OpenAcmeInternal, so both paths are configured alike.
        master.SetGenerationAndVersion(ELLEMEX_2028_GENERATION, ELLEMEX2028SUITE);
        master.SetLanguageCode(LicenseHelper.Language.Name);
        _sharedAcmeMaster = master;
      }
      return _sharedAcmeMaster;
    }

    private const ushort ELLEMEX_2028_GENERATION = 2028;
    private const ushort ELLEMEX2028SUITE = 1043;

    private static void OpenAcmeInternal(IAcmeMetadataSink metadataSink, bool useSharedMaster)
    {
      // An unmapped category gives an empty list, and the method then does nothing.
      var contentTypeList = ConvertToContentType(metadataSink.CategoryType, metadataSink.MediaType);
      // Built once and reapplied on every pass of every content type.
      var includeFilters = ConvertToIncludeFilters(metadataSink.Format);

      foreach (var contentType in contentTypeList)
      {
        ACMELib.IACMEmaster acmeMaster = null;
        ACMELib.IACMEenumerateContent acmeEnumerate = null;
        // Each content type has its own try block, so a COM, SEH or argument failure is traced and
        // the loop moves on to the next content type.
        try
        {
          // The shared master is used in the MTA; otherwise a master is created for each scan.
          if (useSharedMaster)
          {
            acmeMaster = GetSharedAcmeMaster();
          }
          else
          {
            acmeMaster = new ACMELib.ACMEmasterClass();
            acmeMaster.SetGenerationAndVersion(ELLEMEX_2028_GENERATION, ELLEMEX2028SUITE);
            acmeMaster.SetLanguageCode(LicenseHelper.Language.Name);
          }
          acmeEnumerate = acmeMaster.GetEnumerateContentInterface();
          bool isEnabled = true;

          // Two passes run per content type: pass 0 uses license status filter 1 and reports its
          // items as enabled, and pass 1 uses filter 2 and reports them as disabled.
          for (uint flag = 0; flag <= 1; ++flag)
          {
            isEnabled = (flag == 0) ? true : false;
            // Content type and filters are set again on the same enumerator before each pass.
            acmeEnumerate.SetContentType(contentType);
            if (isEnabled)
            {
              acmeEnumerate.SetLicenseStatusFilter(1);
            }
            else
            {
              acmeEnumerate.SetLicenseStatusFilter(2);
            }
            if (contentType == ACMEContentType.ACME_CONTENT_TYPE_MOVIE_WIZARD)
            {
              acmeEnumerate.SetVariantIncludeFilter(3, 1);
            }
            foreach (var includeFilter in includeFilters)
            {
              acmeEnumerate.SetVariantIncludeFilter(
                (uint)includeFilter.Key,
                includeFilter.Value);
            }

            // Reset restarts enumeration for this pass, and the loop then pulls items until
            // Remaining reports none.
            acmeEnumerate.Reset();
            acmeEnumerate.Remaining();
            while (acmeEnumerate.Remaining() > 0)
            {
              _ACMEGUIDplusVariant acmeGuidplusVariant = acmeEnumerate.NextOne();
              // New must come first so the sink has a current item before any variant value or
              // metadata arrives.
              metadataSink.New(acmeGuidplusVariant.guid);
              // Variant values (aspect ratio, quality, TV system and performance) are sent before
              // the item's own metadata, so sinks can rely on seeing them first.
              ParseVariant(metadataSink, acmeGuidplusVariant);
              var acmeMetaData = acmeMaster.GetRootMetaDataInterface(ref acmeGuidplusVariant);
              // Each item has a trait made of an identifier and a token count, and one value is
              // fetched per token by identifier and index, with null values skipped. For example,
              // an item with two tokens gives up to two SetMetadata calls under the same
              // identifier.
              for (uint indexI = 0, itemCount = acmeMetaData.GetNumberOfItems(); indexI < itemCount; ++indexI)
              {
                var dataType = default(ACMEMetaDataType);
                uint itemTokenCount = 0;
                string identifyName = string.Empty;
                ACMEMetaDataToken token = default(ACMEMetaDataToken);
                acmeMetaData.GetItemTraitUnicode(
                  indexI,
                  out dataType,
                  out itemTokenCount,
                  out identifyName,
                  out token);
                for (uint indexJ = 0; indexJ < itemTokenCount; ++indexJ)
                {
                  var value = acmeMetaData.GetItemByIdentifierUnicode(identifyName, indexJ);
                  if (value != null)
                  {
                    metadataSink.SetMetadata(identifyName, value);
                  }
                }
              }
              // The metadata interface is released for each item rather than at the end of the
              // scan.
              if (acmeMetaData != null)
              {
                if (Marshal.IsComObject(acmeMetaData)) Marshal.ReleaseComObject(acmeMetaData);
                acmeMetaData = null;
              }
              // SetEnabled is called after all metadata and just before Done, so the sink applies
              // it to the finished item.
              metadataSink.SetEnabled(isEnabled);
              if (!metadataSink.Done())
              {
                // Returning here leaves every remaining pass and content type unscanned, while the
                // finally block still releases the enumerator and any per-scan master.
                return;
              }
            }
          }
        }
        catch (COMException ex)
        {
          NVTrace.ExceptionOutput(ex);
        }
        catch (SEHException ex)
        {
          NVTrace.ExceptionOutput(ex);
        }
        catch (ArgumentException ex)
        {
          NVTrace.ExceptionOutput(ex);
        }
        finally
        {
          if (acmeEnumerate != null)
          {
            if (Marshal.IsComObject(acmeEnumerate)) Marshal.ReleaseComObject(acmeEnumerate);
            acmeEnumerate = null;
          }
          // The shared master is kept for later MTA scans; only a master created for this content
          // type is released.
          if (!useSharedMaster && acmeMaster != null)
          {
            if (Marshal.IsComObject(acmeMaster)) Marshal.ReleaseComObject(acmeMaster);
            acmeMaster = null;
          }
        }
      }
    }

    /// <summary>
    /// variantKey[0] carries the resolution bits and variantKey[3] the performance bits, and both
    /// are decoded with the bit tests below.
    /// </summary>
    private static void ParseVariant(IAcmeMetadataSink metadataSink, _ACMEGUIDplusVariant acmeGuidplusVariant)
    {
      ParseResolution(metadataSink, acmeGuidplusVariant.variantKey[0]);
      ParsePerformance(metadataSink, acmeGuidplusVariant.variantKey[3]);
    }

    private static void ParsePerformance(IAcmeMetadataSink metadataSink, ushort p)
    {
      // Performance reuses the SD/HD bit test, so only bits 1 and 2 of this key affect the result.
      var performance = ParseContentQuality(p);
      metadataSink.SetMetadata(VariantKeys.Performance, performance);
    }

    private static void ParseResolution(IAcmeMetadataSink metadataSink, ushort p)
    {
      var aspectRatio = ParseAspectRatio(p);
      metadataSink.SetMetadata(VariantKeys.AspectRatio, aspectRatio);
      var quality = ParseContentQuality(p);
      metadataSink.SetMetadata(VariantKeys.Quality, quality);
      var tvFormat = ParseTvSystem(p);
      metadataSink.SetMetadata(VariantKeys.TvSystem, tvFormat);
    }

    #region ACME resolution mapping

    /// <summary>
    /// Bit 2 means SD and bit 1 means HD, and having both or neither gives Undefined. For example,
    /// 10 (8|2) gives SD and 9 (8|1) gives HD.
    /// </summary>
    private static PerformanceQuality ParseContentQuality(UInt16 p)
    {
      if ((p & 2) != 0 && (p & 1) != 0)
      {
        return PerformanceQuality.Undefined;
      }
      else if ((p & 2) != 0)
      {
        return PerformanceQuality.SD;
      }
      else if ((p & 1) != 0)
      {
        return PerformanceQuality.HD;
      }
      return PerformanceQuality.Undefined;
    }

    /// <summary>
    /// Bits 4 and 8 are tested before 1024, so 4:3 or 16:9 wins over fullscreen, and 4 with 8 gives
    /// Undefined even when 1024 is set. For example, 1026 (1024|2) gives Fullscreen.
    /// </summary>
    private static AspectRatio ParseAspectRatio(UInt16 p)
    {
      if ((p & 4) != 0 && (p & 8) != 0)
      {
        return AspectRatio.Undefined;
      }
      else if ((p & 4) != 0)
      {
        return AspectRatio.Fit_4x3;
      }
      else if ((p & 8) != 0)
      {
        return AspectRatio.Fit_16x9;
      }
      else if ((p & 1024) != 0)
      {
        return AspectRatio.Fullscreen;
      }
      return AspectRatio.Undefined;
    }

    /// <summary>
    /// Bit 256 means PAL and bit 512 means NTSC, and having both or neither gives Undefined.
    /// </summary>
    private static SampleFormat ParseTvSystem(UInt16 p)
    {
      if ((p & 256) != 0 && (p & 512) != 0)
      {
        return SampleFormat.Undefined;
      }
      else if ((p & 256) != 0)
      {
        return SampleFormat.PAL;
      }
      else if ((p & 512) != 0)
      {
        return SampleFormat.NTSC;
      }
      return SampleFormat.Undefined;
    }

    #endregion

    #region Convert To Acme Type

    /// <summary>
    /// Each value combines the resolution bits decoded above: 4 is 4:3, 9 is 16:9 with HD, 10 is
    /// 16:9 with SD, and 1026 is fullscreen with SD. Any other format returns an empty dictionary,
    /// so no resolution filter is set.
    /// </summary>
    private static Dictionary<ACMEVariantType, ushort> ConvertToIncludeFilters(AssetFormat format)
    {
      var includeFilters = new Dictionary<ACMEVariantType, ushort>();

      switch (format)
      {
        case AssetFormat.Message:
        case AssetFormat.Message_BD:
          // 4:3
          includeFilters.Add(ACMEVariantType.ACME_VARIANT_TYPE_RESOLUTION, 4);
          break;
        case AssetFormat.HDMessage:
        case AssetFormat.HD_Message_BD:
          // 16:9, HD
          includeFilters.Add(ACMEVariantType.ACME_VARIANT_TYPE_RESOLUTION, 9);
          break;
        case AssetFormat.SDMessage:
        case AssetFormat.SD_Message_BD:
          // 16:9, SD
          includeFilters.Add(ACMEVariantType.ACME_VARIANT_TYPE_RESOLUTION, 10);
          break;
        case AssetFormat.BDAVC:
        case AssetFormat.BDAVC_BDPC:
          // fullscreen, SD
          includeFilters.Add(ACMEVariantType.ACME_VARIANT_TYPE_RESOLUTION, 1026);
          break;
        default:
          break;
      }

      return includeFilters;
    }

    /// <summary>
    /// Maps a category plus media type flags to the content types to scan, in list order. Each flag
    /// test needs every bit of that flag to be set, and a category not listed gives an empty list.
    /// </summary>
    private static IList<ACMEContentType> ConvertToContentType(CategoryType categoryType, MediaTypes mediaType)
    {
      var contentTypeList = new List<ACMEContentType>();

      switch (categoryType)
      {
        case CategoryType.SampleFile:
          // Unknown widens to All here, so a sample file scan with no media type covers both video
          // and image.
          if (mediaType == MediaTypes.Unknown)
          {
            mediaType = MediaTypes.All;
          }
          if ((mediaType & MediaTypes.Video) == MediaTypes.Video)
          {
            contentTypeList.Add(ACMEContentType.ACME_CONTENT_TYPE_SAMPLE_FILE_VIDEO);
          }
          if ((mediaType & MediaTypes.Image) == MediaTypes.Image)
          {
            contentTypeList.Add(ACMEContentType.ACME_CONTENT_TYPE_SAMPLE_FILE_IMAGE);
          }
          break;

        case CategoryType.MovieWizardTemplate:
          contentTypeList.Add(ACMEContentType.ACME_CONTENT_TYPE_MOVIE_WIZARD);
          break;

        case CategoryType.PictureInPictureTemplate:
          contentTypeList.Add(ACMEContentType.ACME_CONTENT_TYPE_PIC_IN_PIC);
          break;

        case CategoryType.Music:
          // Music has no widening from Unknown to All, so the given flags are tested as they
          // stand.
          if ((mediaType & MediaTypes.Music) == MediaTypes.Music)
          {
            contentTypeList.Add(ACMEContentType.ACME_CONTENT_TYPE_MUSIC);
          }
          if ((mediaType & MediaTypes.Audio) == MediaTypes.Audio)
          {
            contentTypeList.Add(ACMEContentType.ACME_CONTENT_TYPE_AUDIO);
          }
          break;

        case CategoryType.GraphicObject:
        case CategoryType.Background:
          contentTypeList.Add(ACMEContentType.ACME_CONTENT_TYPE_GRAPHICS);
          break;

        case CategoryType.VideoEffect:
        case CategoryType.AudioEffect:
          // Effects widen Unknown to All in the same way as sample files, so both effect kinds are
          // scanned.
          if (mediaType == MediaTypes.Unknown)
          {
            mediaType = MediaTypes.All;
          }
          if ((mediaType & MediaTypes.VideoEffect) == MediaTypes.VideoEffect)
          {
            contentTypeList.Add(ACMEContentType.ACME_CONTENT_TYPE_VIDEO_FX);
          }
          if ((mediaType & MediaTypes.AudioEffect) == MediaTypes.AudioEffect)
          {
            contentTypeList.Add(ACMEContentType.ACME_CONTENT_TYPE_AUDIO_FX);
          }
          break;

        case CategoryType.Transition:
          contentTypeList.Add(ACMEContentType.ACME_CONTENT_TYPE_TRANSITION);
          break;
      }

      return contentTypeList;
    }

    #endregion
  }
}
