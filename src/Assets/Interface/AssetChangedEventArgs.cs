/*
 * Carries a change to one media asset in a library: the library, plus the asset before and after
 * the change. The values are set once by the constructor and cannot be reassigned afterwards.
 */
namespace SelleVan.Assets.Interface
{
    /// <summary>
    /// AssetChangedEventArgs
    /// </summary>
    public class AssetChangedEventArgs : System.EventArgs
    {
        private LibraryId _libraryId;
        private IMediaAsset _oldMedia;
        private IMediaAsset _newMedia;


        public LibraryId LibraryId
        {
            get
            {
                return this._libraryId;
            }

            private set
            {
                this._libraryId = value;
            }
        }
        public IMediaAsset OldMedia
        {
            get
            {
                return this._oldMedia;
            }

            private set
            {
                this._oldMedia = value;
            }
        }
        public IMediaAsset NewMedia
        {
            get
            {
                return this._newMedia;
            }

            private set
            {
                this._newMedia = value;
            }
        }

        /// <summary>
        /// Neither media argument is checked, so a subscriber has to allow for either being null.
        /// </summary>
        public AssetChangedEventArgs(LibraryId libraryId, IMediaAsset oldMedia, IMediaAsset newMedia)
        {
            this.LibraryId = libraryId;
            this.OldMedia = oldMedia;
            this.NewMedia = newMedia;
        }
    }
}
