/*
 * A file asset: its path plus every stream description it contains.
 */
using System;
using System.Collections.Generic;

namespace SelleVan.Assets
{
    public interface IMediaFile : IAsset
    {
        String FilePath { get; }
        IEnumerable<IMediaStream> MediaSteams { get; }
    }
}
