using System;
using System.Collections.Generic;
using SelleVan.Common;
using SelleVan.Assets.Interface;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// IAcmeMetadataSink
    /// </summary>
    public interface IAcmeMetadataSink
    {
        /// <summary>
        /// SetMetadata
        /// </summary>
        void SetMetadata(string identify, object value);

        /// <summary>
        /// New
        /// </summary>
        void New(Guid guid);

        /// <summary>
        /// Done
        /// </summary>
        bool Done();

        /// <summary>
        /// AssetList
        /// </summary>
        IList<Asset> AssetList { get; }

        /// <summary>
        /// CategoryType
        /// </summary>
        CategoryType CategoryType { get; set; }

        /// <summary>
        /// MediaType
        /// </summary>
        MediaTypes MediaType { get; set; }

        /// <summary>
        /// Format
        /// </summary>
        AssetFormat Format { get; set; }

        void SetEnabled(bool enabled);
    }
}
