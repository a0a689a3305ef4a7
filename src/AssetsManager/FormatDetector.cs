/*
 * Classifies media file names by their extension or by a trailing suffix. Each check returns
 * whether it matched and, through the out parameter, the name with the matched part removed, or
 * null on no match. Suffix checks compare the final characters without regard to case.
 */
using System.IO;

namespace SelleVan.AssetsManager
{
    internal static class FormatDetector
    {
        internal static bool IsSD(string name, out string oddName)
        {
            return NameExtensionDetect(name, ".mpg", out oddName);
        }

        internal static bool IsHD(string name, out string oddName)
        {
            return NameExtensionDetect(name, ".mp4", out oddName);
        }

        internal static bool Is4X3(string name, out string oddName)
        {
            // If "_4_3" fails, the second call overwrites oddName, so a miss still leaves null.
            // For example, "Clip_S" gives "Clip".
            return NameRightPartDetect(name, "_4_3", out oddName) || NameRightPartDetect(name, "_S", out oddName);
        }

        internal static bool Is16X9(string name, out string oddName)
        {
            return NameRightPartDetect(name, "_16_9", out oddName) || NameRightPartDetect(name, "_W", out oddName);
        }

        internal static bool IsPAL(string name, out string oddName)
        {
            return NameRightPartDetect(name, "_PAL", out oddName);
        }

        internal static bool IsNTSC(string name, out string oddName)
        {
            return NameRightPartDetect(name, "_NTSC", out oddName);
        }
        
        internal static bool IsThumb(string name, out string oddName)
        {
            return NameRightPartDetect(name, "_Thumb", out oddName);
        }

        private static bool NameExtensionDetect(string name, string nameExt, out string oddName)
        {
            oddName = null;
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            // Path.GetExtension keeps the leading dot, so "Show.MPG" matches ".mpg" and yields
            // "Show", with any directory dropped.
            if (string.Compare(Path.GetExtension(name), nameExt, System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                oddName = Path.GetFileNameWithoutExtension(name);
                return true;
            }

            return false;
        }

        private static bool NameRightPartDetect(string name, string detectStr, out string oddName)
        {
            oddName = null;
            var detectStrLen = detectStr.Length;
            // Testing the length first stops Substring from throwing on a name shorter than the
            // suffix.
            if (string.IsNullOrEmpty(name) || name.Length < detectStrLen)
            {
                return false;
            }

            var nameLen = name.Length;
            if (string.Compare(name.Substring(nameLen - detectStrLen, detectStrLen), detectStr, System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                // For "Intro_16_9", length 10 minus 5 leaves "Intro". A name equal to the suffix
                // yields an empty string.
                oddName = name.Substring(0, nameLen - detectStrLen);
                return true;
            }

            return false;
        }
    }
}
