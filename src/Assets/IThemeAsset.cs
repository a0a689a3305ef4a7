using System;
using SelleVan.Common;

namespace SelleVan.Assets
{
    /// <summary>
    /// Summary description for IThemeAsset.
    /// </summary>
    public interface IThemeAsset : IAsset
    {
        /// <summary>
        /// Get the guid of the Theme
        /// </summary>
        Guid Guid { get; }

        /// <summary>
        /// Get the group name of the Theme
        /// </summary>
        string GroupName { get; }

        /// <summary>
        /// Get the template path of the Theme
        /// </summary>
        string TemplatePath { get; }

        /// <summary>
        /// Get the aspect ratio of the Theme template
        /// </summary>
        VMDAspectRatio AspectRatio { get; }

        string DefaultMenu { get; }

        /// <summary>
        /// Get Whether the theme asset is hd or not.
        /// </summary>
        bool IsHD { get; }
    }
}
