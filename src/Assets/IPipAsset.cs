using System;
using SelleVan.Common;

namespace SelleVan.Assets
{
    /// <summary>
    /// Summary description for IPipAsset.
    /// </summary>
    public interface IPipAsset : IAsset
    {
        /// <summary>
        /// Get the guid of the Pip
        /// </summary>
        Guid Guid { get; }

        /// <summary>
        /// Get the group name of the Pip
        /// </summary>
        string GroupName { get; }

        /// <summary>
        /// Get the template path of the Pip
        /// </summary>
        string TemplatePath { get; }

        /// <summary>
        /// Get the aspect ratio of the Pip template
        /// </summary>
        VMDAspectRatio AspectRatio { get; }

        string DefaultBackground { get; }

        /// <summary>
        /// The default property values in the template will define the default layout and duration of Pip.
        /// </summary>
        double DefaultDuration { get; }

        /// <summary>
        /// Specified the theme's minimum duration.
        /// </summary>
        double MinimumDuration { get; }

        /// <summary>
        /// Get the preview file of the Pip template
        /// </summary>
        string PreviewFile { get; }
    }
}
