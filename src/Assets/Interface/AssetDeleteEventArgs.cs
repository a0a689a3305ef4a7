/*
 * Carries a deletion from a library: which delete actions were taken, the library, and the list of
 * deleted asset IDs. All three are fixed by the constructor.
 */
using System.Collections.Generic;

namespace SelleVan.Assets.Interface
{
    public class AssetDeleteEventArgs : System.EventArgs
    {
        private LibraryId _libraryId;
        private AssetDeleteActions _deletedActions;
        private List<AssetId> _assetIdList;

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
        public AssetDeleteActions DeletedActions
        {
            get
            {
                return this._deletedActions;
            }

            private set
            {
                this._deletedActions = value;
            }
        }
        /// <summary>
        /// The property cannot be reassigned, but it returns a mutable List, so a subscriber can
        /// still change the list's contents.
        /// </summary>
        public List<AssetId> AssetIdList
        {
            get
            {
                return this._assetIdList;
            }

            private set
            {
                this._assetIdList = value;
            }
        }

        /// <summary>
        /// No argument is validated, so a null list or library passes through to subscribers.
        /// </summary>
        public AssetDeleteEventArgs(AssetDeleteActions deletedActions, LibraryId libraryId, List<AssetId> assetIdList)
        {
            this.DeletedActions = deletedActions;
            this.LibraryId = libraryId;
            this.AssetIdList = assetIdList;
        }
    }
}
