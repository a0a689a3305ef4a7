using SelleVan.AssetsManager.Serialization;
using SelleVan.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace SelleVan.Editing.Serialization
{
    [XmlRoot("VisionTimeline", IsNullable = false)]
    public class EditingProject : SerializableObject
    {
        private const int DEFINITIONVERSION = 2;

        public EditingProject()
        {
            Version = DEFINITIONVERSION;
            Internal.IDProvider.ResetID();
        }

        [XmlIgnore]
        public override int DefinitionVersion
        {
            get
            {
                return DEFINITIONVERSION;
            }
        }

        public TimelineVideoFormat VideoFormat;

        public TimelineAudioFormat AudioFormat;

        public List<AssetsManager.Serialization.Group> MediaData;

        public Timeline Timeline;

        /// <summary>
        /// (Express Timeline) Timeline used for editing in ExpressView.
        /// </summary>
        public Timeline ExpressTimeline;

        public EditingViewMode ActiveMode;
    }

    public static class EditingProjectStream
    {
        /// <summary>
        /// Deserializes an EditingProject from its base-64 stream form.
        /// </summary>
        /// <param name="nvStream">The base-64 form of a serialized GZip-compressed EditingProject.
        /// See:<see cref="Serialize"/>.</param>
        /// <returns>An EditingProject constructed from the serialized bytes.</returns>
        public static EditingProject Deserialize(string nvStream)
        {
            if (nvStream == null)
            {
                throw new ArgumentNullException(nameof(nvStream));
            }

            // Create XML reader with default security.
            // XmlReaderSettings.XmlResolver is by default null (no resolver set),
            // therefore the creation of the reader is secure from external resource access;
            // see: https://docs.microsoft.com/en-us/dotnet/api/system.xml.xmlresolver
            // also set DtdProcessing to be prohibited.
            // see: https://docs.microsoft.com/en-us/dotnet/api/system.xml.xmlreadersettings.dtdprocessing
            using (var memoryStream = new MemoryStream(Convert.FromBase64String(nvStream)))
            using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
            {
                var settings = new XmlReaderSettings();

                settings.CheckCharacters = false;
                settings.XmlResolver = null;
                settings.DtdProcessing = DtdProcessing.Prohibit;

                using (var reader = XmlReader.Create(gZipStream, settings))
                {
                    var xmlSerializer = new XmlSerializer(typeof(EditingProject));
                    return xmlSerializer.Deserialize(reader) as EditingProject;
                }
            }
        }

        /// <summary>
        /// Serializes an EditingProject to its base-64 stream form as a GZip archive.
        /// The XML is sanitized first: character references that denote code points
        /// not allowed in XML are removed before the content is compressed.
        /// </summary>
        /// <param name="project">The project to serialize via XML.</param>
        /// <returns>A base-64 string representing the project output, which is a valid XML GZip archive.</returns>
        public static string Serialize(EditingProject project)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            byte[] input;
            using (var ms = new MemoryStream())
            {
                var serializer = new XmlSerializer(typeof(EditingProject));
                serializer.Serialize(ms, project);
                input = ms.ToArray();
            }

            input = RemoveInvalidCharacterReferences(input);

            return Compression.CompressBytes(input);
        }

        /// <summary>
        /// Returns a copy of UTF-8 encoded XML content in which every character reference
        /// that denotes a code point not allowed by the XML Char production
        /// has been removed. Content without such character references is returned unchanged.
        /// See: <see cref="Serialize"/>.
        /// </summary>
        internal static byte[] RemoveInvalidCharacterReferences(byte[] utf8Xml)
        {
            if (utf8Xml == null || !ContainsCharacterReference(utf8Xml))
            {
                return utf8Xml;
            }

            string text = Encoding.UTF8.GetString(utf8Xml);

            bool changed = false;
            string sanitized = CharRefRegex.Replace(text, m =>
            {
                string number = m.Groups[1].Value;
                int codePoint;
                try
                {
                    codePoint = number[0] == 'x'
                        ? Convert.ToInt32(number.Substring(1), 16)
                        : int.Parse(number);
                }
                catch (Exception)
                {
                    codePoint = -1;
                }

                if (IsXmlCodePoint(codePoint))
                {
                    return m.Value;
                }

                changed = true;
                return string.Empty;
            });

            if (!changed)
            {
                return utf8Xml;
            }

            NVTrace.TraceOutput($"{nameof(EditingProjectStream)}: removed character references that are not valid in XML.");
            return Encoding.UTF8.GetBytes(sanitized);
        }

        // Character references encoded as UTF-8 consist of ASCII bytes, so the UTF-8
        // encoding of the text is irrelevant for detecting them.
        private static bool ContainsCharacterReference(byte[] utf8Xml)
        {
            for (int i = 0; i + 1 < utf8Xml.Length; i++)
            {
                if (utf8Xml[i] == '&' && utf8Xml[i + 1] == '#')
                {
                    return true;
                }
            }
            return false;
        }

        // XML Char production:
        // [#x9 | #xA | #xD | [#x20-#xD7FF] | [#xE000-#xFFFD] | [#x10000-#x10FFFF]]
        private static bool IsXmlCodePoint(int codePoint)
        {
            return codePoint == 0x9 || codePoint == 0xA || codePoint == 0xD
                || (codePoint >= 0x20 && codePoint <= 0xD7FF)
                || (codePoint >= 0xE000 && codePoint <= 0xFFFD)
                || (codePoint >= 0x10000 && codePoint <= 0x10FFFF);
        }

        private static readonly Regex CharRefRegex = new Regex("&#(x[0-9A-Fa-f]+|[0-9]+);", RegexOptions.Compiled);
    }
}
