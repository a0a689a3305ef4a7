/*
 * Saves and finds custom effect property files on disk. Each effect category has its own folder
 * under AppData.AppCustomEffectFolder, and inside it each effect id has a subfolder holding one
 * ".property" file per saved name. GetCustomEffectFolder maps asset type flags to a category
 * folder. GetEffectPath builds the id subfolder, creating it, and returns the file path.
 * GetDefaultEffectName probes those paths to find an unused numbered name. GetCustomEffects reads
 * the subfolders back into id/name keys, each with its list of saved names. SaveProperties and
 * LoadMyProperties write and read CustomProperty objects as XML with XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using Ellemex.License;
using SelleVan.Common;
using SelleVan.Assets;
using SelleVan.Editing;
using SelleVan.Editing.Serialization;
using SelleVan.Assets.Interface;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Class for identify the custom effect.
    /// </summary>
    public class GuidAndName
    {
        /// <summary>
        /// Id parsed from an effect subfolder name. GuidAndName has no Equals or GetHashCode
        /// override, so as a dictionary key each instance is distinct by reference.
        /// </summary>
        public Guid ID { get; set; }
        /// <summary>
        /// For transitions, this is the text after the first underscore of the folder name, or
        /// empty when there is none. For other types GetCustomEffects leaves it null.
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// Helper class.
    /// </summary>
    public class CustomEffectHelper
    {
        /// <summary>
        /// Subfolder names, one per category, under the custom effect root.
        /// </summary>
        private const string VIDEO_EFFECT_FOLDER = "Video";
        private const string AUDIO_EFFECT_FOLDER = "Audio";
        private const string TEXT_EFFECT_FOLDER = "Text";
        private const string TRANSITION_EFFECT_FOLDER = "Transition";
        /// <summary>
        /// Cached full category paths, filled by the properties below on first read.
        /// </summary>
        private static string _videoEffectFolder;
        private static string _audioEffectFolder;
        private static string _textEffectFolder;
        private static string _transitionEffectFolder;
        /// <summary>
        /// Appended to every saved file name by GetEffectPath; GetCustomEffects strips it again.
        /// </summary>
        public const string EffectPropertyExtention = ".property";

        /// <summary>
        /// Video effect propety folder.
        /// </summary>
        private static string VideoEffectFolder
        {
            get
            {
                // The path is built once and then reused, so a later change to
                // AppData.AppCustomEffectFolder is not picked up.
                if (string.IsNullOrEmpty(_videoEffectFolder))
                {
                    _videoEffectFolder = Path.Combine(AppData.AppCustomEffectFolder, VIDEO_EFFECT_FOLDER);
                }
                return _videoEffectFolder;
            }
        }

        /// <summary>
        /// Audio effect property folder.
        /// </summary>
        private static string AudioEffectFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_audioEffectFolder))
                {
                    _audioEffectFolder = Path.Combine(AppData.AppCustomEffectFolder, AUDIO_EFFECT_FOLDER);
                }
                return _audioEffectFolder;
            }
        }

        /// <summary>
        /// Text effect property folder.
        /// </summary>
        private static string TextEffectFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_textEffectFolder))
                {
                    _textEffectFolder = Path.Combine(AppData.AppCustomEffectFolder, TEXT_EFFECT_FOLDER);
                }
                return _textEffectFolder;
            }
        }

        /// <summary>
        /// Transition property folder.
        /// </summary>
        private static string TransitionEffectFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_transitionEffectFolder))
                {
                    _transitionEffectFolder = Path.Combine(AppData.AppCustomEffectFolder, TRANSITION_EFFECT_FOLDER);
                }
                return _transitionEffectFolder;
            }
        }

        /// <summary>
        /// Get the full path of the propert file.
        /// </summary>
        /// <param name="type">AssetType</param>
        /// <param name="id">Id.</param>
        /// <param name="effectName">Effect name.</param>
        /// <returns>The full path of the propert file.</returns>
        public static string GetEffectPath(AssetType type, Guid id, string effectName, string baseName = "")
        {
            // type must match a category flag, or the null folder from GetCustomEffectFolder makes
            // Path.Combine throw.
            string parentFolderName = "";
            //Transition effect need distinguish new inserted transition and paste att trans
            if (!string.IsNullOrEmpty(baseName) && (type & (AssetType.VideoTransition | AssetType.AudioTransition)) != 0)
            {
                // A transition with a baseName gets the folder "<id>_<baseName>", e.g.
                // "<id>_Fade". Guid.ToString uses hyphens, not underscores, so GetCustomEffects
                // can split on the first underscore to recover both parts.
                parentFolderName = Path.Combine(GetCustomEffectFolder(type), id.ToString() + "_" + baseName);
            }
            else
            {
                // Every other case, including a transition without baseName, uses the bare id as
                // the folder name.
                parentFolderName = Path.Combine(GetCustomEffectFolder(type), id.ToString());
            }

            // The folder is created as a side effect, so callers can write to the returned path at
            // once. Probing from GetDefaultEffectName can therefore leave empty folders, which
            // GetCustomEffects skips.
            if (!Directory.Exists(parentFolderName))
            {
                Directory.CreateDirectory(parentFolderName);
            }
            // e.g. effectName "Blur 1" gives "<folder>/<id>/Blur 1.property".
            return Path.Combine(parentFolderName, effectName + CustomEffectHelper.EffectPropertyExtention);
        }

        /// <summary>
        /// Get the default effect name by numbering it until no such file exists.
        /// </summary>
        /// <param name="isCustom">Is custom or not.</param>
        /// <param name="originalName">Name the default name is based on.</param>
        /// <returns>Effect default save name.</returns>
        public static string GetDefaultEffectName(bool isCustom, AssetType type, Guid id, string originalName, string baseName = "")
        {
            string tmpEffectName = "";

            // Non-custom names get a space before the number ("Blur" gives "Blur 1"); custom names
            // get the number appended directly ("MyFx" gives "MyFx1").
            if (!isCustom)
            {
                tmpEffectName = originalName + " ";
            }
            else
            {
                tmpEffectName = originalName;
            }

            string effectName = "";
            int tmpIndex = 0;

            // Counts up from 1 until no file exists at that path. If "Blur 1" and "Blur 2" exist,
            // the loop returns "Blur 3".
            do
            {
                // Resets to the base each pass so that digits don't pile up.
                effectName = tmpEffectName;
                tmpIndex++;
                effectName += tmpIndex.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            while (File.Exists(GetEffectPath(type, id, effectName, baseName)));

            return effectName;
        }

        /// <summary>
        /// Get the full path of effect folder.
        /// </summary>
        /// <param name="type">AssetType</param>
        public static string GetCustomEffectFolder(AssetType type)
        {
            // Flags are tested in this order, so a type carrying several flags gets the first
            // matching folder. Video and audio transitions share one folder.
            if ((type & AssetType.VideoEffect) != 0)
            {
                return VideoEffectFolder;
            }
            else if ((type & AssetType.AudioEffect) != 0)
            {
                return AudioEffectFolder;
            }
            else if ((type & AssetType.Text) != 0)
            {
                return TextEffectFolder;
            }
            else if ((type & (AssetType.VideoTransition | AssetType.AudioTransition)) != 0)
            {
                return TransitionEffectFolder;
            }

            // Null when no category flag is set; callers test for it.
            return null;
        }

        /// <summary>
        /// Get acceptble custom effects for a special effect Category.
        /// </summary>
        /// <param name="type">The Category will be get custom effects.</param>
        /// <returns>custom effect names.</returns>
        public static IDictionary<GuidAndName, IList<string>> GetCustomEffects(CategoryType type)
        {
            AssetType assetType = AssetType.None;

            switch (type)
            {
                case CategoryType.VideoEffect:
                    assetType = AssetType.VideoEffect;
                    // Video effects are listed only when the MyEffects license limitation value is
                    // positive; otherwise the result is null, the same as having no effects.
                    if (LicenseHelper.GetLimitationValue(LicenseLimitationId.MyEffects, false, false) <= 0)
                    {
                        return null;
                    }
                    break;
                case CategoryType.AudioEffect:
                    assetType = AssetType.AudioEffect;
                    break;
                case CategoryType.Text:
                    assetType = AssetType.Text;
                    break;
                case CategoryType.Transition:
                    assetType = AssetType.VideoTransition | AssetType.AudioTransition;
                    break;
            }

            // An unmatched category leaves AssetType.None, which gives a null folder and thus a
            // null result.
            return GetCustomEffects(assetType);
        }

        /// <summary>
        /// Gets the custom effects for one asset.
        /// </summary>
        public static IDictionary<GuidAndName, IList<string>> GetCustomEffects(AssetType type)
        {

            string folderName = GetCustomEffectFolder(type);

            // Null rather than an empty dictionary for an unknown type, a missing folder or no
            // subfolders, so callers must test for null.
            if (string.IsNullOrEmpty(folderName) || !Directory.Exists(folderName))
            {
                return null;
            }

            string[] directories = Directory.GetDirectories(folderName);

            if (directories.Length == 0)
            {
                return null;
            }

            IDictionary<GuidAndName, IList<string>> dic = new Dictionary<GuidAndName, IList<string>>();

            foreach (string directory in directories)
            {
                string[] files = Directory.GetFiles(directory);

                // Empty id folders, such as those left by path probing, are skipped.
                if (files.Length == 0)
                {
                    continue;
                }
                IList<string> lst = new List<string>();

                foreach (string file in files)
                {
                    // Every file in the folder is listed by name without extension, whatever its
                    // extension.
                    lst.Add(Path.GetFileNameWithoutExtension(file));
                }

                // A folder name that is not a valid Guid makes the Guid constructor throw, and
                // that folder is skipped silently.
                try
                {
                    GuidAndName guid = new GuidAndName();
                    string directoryName = Path.GetFileName(directory);
                    if ((type & (AssetType.VideoTransition | AssetType.AudioTransition)) != 0)//For transition, folder = id + "_" + effectName
                    {
                        // "<id>_Fade" splits at the first underscore: ID from the part before it,
                        // Name "Fade".
                        int index = directoryName.IndexOf('_');
                        if (index < 0)
                        {
                            guid.ID = new Guid(directoryName);
                            guid.Name = string.Empty;
                        }
                        else
                        {
                            guid.ID = new Guid(directoryName.Substring(0, index));
                            guid.Name = directoryName.Substring(index + 1);
                        }
                    }
                    else
                    {
                        guid.ID = new Guid(directoryName);
                    }
                    // Add would throw on a duplicate key, but each GuidAndName is a new reference
                    // and so never collides.
                    dic.Add(guid, lst);
                }
                catch { }
            }

            return dic;
        }

        /// <summary>
        /// Save the custom efects to specified file.
        /// </summary>
        public static void SaveProperties(string path, PropertySet propertySet)
        {
            // Wraps the property set in a CustomProperty whose new EffectProperty is filled by
            // propertySet.Serialize, then writes it through the XML overload.
            CustomProperty custmPropertySet = new CustomProperty();

            custmPropertySet.EffectProperty = new Editing.Serialization.EffectProperty();
            propertySet.Serialize(custmPropertySet.EffectProperty);
            CustomEffectHelper.SaveProperties(path, custmPropertySet);
        }

        /// <summary>
        /// Save the custom property to specified file.
        /// </summary>
        public static void SaveProperties(string path, CustomProperty customPro)
        {
            // A null object writes nothing and leaves any existing file untouched.
            if (customPro == null)
            {
                return;
            }

            // Serializing into memory first means the file is opened, and truncated by
            // FileMode.Create, only after serialization has succeeded.
            using (MemoryStream ms = new MemoryStream())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(CustomProperty));
                serializer.Serialize(ms, customPro);
                ms.Seek(0, SeekOrigin.Begin);

                using (Stream file = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
                {
                    // ToArray returns the whole buffer whatever the stream position, and the
                    // length matches it.
                    file.Write(ms.ToArray(), 0, (int)ms.Length);
                }
            }
        }

        /// <summary>
        /// Load property form a certain path.
        /// </summary>
        public static CustomProperty LoadMyProperties(string path)
        {
            // Returns null when the file is missing, when the content is not a CustomProperty, or
            // on any exception, which is logged through NVTrace.ExceptionOutput.
            try
            {
                if (File.Exists(path))
                {
                    using (FileStream fs = new FileStream(path, FileMode.Open))
                    {
                        fs.Seek(0, SeekOrigin.Begin);

                        XmlSerializer serializer = new XmlSerializer(typeof(CustomProperty));

                        CustomProperty propertySet = serializer.Deserialize(fs) as CustomProperty;

                        fs.Close();

                        return propertySet;
                    }
                }
            }
            catch (Exception ex)
            {
                NVTrace.ExceptionOutput(ex);
            }

            return null;
        }

        /// <summary>
        /// Add my effect to favorite.
        /// </summary>
        public static void AddMyEffectToFavorite(AssetType assetType, string customName)
        {
            // Only forwards the call to the CustomEffectManager singleton.
            CustomEffectManager.Instance.AddToFavorite(assetType, customName);
        }
    }
}
