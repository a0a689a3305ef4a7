/*
 * Pairs an asset ID with its new thumbnail frame; both are fixed by the constructor.
 */
namespace SelleVan.Assets.Interface
{
    public class ThumbnailUpdatedEventArgs : System.EventArgs
    {
        public AssetId AssetId { get; private set; }

        public FrameSource NewThumbnail { get; private set; }

        public ThumbnailUpdatedEventArgs(AssetId id, FrameSource newThumbnail)
        {
            this.AssetId = id;
            this.NewThumbnail = newThumbnail;
        }
    }
}
