/*
 * Reads and writes a file's tag list through the global metadata provider, storing it as one
 * string with a CRLF after each tag. Each public entry point checks whether it runs on
 * AssetHelper.AssetDispathcer; if not, it calls itself again synchronously on that dispatcher and
 * returns the captured result. Adding and removing read the current tags, match them
 * case-insensitively against the given ones, and write the whole list back. Errors in the tag
 * operations are traced and turned into null or false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;
using Ellemex.Framework.SmmAppConfig;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;
using SelleVan.Common;

namespace SelleVan.AssetsManager.Serialization
{
    public class TagManager
    {
        /// <summary>
        /// The only property key requested or written; keySet wraps it in a fresh one-element list
        /// on each access.
        /// </summary>
        static readonly IPropertyKey keyTag = PropertyKeyFactory.Create(PredefinedPropertyKey.PropertyTag);

        private static IList<IPropertyKey> keySet
        {
            get { return new List<IPropertyKey>() { keyTag }; }
        }

        /// <summary>
        /// Each access returns a new instance.
        /// </summary>
        public static TagSuggestionProvider TagSuggestionProvider
        {
            get { return new TagSuggestionProvider(); }
        }

        public static bool CheckSharedFolder(string folderPath, bool isAdd)
        {     
            if (AssetHelper.AssetDispathcer != Dispatcher.CurrentDispatcher)
            {
                bool ret = false;
                // Invoke blocks until the delegate has run on the asset dispatcher, so ret is set
                // before it is returned.
                AssetHelper.AssetDispathcer.Invoke(new Action(() =>
                {
                    ret = GMDSProvider.Instance.CheckSharedFolder(folderPath, isAdd);
                }));

                return ret;
            }

            return GMDSProvider.Instance.CheckSharedFolder(folderPath, isAdd);
        }

        public static IList<string> GetTagsForFile(string filePath)
        {
            if (AssetHelper.AssetDispathcer != Dispatcher.CurrentDispatcher)
            {
                IList<string> tagList = null;
                AssetHelper.AssetDispathcer.Invoke(new Action(() =>
                {
                    // The recursive call runs on the asset dispatcher, where the check passes and
                    // control goes straight to the internal read.
                    tagList = GetTagsForFile(filePath);
                }));
                return tagList;
            }

            return InternalGetTagsFromFile(filePath);
        }

        static IList<string> InternalGetTagsFromFile(string filePath)
        {
            return InternalGetTagsFromFile(filePath, false);
        }

        /// <summary>
        /// With throwOnError false, a failed read and a file with no tags both give null. Add and
        /// remove pass true so a failed read reaches their catch and returns false, instead of
        /// MergeTags treating null as "no tags" and overwriting the file with only the new ones.
        /// </summary>
        static IList<string> InternalGetTagsFromFile(string filePath, bool throwOnError)
        {
            try
            {
                IGlobalMetadataProvider provider = CreateMetadataProvider();
                if (provider == null)
                    return null;
                IMediaPath mediaPath = CreateMediaPath(filePath);
                if (mediaPath == null)
                    return null;               

                // Passed with UpdateIfNeeded; if file info cannot be built for the path,
                // DateTime.MinValue is passed instead.
                DateTime lastModifiedTime = GetLastModifiedTime(filePath);
                IObjectMetadata objectMetadata = provider.GetMetadata(mediaPath, keySet, lastModifiedTime, GmdsUpdate.UpdateIfNeeded);
                if (objectMetadata == null)
                    return null;
                // A missing or non-string tag value gives null, not an empty list.
                return ParseTagValue(objectMetadata.GeneralMetadata.TryGetObject(keyTag));
            }
            catch (Exception ex)
            {
                NVTrace.ExceptionOutput(ex);
                if (throwOnError)
                    throw;
                return null;
            }
        }

        public static bool SetTagsToFile(string filePath, IList<string> newTags)
        {
            if (AssetHelper.AssetDispathcer != Dispatcher.CurrentDispatcher)
            {
                bool succeed = false;
                AssetHelper.AssetDispathcer.Invoke(new Action(() =>
                {
                    succeed = SetTagsToFile(filePath, newTags);
                }));
                return succeed;
            }

            return InternalSetTagsToFile(filePath, newTags);
          
        }

        static bool InternalSetTagsToFile(string filePath, IList<string> newTags)
        {
            try
            {
                // A null list returns false, but an empty list is still written as an empty
                // string, which clears the tags.
                if (newTags == null)
                    return false;
                IGlobalMetadataProvider provider = CreateMetadataProvider();
                if (provider == null)
                    return false;
                IMediaPath mediaPath = CreateMediaPath(filePath);
                if (mediaPath == null)
                    return false;

                DateTime lastModifiedTime = GetLastModifiedTime(filePath);
                var sb = new System.Text.StringBuilder();
                foreach (string tag in newTags)
                {
                    // For example, ["a","b"] is stored as "a\r\nb\r\n"; ParseTagValue splits on
                    // CRLF and drops empty entries, so the stored text reads back as ["a","b"].
                    sb.Append(tag); sb.Append("\r\n");
                }
                var container = new PropertyContainer();
                container.SetString(keyTag, sb.ToString());
                provider.StoreMetadata(mediaPath, container, lastModifiedTime);
                return true;
            }
            catch (Exception ex)
            {
                NVTrace.ExceptionOutput(ex);
                return false;
            }
        }

        public static bool AddTagsToFile(string filePath, IList<string> tagsToAdd)
        {
            if (AssetHelper.AssetDispathcer != Dispatcher.CurrentDispatcher)
            {
                bool succeed = false;
                AssetHelper.AssetDispathcer.Invoke(new Action(() =>
                {
                    succeed = AddTagsToFile(filePath, tagsToAdd);
                }));
                return succeed;
            }

            return InternalAddTagsToFile(filePath, tagsToAdd);
         
        }

        static bool InternalAddTagsToFile(string filePath, IList<string> tagsToAdd)
        {
            try
            {
                if (tagsToAdd == null)
                    return false;
                var orginalTags = InternalGetTagsFromFile(filePath, true);
                orginalTags = MergeTags(orginalTags, tagsToAdd);
                // Goes through the public method, which finds it is already on the asset
                // dispatcher and calls the internal write directly.
                return SetTagsToFile(filePath, orginalTags);
            }
            catch (Exception ex)
            {
                NVTrace.ExceptionOutput(ex);
                return false;
            }
        }

        public static bool RemoveTagsFromFile(string filePath, IList<string> tagsToRemove)
        {
            if (AssetHelper.AssetDispathcer != Dispatcher.CurrentDispatcher)
            {
                bool succeed = false;
                AssetHelper.AssetDispathcer.Invoke(new Action(() =>
                {
                    succeed = RemoveTagsFromFile(filePath, tagsToRemove);
                }));
                return succeed;
            }

            return InternalRemoveTagsFromFile(filePath, tagsToRemove);

        }

        static bool InternalRemoveTagsFromFile(string filePath, IList<string> tagsToRemove)
        {
            try
            {
                // An empty removal list returns false and leaves the file untouched.
                if (tagsToRemove == null || tagsToRemove.Count == 0)
                    return false;
                var orginalTags = InternalGetTagsFromFile(filePath, true);
                // If the file had no tags, CrossMergeTags returns an empty list, which is written,
                // so the call still returns true.
                orginalTags = CrossMergeTags(orginalTags, tagsToRemove);
                return SetTagsToFile(filePath, orginalTags);
            }
            catch (Exception ex)
            {
                NVTrace.ExceptionOutput(ex);
                return false;
            }
        }

        static IMediaPath CreateMediaPath(string filePath)
        {
            try
            {
                var factory = new MediaPathFactory();
                // Only ArgumentException is caught and turned into null here; any other exception
                // goes up to the caller's catch.
                Uri fileUri = new Uri(filePath);
                return factory.CreateFromUri(fileUri, false);
            }
            catch (ArgumentException ex)
            {
                NVTrace.ExceptionOutput(ex);
            }
            return null;
        }

        /// <summary>
        /// A new composition container is built on every call; the provider is not cached.
        /// </summary>
        static IGlobalMetadataProvider CreateMetadataProvider()
        {
            var builder = new SmmDependencyBuilder();
            var catalog = builder.CreateCompositionContainer(0, PolicyParameters.None);
            return catalog.GetExportedValue<IGlobalMetadataProvider>();
        }

        static IList<string> ParseTagValue(object tagValue)
        {
            string strTag = tagValue as string;
            if (strTag != null)
            {
                // For example, "Beach\r\n\r\nSun\r\n" gives ["Beach","Sun"].
                return new List<string>(strTag.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
            }

            return null;
        }

        /// <summary>
        /// ArgumentException and NotSupportedException from a bad path give DateTime.MinValue; a
        /// path to a file that does not exist does not throw here.
        /// </summary>
        static DateTime GetLastModifiedTime(string filePath)
        {
            try
            {
                FileInfo finfo = new FileInfo(filePath);
                return finfo.LastWriteTimeUtc;
            }
            catch (ArgumentException)
            {
            }
            catch (NotSupportedException)
            {
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Appends to tagList in place and returns it, adding only tags not already present
        /// ignoring case. ["Beach","Sun"] plus ["sun","Sea"] gives ["Beach","Sun","Sea"]. Repeats
        /// within tagsToAdd collapse because later checks see tags just added, but when tagList is
        /// null, tagsToAdd is returned unchanged.
        /// </summary>
        static IList<string> MergeTags(IList<string> tagList, IList<string> tagsToAdd)
        {
            if (tagList == null)
            {
                return tagsToAdd;
            }
            foreach (var tag in tagsToAdd)
            {
                bool hasTag = false;
                foreach (var dup in tagList)
                {
                    if (String.Compare(dup, tag, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        hasTag = true;
                        break;
                    }
                }

                if (!hasTag)
                {
                    tagList.Add(tag);
                }
            }
            return tagList;
        }

        /// <summary>
        /// Removes, in place, every entry of tagList equal ignoring case to any tag in
        /// tagsToRemove; a null tagList gives a new empty list.
        /// </summary>
        static IList<string> CrossMergeTags(IList<string> tagList, IList<string> tagsToRemove)
        {
            if (tagList == null)
            {
                return new List<string>();
            }
            foreach (var tag in tagsToRemove)
            {
                // Walking backwards keeps RemoveAt from shifting an unchecked item into the index
                // just visited, so every match goes: ["A","b","a"] minus ["a"] gives ["b"].
                for (int i = tagList.Count - 1; i >= 0; i--)
                {
                    if (String.Compare(tagList[i], tag, StringComparison.OrdinalIgnoreCase) == 0)
                        tagList.RemoveAt(i);
                }
            }
            return tagList;
        }
    }
}
