/*
 * Holds Win32 font attributes in a managed class whose sequential Unicode layout, with the face
 * name marshalled inline as a fixed 32-character string, lets it stand where a LOGFONT structure
 * is expected. The constructor taking a LOGFONTW copies every numeric field and reads the face
 * name up to its first zero character, falling back to "Arial" when nothing is read. The LOGFONTW
 * method converts back into a fresh 32-element array that keeps a trailing zero. IsEqual compares
 * all fields, the face name by string value.
 */
using NFX;
using System.Runtime.InteropServices;

namespace SelleVan.Editing
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class LOGFONT
    {
        public int lfHeight;
        public int lfWidth;
        public int lfEscapement;
        public int lfOrientation;
        public int lfWeight;
        public byte lfItalic;
        public byte lfUnderline;
        public byte lfStrikeOut;
        public byte lfCharSet;
        public byte lfOutPrecision;
        public byte lfClipPrecision;
        public byte lfQuality;
        public byte lfPitchAndFamily;

        /// <summary>
        /// The 32-character size matches the array length the LOGFONTW method allocates.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string lfFaceName;

        public LOGFONT() { }

        public LOGFONT( LOGFONTW logFont )
        {
            lfCharSet = logFont.lfCharSet;
            lfClipPrecision = logFont.lfClipPrecision;
            lfEscapement = logFont.lfEscapement;
            if ( logFont.lfFaceName != null )
            {
                // Characters are appended until the first zero, so {'A','b',0,'x'} yields "Ab";
                // appending to the initially null field starts the string with the first
                // character.
                for ( int i = 0; i < logFont.lfFaceName.Length; i++ )
                {
                    if ( logFont.lfFaceName[i] != 0 )
                    {
                        lfFaceName += (char)logFont.lfFaceName[i];
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // Covers both a null array and one whose first element is zero, so the face name is
            // never left null or empty here.
            if(lfFaceName == null || lfFaceName.Length == 0)
            {
                lfFaceName = "Arial";
            }

            lfHeight = logFont.lfHeight;
            lfItalic = logFont.lfItalic;
            lfOrientation = logFont.lfOrientation;
            lfOutPrecision = logFont.lfOutPrecision;
            lfPitchAndFamily = logFont.lfPitchAndFamily;
            lfQuality = logFont.lfQuality;
            lfStrikeOut = logFont.lfStrikeOut;
            lfUnderline = logFont.lfUnderline;
            lfWeight = logFont.lfWeight;
            lfWidth = logFont.lfWidth;
        }

        public LOGFONTW LOGFONTW()
        {
            LOGFONTW logFont = new LOGFONTW();
            logFont.lfCharSet = lfCharSet;
            logFont.lfClipPrecision = lfClipPrecision;
            logFont.lfEscapement = lfEscapement;

            logFont.lfFaceName = new ushort[32];
            // Stops one short of the array end so index 31 stays zero as terminator; a
            // 40-character name is cut to its first 31 characters, and a null name leaves the
            // array all zeros.
            for ( int i = 0; lfFaceName != null && i < lfFaceName.Length && i < logFont.lfFaceName.Length - 1; i++ )
            {
                logFont.lfFaceName[i] = lfFaceName[i];
            }

            logFont.lfHeight = lfHeight;
            logFont.lfItalic = lfItalic;
            logFont.lfOrientation = lfOrientation;
            logFont.lfOutPrecision = lfOutPrecision;
            logFont.lfPitchAndFamily = lfPitchAndFamily;
            logFont.lfQuality = lfQuality;
            logFont.lfStrikeOut = lfStrikeOut;
            logFont.lfUnderline = lfUnderline;
            logFont.lfWeight = lfWeight;
            logFont.lfWidth = lfWidth;
            return logFont;
        }

        /// <summary>
        /// The argument must not be null, since its fields are read directly.
        /// </summary>
        internal bool IsEqual( LOGFONT logFont )
        {
            return lfCharSet == logFont.lfCharSet
                        && lfClipPrecision == logFont.lfClipPrecision
                        && lfEscapement == logFont.lfEscapement
                        && lfFaceName == logFont.lfFaceName
                        && lfHeight == logFont.lfHeight
                        && lfItalic == logFont.lfItalic
                        && lfOrientation == logFont.lfOrientation
                        && lfOutPrecision == logFont.lfOutPrecision
                        && lfPitchAndFamily == logFont.lfPitchAndFamily
                        && lfQuality == logFont.lfQuality
                        && lfStrikeOut == logFont.lfStrikeOut
                        && lfUnderline == logFont.lfUnderline
                        && lfWeight == logFont.lfWeight
                        && lfWidth == logFont.lfWidth;
        }
    }
}
