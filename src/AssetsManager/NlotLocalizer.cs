/*
 * Looks up localized strings by id in an XML resource file for one UI culture. Setting
 * LocalizationFile loads and caches the document, and CurrentUICulture starts as the constructing
 * thread's UI culture. GetLocalText searches the cached document and falls back to the id itself
 * when nothing matches. GetNlotFile finds a file to assign by returning the first .nlot file in a
 * folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using SelleVan.Common;
using System.Threading;

namespace SelleVan.AssetsManager
{
    public class NlotLocalizer
    {
        public NlotLocalizer()
        {
            this._currentUICulture = Thread.CurrentThread.CurrentUICulture;
        }

        public string LocalizationFile
        {
            get
            {
                return this._localizationFile;
            }

            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("value");
                }
                if (!System.IO.File.Exists(value))
                {
                    throw new System.IO.FileNotFoundException(
                        "Specified file name that cannot be found.",
                        value);
                }

                // Reloads only when nothing is loaded yet, when the last load produced no
                // document, or when the path differs ignoring case, so setting the same loaded
                // path again does no work.
                if (this._localizationFile == null
                    || this._xmlDoc == null
                    || !this._localizationFile.Equals(value, System.StringComparison.OrdinalIgnoreCase))
                {
                    // The path is stored even if loading then fails; _xmlDoc then stays null and
                    // GetLocalText returns ids unchanged.
                    this._localizationFile = value;
                    this._xmlDoc = GetXmlDocument(this._localizationFile);
                }
            }
        }

        private string _localizationFile;

        private System.Globalization.CultureInfo _currentUICulture;

        public System.Globalization.CultureInfo CurrentUICulture
        {
            get
            {
                return this._currentUICulture;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("value");
                }
                this._currentUICulture = value;
            }
        }

        public string GetLocalText(string id)
        {
            // Every miss returns the id as given, so an untranslated id is shown as-is.
            if (string.IsNullOrEmpty(id) || this._xmlDoc == null)
            {
                return id;
            }
            System.Xml.XmlNode root = this._xmlDoc.SelectSingleNode("LocalizationTextResources");
            if (root == null)
            {
                return id;
            }

            foreach (System.Xml.XmlNode item in root.ChildNodes)
            {
                // Expected layout: a LocalizationTextResources root holding language elements,
                // each containing entries keyed by an id attribute. Language is matched
                // case-insensitively against the culture name, and the match is exact, so culture
                // "en-US" does not use an "en" block. Every element child must carry the
                // attribute, since it is read directly.
                if (item.NodeType == System.Xml.XmlNodeType.Element
                    && string.Compare(
                    item.Attributes["language"].Value,
                    this.CurrentUICulture.Name,
                    StringComparison.OrdinalIgnoreCase) == 0)
                {
                    foreach (System.Xml.XmlNode node in item.ChildNodes)
                    {
                        if (node.NodeType == System.Xml.XmlNodeType.Element
                            && string.Compare(node.Attributes["id"].Value, id, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // The first matching entry wins; later entries with the same id are
                            // ignored.
                            return node.InnerText;
                        }
                    }
                }
            }
            return id;
        }

        private System.Xml.XmlDocument _xmlDoc = null;

        /// <summary>
        /// Returns the nlot file path by specified dictionary path.
        /// </summary>
        /// <param name="dicPath">
        /// A String specifing the dictionary.
        /// </param>
        /// <returns>
        /// A string value returns the path of the .nlot file.
        /// </returns>
        public static string GetNlotFile(string dicPath)
        {
            if (string.IsNullOrEmpty(dicPath))
            {
                return null;
            }

            string[] files = null;
            try
            {
                // Lists only the top folder. A bad path, denied access and IO errors, including a
                // missing folder, all give null.
                files = Directory.GetFiles(dicPath);
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
            catch (IOException)
            {
                return null;
            }

            foreach (string str in files)
            {
                // Returns the first file with a .nlot extension in any letter case, in the order
                // the file system lists them.
                if (string.Compare(System.IO.Path.GetExtension(str), ".nlot", System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return str;
                }
            }

            return null;
        }

        private static System.Xml.XmlDocument GetXmlDocument(string filePath)
        {
            System.Xml.XmlDocument xmlDoc = null;
            try
            {
                xmlDoc = new System.Xml.XmlDocument();
                // With no resolver, external resources referenced by the document are not fetched
                // while loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(filePath);
            }
            catch (System.Xml.XmlException e)
            {
                // Malformed XML is traced and gives null; other load errors are not caught here
                // and reach the caller of the LocalizationFile setter.
                NVTrace.ExceptionOutput(e);
                xmlDoc = null;
            }

            return xmlDoc;
        }
    }
}
