using System;
using System.IO;
using Microsoft.Win32;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Tells whether the external decoders that some media files need are installed.
    /// </summary>
    internal static class ExternalDecoderDetector
    {
        private const string QuickTimeKey = @"SOFTWARE\Apple Computer, Inc.\QuickTime";

        /// <summary>
        /// Whether QuickTime is installed.
        /// </summary>
        public static bool HaveQuickTime()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(QuickTimeKey))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Whether the file is a QuickTime movie, which only the QuickTime decoder reads.
        /// </summary>
        public static bool DetectQuickTimeDecoder(string fullName)
        {
            string extension = Path.GetExtension(fullName);
            return string.Equals(extension, ".mov", StringComparison.OrdinalIgnoreCase)
                || string.Equals(extension, ".qt", StringComparison.OrdinalIgnoreCase);
        }
    }
}
