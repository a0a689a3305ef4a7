using System;
using System.Collections.Generic;

namespace SelleVan.Assets
{
    /// <summary>
    /// Summary description for IEffectFile.
    /// </summary>
    public interface IEffectFile : IAsset
    {
        /// <summary>
        /// Get the Name of Effect.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Get the GroupName of Effect. VideoEffect for VideoEffect,AudioEffect for AudioEffect,or text for text
        /// </summary>
        string GroupName { get; }

        string SubGroupName { get; }

        /// <summary>
        /// Get Guid of Effect for Ellemex,
        /// set by system,in order to associate the gnee file and effect asset.
        /// </summary>
        Guid NEEGuid { get; }

        /// <summary>
        /// Gets the effect property list defined in Xml.
        /// </summary>
        IEnumerable<IEffectProperty> PropertySet { get; }
    }

    public interface IEffectProperty
    {
        int Index { get; }

        object Value { get; }
    }
}
