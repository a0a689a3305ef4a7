/*
 * Holds a TV sample format as an int code: 0 PAL, 1 NTSC, 2 CUSTOM and -1 SECAM. It is built from
 * a case-insensitive name, from the fixed factories, or from the AssetsManager.SampleFormat enum,
 * which is first turned into a name and then parsed. The checks use ranges, so any value above 1
 * is CUSTOM and any negative value is SECAM. ToTVFormat and ToString both follow those ranges,
 * while equality compares the raw code. SECAM has no dedicated factory and can only come from
 * FromString or FromSampleFormat.
 */
namespace SelleVan.Utilities
{
    using System;
    using System.Collections.Generic;

    public class VMDSampleFormat
    {
        /************************************************************************/
        // Data members
        /************************************************************************/

        /// <summary>0 for PAL, 1 for NTSC, 2 for CUSTOM, -1 for SECAM</summary>
        private int value;

        /************************************************************************/
        // Properties
        /************************************************************************/

        /// <summary>Is this a PAL (Phase Alternating Line) format?</summary>
        public bool IsPAL
        {
            get { return value == 0; }
        }

        /// <summary>Is this an NTSC (National Television System Committee) format?</summary>
        public bool IsNTSC
        {
            get { return value == 1; }
        }

        /// <summary>Is this a CUSTOM format?</summary>
        public bool IsCUSTOM
        {
            // The factories only ever store 2 here, but any larger value would count as CUSTOM as
            // well.
            get { return value > 1; }
        }

        /// <summary>Is this a SECAM (SEquentiel Couleur avec Memoire) format?</summary>
        public bool IsSECAM
        {
            get { return value < 0; }
        }

        /// <summary>Human-readable string</summary>
        public string DisplayString
        {
            get { return ToString(); }
        }

        /************************************************************************/
        // Constructions & Destruction
        /************************************************************************/

        /// <summary>Private constructor, use the factory methods</summary>
        private VMDSampleFormat()
        {
        }

        /// <summary>
        /// Factory method: Create a new VMDSampleFormat FromString. Can either be "PAL", "NTSC",
        /// "CUSTOM" or "SECAM". Case insensitive.
        /// </summary>
        public static VMDSampleFormat FromString(string sampleFormat)
        {
            // Null maps to PAL (0), the same result as an unrecognised name.
            if (sampleFormat == null)
				return new VMDSampleFormat() { value = 0 };

            // Starts at PAL, so any string that matches none of the four names, such as "" or
            // "pal-b", ends up as PAL.
            int theValue = 0;

            // ToUpper makes the match case-insensitive, so "ntsc" and "Ntsc" both give 1. The
            // upper-casing uses the current culture.
            if (sampleFormat.ToUpper().Equals("PAL"))
                theValue = 0;
            else if (sampleFormat.ToUpper().Equals("NTSC"))
                theValue = 1;
            else if (sampleFormat.ToUpper().Equals("CUSTOM"))
                theValue = 2;
            else if (sampleFormat.ToUpper().Equals("SECAM"))
                theValue = -1;

            return new VMDSampleFormat() { value = theValue };
        }

        /// <summary>Factory method: Create a new VMDSampleFormat PAL</summary>
        public static VMDSampleFormat FromPAL()
        {
			return new VMDSampleFormat() { value = 0 };
        }

        /// <summary>Factory method: Create a new VMDSampleFormat NTSC</summary>
        public static VMDSampleFormat FromNTSC()
        {
			return new VMDSampleFormat() { value = 1 };
        }

        /// <summary>Factory method: Create a new VMDSampleFormat CUSTOM</summary>
        public static VMDSampleFormat FromCUSTOM()
        {
			return new VMDSampleFormat() { value = 2 };
        }

        /// <summary>
        /// Factory method: Create a new VMDSampleFormat FromSampleFormat, because existing
        /// code relies on SampleFormat type.
        /// </summary>
        public static VMDSampleFormat FromSampleFormat(SelleVan.AssetsManager.SampleFormat sampleFormat)
        {
            // Enum values not listed leave null, which FromString turns into PAL.
            string stringFormat = null;

            switch (sampleFormat)
            {
                case SelleVan.AssetsManager.SampleFormat.PAL:
                    stringFormat = "PAL";
                    break;
                case SelleVan.AssetsManager.SampleFormat.NTSC:
                    stringFormat = "NTSC";
                    break;
                case SelleVan.AssetsManager.SampleFormat.SECAM:
                    stringFormat = "SECAM";
                    break;
                case SelleVan.AssetsManager.SampleFormat.CUSTOM:
                    stringFormat = "CUSTOM";
                    break;
            }

            return FromString(stringFormat);
        }

        /// <summary>Convert a VMDSampleFormat into a SelleVan.Editing.TVFormat</summary>
        public SelleVan.Editing.TVFormat ToTVFormat()
        {
            // CUSTOM, meaning any value above 1, falls through to the last branch and gives
            // TVFormat.Custom.
            if (IsPAL)
                return SelleVan.Editing.TVFormat.PAL;
            else if (IsNTSC)
                return SelleVan.Editing.TVFormat.NTSC;
            else if (IsSECAM)
                return SelleVan.Editing.TVFormat.SECAM;
            else
                return SelleVan.Editing.TVFormat.Custom;
        }

        /// <summary>Get the valid sample format list, PAL, NTSC and SECAM</summary>
        public static List<VMDSampleFormat> ValidList
        {
            // Built through FromString. CUSTOM is left out, so the list holds codes 0, 1 and -1.
            get { return new List<VMDSampleFormat> { FromString("PAL"), FromString("NTSC"), FromString("SECAM") }; }
        }

        /************************************************************************/
        // Operator Overloads
        /************************************************************************/

        /// <summary>Convert VMDSampleFormat into a string, presentation purposes only</summary>
        public override string ToString()
        {
            // Negative codes fall through to "SECAM". The names are the ones FromString accepts,
            // so FromString(x.ToString()) gives the same check results as x.
            if (IsPAL)
                return "PAL";
            else if (IsNTSC)
                return "NTSC";
            else if (IsCUSTOM)
                return "CUSTOM";
            else
                return "SECAM";
        }

        #region Operators ==, != , >, and <
        public static bool operator ==(VMDSampleFormat lhs, VMDSampleFormat rhs)
        {
            if (object.ReferenceEquals(lhs, rhs))
                return true;

            if (object.ReferenceEquals(lhs, null) || object.ReferenceEquals(rhs, null))
                return false;

            // Raw code comparison. A value above 2 and the value 2 are both CUSTOM but are not ==.
            return lhs.value == rhs.value;
        }

        public static bool operator !=(VMDSampleFormat lhs, VMDSampleFormat rhs)
        {
            return !(lhs == rhs);
        }


        #endregion

    }
}
