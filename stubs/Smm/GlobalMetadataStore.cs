// Stand-in for the Ellemex.Framework shared media metadata store (SMM/GMDS): property keys, media paths and a global metadata provider found through MEF, holding the metadata in memory for the process.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Ellemex.Framework.SmmBasics;

namespace Ellemex.Framework.SmmContracts
{
    public interface IPropertyKey
    {
        string Name { get; }
    }

    public interface IMediaPath
    {
        /// <summary>The full local path of the media file.</summary>
        string FullPath { get; }
    }

    public interface IObjectMetadata
    {
        PropertyContainer GeneralMetadata { get; }
    }

    public enum GmdsUpdate
    {
        UpdateIfNeeded
    }

    public interface IGlobalMetadataProvider
    {
        /// <summary>The stored values of the keys for the file; null when nothing is stored for it.</summary>
        IObjectMetadata GetMetadata(IMediaPath mediaPath, IList<IPropertyKey> keys, DateTime lastModifiedTime, GmdsUpdate update);
        /// <summary>Stores the container's values for the file, over the ones stored before.</summary>
        void StoreMetadata(IMediaPath mediaPath, PropertyContainer container, DateTime lastModifiedTime);
    }
}

namespace Ellemex.Framework.SmmBasics
{
    using Ellemex.Framework.SmmContracts;

    public enum PredefinedPropertyKey
    {
        PropertyTag
    }

    public static class PropertyKeyFactory
    {
        public static IPropertyKey Create(PredefinedPropertyKey key)
        {
            return new PropertyKey(key.ToString());
        }

        private sealed class PropertyKey : IPropertyKey
        {
            public PropertyKey(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }
        }
    }

    /// <summary>Values by key name.</summary>
    public class PropertyContainer
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void SetString(IPropertyKey key, string value)
        {
            Values[key.Name] = value;
        }

        /// <summary>Null when the container holds no value for the key.</summary>
        public object TryGetObject(IPropertyKey key)
        {
            object value;
            return Values.TryGetValue(key.Name, out value) ? value : null;
        }
    }

    public class MediaPathFactory
    {
        /// <summary>Only local file URIs name media here; any other throws ArgumentException.</summary>
        public IMediaPath CreateFromUri(Uri uri, bool isFolder)
        {
            if (uri == null || !uri.IsFile)
                throw new ArgumentException("Not a local media path: " + uri, "uri");
            return new MediaPath(Path.GetFullPath(uri.LocalPath));
        }

        private sealed class MediaPath : IMediaPath
        {
            public MediaPath(string fullPath)
            {
                FullPath = fullPath;
            }

            public string FullPath { get; private set; }
        }
    }

    /// <summary>Suggests tags to the tag editor; nothing asks it for suggestions here.</summary>
    public class TagSuggestionProvider
    {
    }

    [Export(typeof(IGlobalMetadataProvider))]
    internal sealed class GlobalMetadataProvider : IGlobalMetadataProvider
    {
        // One store for the process, whichever container hands the provider out; paths compare as on Windows.
        private static readonly Dictionary<string, PropertyContainer> s_store = new Dictionary<string, PropertyContainer>(StringComparer.OrdinalIgnoreCase);

        public IObjectMetadata GetMetadata(IMediaPath mediaPath, IList<IPropertyKey> keys, DateTime lastModifiedTime, GmdsUpdate update)
        {
            lock (s_store)
            {
                PropertyContainer stored;
                if (!s_store.TryGetValue(mediaPath.FullPath, out stored))
                    return null;
                var result = new ObjectMetadata();
                foreach (IPropertyKey key in keys)
                {
                    object value = stored.TryGetObject(key);
                    if (value != null)
                        result.GeneralMetadata.Values[key.Name] = value;
                }
                return result;
            }
        }

        public void StoreMetadata(IMediaPath mediaPath, PropertyContainer container, DateTime lastModifiedTime)
        {
            lock (s_store)
            {
                PropertyContainer stored;
                if (!s_store.TryGetValue(mediaPath.FullPath, out stored))
                    s_store[mediaPath.FullPath] = stored = new PropertyContainer();
                foreach (var value in container.Values)
                    stored.Values[value.Key] = value.Value;
            }
        }

        private sealed class ObjectMetadata : IObjectMetadata
        {
            public ObjectMetadata()
            {
                GeneralMetadata = new PropertyContainer();
            }

            public PropertyContainer GeneralMetadata { get; private set; }
        }
    }
}

namespace Ellemex.Framework.SmmAppConfig
{
    using Ellemex.Framework.SmmContracts;

    public enum PolicyParameters
    {
        None
    }

    public class SmmDependencyBuilder
    {
        /// <summary>A MEF container that exports the global metadata provider.</summary>
        public CompositionContainer CreateCompositionContainer(int clientId, PolicyParameters policy)
        {
            return new CompositionContainer(new TypeCatalog(typeof(GlobalMetadataProvider)));
        }
    }
}
