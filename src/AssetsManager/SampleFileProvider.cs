/*
 * Keeps two lists of sample file entries, one for video and one for images, where each entry ties
 * a file path to an asset format and a sample name. Entries are added by AddToLibrary, either from
 * a file name whose format markers are read by FormatDetector or from explicit format factors, and
 * they are removed only all at once by ClearSampleFileLibrary. PrepareSampleAssets must run for a
 * format before GetSampleFiles can return anything for it. It loads the FileAsset of each matching
 * entry through MediaAssetManager, and GetSampleFiles skips entries whose asset is still null.
 * GetSampleFiles hands out clones, optionally carrying names, durations and clip edits over from
 * earlier sample assets, while the tag methods redirect each sample's tags to its PAL_4_3 file.
 */
using System;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using SelleVan.Common;
using SelleVan.Assets;


namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Provide a collection of sample file information.
    /// </summary>
    public class SampleFileProvider
    {
        /// <summary>
        /// An image file is added once for every format it fits, so one path can appear in several
        /// image entries; a video file gets a single entry.
        /// </summary>
        private Collection<SampleFileEntry> _videoSamples = new Collection<SampleFileEntry>();
        private Collection<SampleFileEntry> _imageSamples = new Collection<SampleFileEntry>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SampleFileProvider"/> class with default parameters.
        /// </summary>
        public SampleFileProvider()
        {
        }

        /// <summary>
        /// Get all the sample files for specific media type and asset format.
        /// </summary>
        /// <param name="format">The project asset format.</param>
        /// <param name="mediaType">The media's type (image or video?).</param>
        /// <returns>A collection of <see cref="FileAsset"/> objects meeting the criterias.</returns>
        public IList<FileAsset> GetSampleFiles(AssetFormat format, MediaTypes mediaType)
        {
            return GetSampleFiles(format, mediaType, null);
        }

        /// <summary>
        /// Get all the sample files for specific media type and asset format.
        /// </summary>
        /// <param name="format">The project asset format.</param>
        /// <param name="mediaType">The media's type (image or video?).</param>
        /// <param name="oldAssets"></param>
        /// <returns>A collection of <see cref="FileAsset"/> objects meeting the criterias.</returns>
        public IList<FileAsset> GetSampleFiles(AssetFormat format, MediaTypes mediaType, Collection<Asset> oldAssets)
        {
            // 16:9 SD formats are served by the HD samples: a request for NTSC_16_9_SD looks for
            // NTSC_16_9_HD entries, so entries stored with a 16:9 SD format are never returned
            // here.
            if (format == AssetFormat.NTSC_16_9_SD)
                format = AssetFormat.NTSC_16_9_HD;
            else if (format == AssetFormat.PAL_16_9_SD)
                format = AssetFormat.PAL_16_9_HD;

            Collection<SampleFileEntry> currentSamples = null;
            // Media types other than Image and Video leave currentSamples null, and the result is
            // an empty list.
            switch (mediaType)
            {
                case MediaTypes.Image:
                    currentSamples = _imageSamples;
                    break;
                case MediaTypes.Video:
                    currentSamples = _videoSamples;
                    break;
            }
			
            List<FileAsset> ret = new List<FileAsset>();
            if (null != currentSamples)
            {
                foreach (SampleFileEntry entry in currentSamples)
                {
                    // An entry is used only if PrepareSampleAssets has loaded its asset and the
                    // loaded asset's media type matches the requested one.
                    if (entry.Format == format && entry.fileAsset != null
                        && entry.fileAsset.MediaType == mediaType)
                    {
                        // A null from the clone step, for example when no old asset matches, drops
                        // this sample from the result.
                        FileAsset asset = GetCloneSampleAsset(entry, oldAssets);
                        if (null != asset)
                            ret.Add(asset);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Get a clone of sample asset, but retore assetID, filter info, etc from oldAssets.
        /// </summary>
        /// <param name="sampleFile"></param>
        /// <param name="oldAssets"></param>
        /// <returns></returns>
        private FileAsset GetCloneSampleAsset(SampleFileEntry sampleFile, Collection<Asset> oldAssets)
        {
            if (null == sampleFile)
            {
                return null;
            }

            FileAsset currentSampleAsset = null;
            // Without old assets each sample is a plain clone. With them, a sample is cloned only
            // when an old asset is a sample file with the same sample name, so a non-null but
            // empty collection yields null.
            if (null == oldAssets)
            {
                currentSampleAsset = sampleFile.fileAsset.Clone() as FileAsset;
            }
            else
            {
                foreach (FileAsset oldSampleAsset in oldAssets)
                {
                    if (null != oldSampleAsset && oldSampleAsset.IsSampleFile
                        && this.HasSameSampleName(sampleFile, oldSampleAsset))
                    {
                        // The clone is made inside the loop, so if several old assets match, the
                        // last match supplies the state that MakeShadow copies.
                        currentSampleAsset = sampleFile.fileAsset.Clone() as FileAsset;
                        if (null != currentSampleAsset)
                        {
                            MakeShadow(currentSampleAsset, oldSampleAsset);
                        }
                    }
                }
            }

            if (currentSampleAsset != null)
            {
                // A thumbnail is loaded only when the clone has no frame source or its frame is
                // not available.
                if (currentSampleAsset.ThumbnailSource == null 
                    || !currentSampleAsset.ThumbnailSource.IsFrameAvailable())
                {
                    currentSampleAsset.LoadThumbnail();
                }
            }
            return currentSampleAsset;
        }

        /// <summary>
        /// True when the list for the new asset's media type holds an entry with the same sample
        /// name (ignoring case) whose loaded asset has the old asset's full path (also ignoring
        /// case). The old asset may therefore come from any loaded format variant of that sample.
        /// </summary>
        private bool HasSameSampleName(SampleFileEntry sampleFile, FileAsset oldSampleAsset)
        {
            FileAsset newFileAsset = sampleFile.fileAsset;
            if (null == newFileAsset || null == oldSampleAsset)
            {
                return false;
            }

            Collection<SampleFileEntry> samplesCollection;
            if (newFileAsset.MediaType == MediaTypes.Video)
            {
                samplesCollection = _videoSamples;
            }
            else if (newFileAsset.MediaType == MediaTypes.Image)
            {
                samplesCollection = _imageSamples;
            }
            else
            {
                samplesCollection = null;
            }

            if (null != samplesCollection)
            {
                foreach (SampleFileEntry sampleEntry in samplesCollection)
                {
                    if (null != sampleEntry && null != sampleEntry.fileAsset 
                        && String.Compare(sampleEntry.SampleName, sampleFile.SampleName, StringComparison.OrdinalIgnoreCase) == 0
                        && String.Compare(sampleEntry.fileAsset.FullName, oldSampleAsset.FullName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void MakeShadow(FileAsset sampleAsset, FileAsset oldAsset)
        {
            if (null == sampleAsset || null == oldAsset)
            {
                return;
            }

            // Copies the old asset's name, Label2 and duration onto the fresh clone, so edits made
            // to the earlier sample carry over.
            sampleAsset.Name = oldAsset.Name;
            sampleAsset.Label2 = oldAsset.Label2;
            sampleAsset.Duration = oldAsset.Duration;
            VideoFile videoSample = sampleAsset as VideoFile;
            VideoFile oldVideoAsset = oldAsset as VideoFile;
            if (null != videoSample && null != oldVideoAsset)
            {
                // For video, the inner clip is copied from the old one and the sub-clips are
                // rebuilt. Each new SubClip is constructed with videoSample, so it belongs to the
                // clone and not to the old asset.
                videoSample.InnerClip.MakeCopy(oldVideoAsset.InnerClip);
                videoSample.SubClips.Clear();
                foreach (SubClip tmpSubClip in oldVideoAsset.SubClips)
                {
                    SubClip subClip = new SubClip(videoSample, tmpSubClip);
                    videoSample.AddSubClip(subClip);
                }
            }
        }

        /// <summary>
        /// Prepare all sample assets.
        /// </summary>
        /// <param name="format"></param>
        public void PrepareSampleAssets(AssetFormat format)
        {   
            if (format == AssetFormat.NTSC_16_9_SD)
                format = AssetFormat.NTSC_16_9_HD;
            else if (format == AssetFormat.PAL_16_9_SD)
                format = AssetFormat.PAL_16_9_HD;

            // Each entry is loaded only once: an entry whose asset is already set is not reloaded,
            // but its name, duration and sample flag are applied again on every call.
            foreach (SampleFileEntry sample in _videoSamples)
            {
                if (sample.Format == format)
                {
                    if (null == sample.fileAsset)
                    {
                        sample.fileAsset = this.TryGetSampleAsset(sample.FilePath);
                    }
                    if (null != sample.fileAsset)
                    {
                        sample.fileAsset.Name = sample.SampleName;
                        // Only video samples take their duration from PredefinedDuration; image
                        // samples keep whatever duration their asset has.
                        sample.fileAsset.Duration = sample.PredefinedDuration;
                        sample.fileAsset.IsSampleFile = true;
                    }
                }
            }

            foreach (SampleFileEntry sample in _imageSamples)
            {
                if (sample.Format == format)
                {
                    if (null == sample.fileAsset)
                    {
                        sample.fileAsset = this.TryGetSampleAsset(sample.FilePath);
                    }
                    if (null != sample.fileAsset)
                    {
                        sample.fileAsset.Name = sample.SampleName;
                        sample.fileAsset.IsSampleFile = true;
                    }
                }
            }
        }

        private FileAsset TryGetSampleAsset(string filePath)
        {
            // A null result leaves the entry's asset null, and GetSampleFiles then skips that
            // entry.
            return MediaAssetManager.Instant.TryGetMediaAsset(filePath);
        }

        #region Manage SampleFileEntries

        public void AddToLibrary(string fileName, MediaTypes mediaType)
        {
            string displayName;
            if (MediaTypes.Video == mediaType)
            {
                AssetFormat format = AssetFormat.None;
                // A video entry is added only when the file name carries recognised SD/HD,
                // NTSC/PAL and aspect markers. The display name is lower-cased with the current
                // culture, unlike names added through the internal overload, which keep their
                // case.
                if (IsVideoSampleFile(fileName, out format, out displayName) && format != AssetFormat.None)
                {
                    displayName = displayName.ToLower(CultureInfo.CurrentCulture);
                    SampleFileEntry entry = new SampleFileEntry(fileName, format, displayName);                   
                    _videoSamples.Add(entry);                    
                }
            }
            else if (MediaTypes.Image == mediaType)
            {
                List<AssetFormat> formatList;
                // Every non-empty name is accepted, but a name without a 4:3 or 16:9 marker
                // returns no formats and so adds no entries. A 16:9 name adds four entries, one
                // for each 16:9 format.
                if (IsPictureSampleFile(fileName, out formatList, out displayName) && formatList != null)
                {
                    foreach (AssetFormat format in formatList)
                    {
                        displayName = displayName.ToLower(CultureInfo.CurrentCulture);
                        SampleFileEntry entry = new SampleFileEntry(fileName, format, displayName);
                        _imageSamples.Add(entry);
                    }
                }
            }
        }

        /// <summary>
        /// Adds entries from format factors that are already known: the file must exist, the
        /// display name must not be null and the factors must not be None. Example: Auto|NTSC|IS4X3
        /// gives one NTSC_4_3 entry for a video, but no entries for an image, because only Auto,
        /// Auto|IS4X3 and Auto|Widescreen produce picture formats.
        /// </summary>
        internal  void AddToLibrary(string filePath, MediaTypes mediaType,
            string displayName, AssetFormatFactor mediaFormatFactors)
        {
            //If this file is not existing, no need to add.
            if (!File.Exists(filePath))
            {
                return;
            }

            if (displayName == null)
            {
                return;
            }

            if (mediaFormatFactors == AssetFormatFactor.None)
            {
                return;
            }

            if (MediaTypes.Video == mediaType)
            {
                AssetFormat format = VideoConvertTo(mediaFormatFactors);
                SampleFileEntry entry = new SampleFileEntry(filePath, format, displayName);
                if (_videoSamples != null)
                {
                    _videoSamples.Add(entry);
                }
            }
            else if (MediaTypes.Image == mediaType)
            {
                var items = PictureConvertTo(mediaFormatFactors);
                foreach (var format in items)
                {
                    SampleFileEntry entry = new SampleFileEntry(filePath, format, displayName);
                    if (_imageSamples != null)
                    {
                        _imageSamples.Add(entry);
                    }
                }
            }
        }

        internal void AddToLibrary(SampleFileEntry entry, MediaTypes mediaType)
        {
            if (entry == null)
            {
                return;
            }

            if (MediaTypes.Video == mediaType)
            {
                if (_videoSamples != null)
                {
                    _videoSamples.Add(entry);
                }
            }
            else if (MediaTypes.Image == mediaType)
            {
                if (_imageSamples != null)
                {
                    _imageSamples.Add(entry);
                }
            }
        }

        /// <summary>
        /// Tags are read from the sample's agent file, the PAL_4_3 entry with the same sample name,
        /// not from the file asked about. The result is null when the path is unknown or no such
        /// entry exists.
        /// </summary>
        internal IList<string> RetriveTags(string fullName, MediaTypes mediaType)
        {
            SampleFileEntry entry = GetSampleEntry(fullName, mediaType);
            if (entry != null)
            {
                string agentPath = GetSampleAgent(entry.SampleName, mediaType);
                if (!string.IsNullOrEmpty(agentPath))
                {
                    return Serialization.TagManager.GetTagsForFile(agentPath);
                }
            }
            return null;
        }

        /// <summary>
        /// Writes go to the same agent file that RetriveTags reads, so tags added for any format of
        /// a sample are seen by all its formats; the result is false when no agent file is found.
        /// </summary>
        internal bool AddTagsToFile(string fullName, MediaTypes mediaType, IList<string> tagsToAdd)
        {
            SampleFileEntry entry = GetSampleEntry(fullName, mediaType);
            if (entry != null)
            {
                string agentPath = GetSampleAgent(entry.SampleName, mediaType);
                if (!string.IsNullOrEmpty(agentPath))
                {
                    return Serialization.TagManager.AddTagsToFile(agentPath, tagsToAdd);
                }
            }
            return false;
        }

        internal bool RemoveTagsFromFile(string fullName, MediaTypes mediaType, IList<string> tagsToRemove)
        {
            SampleFileEntry entry = GetSampleEntry(fullName, mediaType);
            if (entry != null)
            {
                string agentPath = GetSampleAgent(entry.SampleName, mediaType);
                if (!string.IsNullOrEmpty(agentPath))
                {
                    return Serialization.TagManager.RemoveTagsFromFile(agentPath, tagsToRemove);
                }
            }
            return false;
        }

        internal bool SetTagsToFile(string fullName, MediaTypes mediaType, IList<string> tagsToSet)
        {
            SampleFileEntry entry = GetSampleEntry(fullName, mediaType);
            if (entry != null)
            {
                string agentPath = GetSampleAgent(entry.SampleName, mediaType);
                if (!string.IsNullOrEmpty(agentPath))
                {
                    return Serialization.TagManager.SetTagsToFile(agentPath, tagsToSet);
                }
            }
            return false;
        }

        private SampleFileEntry GetSampleEntry(string fullName, MediaTypes mediaType)
        {
            IList<SampleFileEntry> samples = GetSamples(mediaType);

            SampleFileEntry result = null;
            foreach (SampleFileEntry entry in samples)
            {
                // Paths are compared ignoring case, and the first match wins.
                if (String.Compare(fullName, entry.FilePath, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    result = entry;
                    break;
                }
            }

            return result;
        }

        private IList<SampleFileEntry> GetSamples(MediaTypes mediaType)
        {
            switch (mediaType)
            {
                case MediaTypes.Image:
                    return _imageSamples;
                case MediaTypes.Video:
                    return _videoSamples;
            }

            return null;
        }

        private string GetSampleAgent(string displayName, MediaTypes mediaType)
        {
            IList<SampleFileEntry> entryList = GetSamples(mediaType);
            foreach (SampleFileEntry tmpEntry in entryList)
            {
                // Only the PAL_4_3 variant serves as the agent, so a sample with no PAL_4_3 entry
                // has no tag storage and the tag methods return null or false for it.
                if (String.Compare(displayName, tmpEntry.SampleName, StringComparison.OrdinalIgnoreCase) == 0
                    && AssetFormat.PAL_4_3 == tmpEntry.Format)
                {
                    return tmpEntry.FilePath;
                }
            }

            return null;
        }

        public void ClearSampleFileLibrary()
        {
            _videoSamples.Clear();
            _imageSamples.Clear();
        }

        #endregion

        #region Detect SampleFile
        /// <summary>
        /// Each FormatDetector check passes its out string to the next check, and the string left
        /// after the aspect check becomes the display name. SD or HD, then NTSC or PAL, then 4:3 or
        /// 16:9 must each be found, or the method returns false.
        /// </summary>
        private static bool IsVideoSampleFile(string fileName, out AssetFormat format, out string displayName)
        {
            format = AssetFormat.None;
            displayName = null;

            if (String.IsNullOrEmpty(fileName))
            {
                return false;
            }

            //Detect the format flag of this file
            AssetFormatFactor factors = AssetFormatFactor.Auto;
            string tmpFileName = null;

            bool bIsSD = false;
            if (FormatDetector.IsSD(fileName, out tmpFileName) && !String.IsNullOrEmpty(tmpFileName))
            {
                // The SD flag is remembered here but added to the factors only for 16:9, because
                // 4:3 maps to the same format with or without it.
                bIsSD = true;
            }
            else
            {
                if (FormatDetector.IsHD(fileName, out tmpFileName) && !String.IsNullOrEmpty(tmpFileName))
                {
                    //do nothing
                }
                else
                {
                    return false;
                }
            }

            if (FormatDetector.IsNTSC(tmpFileName, out tmpFileName) && !String.IsNullOrEmpty(tmpFileName))
            {
                // PAL adds no flag; the absence of NTSC is what selects the PAL formats.
                factors = factors | AssetFormatFactor.NTSC;
            }
            else
            {
                if (FormatDetector.IsPAL(tmpFileName, out tmpFileName) && !String.IsNullOrEmpty(tmpFileName))
                {
                    //do nothing
                }
                else
                {
                    return false;
                }
            }

            if (FormatDetector.Is4X3(tmpFileName, out tmpFileName) && !String.IsNullOrEmpty(tmpFileName))
            {
                factors = factors | AssetFormatFactor.IS4X3;
            }
            else if (FormatDetector.Is16X9(tmpFileName, out tmpFileName) && !String.IsNullOrEmpty(tmpFileName))
            {
                // Example: SD, NTSC and 16:9 give Auto|NTSC|SD, which VideoConvertTo maps to
                // NTSC_16_9_SD; HD, PAL and 16:9 give only Auto, which maps to PAL_16_9_HD.
                if (bIsSD)
                {
                    factors = factors | AssetFormatFactor.SD;
                }
            }
            else
            {
                return false;
            }

            //Output
            format = VideoConvertTo(factors);
            displayName = tmpFileName;
            return true;
        }

        private static bool IsPictureSampleFile(string fileName, out List<AssetFormat> formats, out string displayName)
        {
            formats = null;
            displayName = null;

            if (String.IsNullOrEmpty(fileName))
            {
                return false;
            }

            // Only the name without its folder and extension is examined, and no SD/HD or NTSC/PAL
            // markers are looked for in pictures.
            string tmpFileName = Path.GetFileNameWithoutExtension(fileName);

            //Detect the display name of this file
            displayName = null;

            if (FormatDetector.Is4X3(tmpFileName, out displayName) && !String.IsNullOrEmpty(displayName))
            {
                AssetFormatFactor factors = AssetFormatFactor.Auto | AssetFormatFactor.IS4X3;
                formats = PictureConvertTo(factors);
                return true;
            }
            else if (FormatDetector.Is16X9(tmpFileName, out displayName) && !String.IsNullOrEmpty(displayName))
            {
                AssetFormatFactor factors = AssetFormatFactor.Auto;
                formats = PictureConvertTo(factors);
                return true;
            }
            else
            {
                // With no aspect marker the name is still accepted as the display name, but
                // formats stays null.
                displayName = tmpFileName;
                return true;
            }
        }

        /// <summary>
        /// Maps a flag combination to a single video format, choosing NTSC or PAL, SD or HD, and
        /// the aspect from the flags present. Any combination not listed, such as SD with
        /// Widescreen, gives None.
        /// </summary>
        private static AssetFormat VideoConvertTo(AssetFormatFactor factors)
        {
            switch (factors)
            {
                case (AssetFormatFactor.Auto | AssetFormatFactor.NTSC | AssetFormatFactor.IS4X3):
                case (AssetFormatFactor.Auto | AssetFormatFactor.SD | AssetFormatFactor.NTSC | AssetFormatFactor.IS4X3):
                    return AssetFormat.NTSC_4_3;

                case (AssetFormatFactor.Auto | AssetFormatFactor.SD | AssetFormatFactor.NTSC):
                    return AssetFormat.NTSC_16_9_SD;

                case (AssetFormatFactor.Auto | AssetFormatFactor.NTSC):
                    return AssetFormat.NTSC_16_9_HD;

                case (AssetFormatFactor.Auto | AssetFormatFactor.NTSC | AssetFormatFactor.Widescreen):
                    return AssetFormat.NTSC_Widescreen;

                case (AssetFormatFactor.Auto | AssetFormatFactor.Widescreen):
                    return AssetFormat.PAL_Widescreen;

                case (AssetFormatFactor.Auto | AssetFormatFactor.IS4X3):
                case (AssetFormatFactor.Auto | AssetFormatFactor.SD | AssetFormatFactor.IS4X3):
                    return AssetFormat.PAL_4_3;

                case (AssetFormatFactor.Auto | AssetFormatFactor.SD):
                    return AssetFormat.PAL_16_9_SD;

                case AssetFormatFactor.Auto:
                    return AssetFormat.PAL_16_9_HD;

                default:
                    return AssetFormat.None;
            }
        }

        private static List<AssetFormat> PictureConvertTo(AssetFormatFactor factors)
        {
            // Without the Auto flag there is no list at all; with it, combinations other than the
            // three below give an empty list.
            if ((factors & AssetFormatFactor.Auto) <= 0)
            {
                return null;
            }

            List<AssetFormat> ret = new List<AssetFormat>();
            switch (factors)
            {
                case (AssetFormatFactor.Auto | AssetFormatFactor.IS4X3):
                    ret.Add(AssetFormat.NTSC_4_3);
                    ret.Add(AssetFormat.PAL_4_3);
                    break;

                case (AssetFormatFactor.Auto | AssetFormatFactor.Widescreen):
                    ret.Add(AssetFormat.NTSC_Widescreen);
                    ret.Add(AssetFormat.PAL_Widescreen);
                    break;

                // Plain Auto stands for 16:9 and makes the picture usable in all four 16:9
                // formats.
                case AssetFormatFactor.Auto:
                    ret.Add(AssetFormat.NTSC_16_9_SD);
                    ret.Add(AssetFormat.NTSC_16_9_HD);
                    ret.Add(AssetFormat.PAL_16_9_SD);
                    ret.Add(AssetFormat.PAL_16_9_HD);
                    break;                
            }

            return ret;
        }
        #endregion
    }
}
