/*
 * Builds sample file entries from metadata pushed in through the base sink. New starts a fresh
 * entry with only the Auto flag. SetMetadata fills in the path, name and duration and adds format
 * flags from the aspect ratio, quality and TV system values. Done turns the flags into formats and
 * appends the result to SampleFileEntries, one entry for a video item and one copy per matching
 * picture format for an image item.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

using SelleVan.Common;


namespace SelleVan.AssetsManager
{
    class SampleFilesCreator : AcmeMetadataSinkBase
    {
        public SampleFilesCreator()
        {
            // Marks this sink as handling the sample file category.
            CategoryType = CategoryType.SampleFile;
        }

        /// <summary>
        /// The entry being filled between New and Done; Done reads it but does not clear it.
        /// </summary>
        private SampleFileEntry _entry;

        private IList<SampleFileEntry> _entryList = new List<SampleFileEntry>();
        public IList<SampleFileEntry> SampleFileEntries
        {
            get
            {
                return _entryList;
            }
        }

        /// <summary>
        /// Flags collected for the current entry; each New resets them to Auto, so flags do not
        /// leak from one item into the next.
        /// </summary>
        private AssetFormatFactor _formatFactors;

        public override void SetMetadata(string identify, object value)
        {
            if (IdentifyMatch(identify, VariantKeys.AspectRatio))
            {
                // Only 4:3 and 16:9 add a flag. Unlike the file-name detection in
                // SampleFileProvider, 16:9 sets Widescreen here, so a 16:9 NTSC video becomes
                // NTSC_Widescreen rather than NTSC_16_9_HD.
                AspectRatio aspectRatio = (AspectRatio)value;
                if (aspectRatio == AspectRatio.Ratio4_3)
                {
                    _formatFactors |= AssetFormatFactor.IS4X3;
                }
                else if (aspectRatio == AspectRatio.Ratio16_9)
                {
                    _formatFactors |= AssetFormatFactor.Widescreen;
                }
            }
            else if (IdentifyMatch(identify, VariantKeys.Quality))
            {
                PerformanceQuality quality = (PerformanceQuality)value;
                // Only SD adds a flag here, and only NTSC for the TV system; leaving a flag unset
                // selects HD or PAL respectively.
                if (quality == PerformanceQuality.SD)
                {
                    _formatFactors |= AssetFormatFactor.SD;
                }
            }
            else if (IdentifyMatch(identify, VariantKeys.TvSystem))
            {
                SampleFormat tvSystem = (SampleFormat)value;
                if (tvSystem == SampleFormat.NTSC)
                {
                    _formatFactors |= AssetFormatFactor.NTSC;
                }
            }
            else if (IdentifyMatch(identify, "AbsolutePath"))
            {
                string fileName = Convert.ToString(value, CultureInfo.CurrentCulture);
                _entry.FilePath = fileName;
            }
            else if (IdentifyMatch(identify, "Name"))
            {
                string originalText = Convert.ToString(value, CultureInfo.CurrentCulture);
                _entry.SampleName = originalText;
            }
            else if (IdentifyMatch(identify, "Duration"))
            {
                long duration = Convert.ToInt64(value);
                // The given duration is scaled by RefTime.Units before it is stored; a value of 5
                // is kept as 5 * RefTime.Units.
                _entry.PredefinedDuration = duration*RefTime.Units;
            }
        }

        #region Code participating in creating video file clip

        public override void New(Guid guid)
        {
            _entry = new SampleFileEntry();
            _formatFactors = AssetFormatFactor.Auto;
        }

        void SaveCurrentAsset()
        {
            if (_entry != null)
            {
                // The media type comes from the base class; a type other than Video or Image adds
                // nothing.
                if (MediaTypes.Video == MediaType )
                {
                    AssetFormat format = ConvertVideoFormat(_formatFactors);
                    _entry.Format = format;
                    _entryList.Add(_entry);
                }
                else if (MediaTypes.Image == MediaType)
                {
                    List<AssetFormat> formatList = ConvertPictureFormat(_formatFactors);
                    // Example: a 4:3 image gives Auto|IS4X3, so two entries are added, NTSC_4_3
                    // and PAL_4_3, sharing path, name and duration. An image that also has the SD
                    // flag gives an empty list and adds nothing.
                    foreach (AssetFormat tmpFormat in formatList)
                    {
                        SampleFileEntry entry = new SampleFileEntry(_entry.FilePath, tmpFormat, _entry.SampleName);
                        entry.PredefinedDuration = _entry.PredefinedDuration;

                        _entryList.Add(entry);
                    }
                }
            }
        }

        public override bool Done()
        {
            SaveCurrentAsset();
            return true;
        }


        /// <summary>
        /// Same mapping as SampleFileProvider's video conversion: combinations not listed give
        /// None, and that value is stored on the entry as it is.
        /// </summary>
        static AssetFormat ConvertVideoFormat(AssetFormatFactor factors)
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

        static List<AssetFormat> ConvertPictureFormat(AssetFormatFactor factors)
        {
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

                case AssetFormatFactor.Auto:
                    ret.Add(AssetFormat.NTSC_16_9_SD);
                    ret.Add(AssetFormat.NTSC_16_9_HD);
                    ret.Add(AssetFormat.PAL_16_9_SD);
                    ret.Add(AssetFormat.PAL_16_9_HD);
                    break;                
            }

            return ret;
        }


        #endregion Create VideoFile Clip Instance
    }
}
