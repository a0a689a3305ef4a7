/*
 * Carries the result of adding media to a library: an overall status, the library, a source ID,
 * and two maps keyed by path. One map gives the AssetId created for a path and the other gives the
 * error code for a path. All values are set once by the constructor through private setters and
 * are read-only afterwards.
 */
using System;
using System.Collections.Generic;

namespace SelleVan.Assets.Interface
{
    /// <summary>
    /// AddMediaAssetEventArgs
    /// </summary>
    public class AddMediaAssetEventArgs : System.EventArgs
    {
        private LibraryId _libraryId;
        private Guid _eventSourceId;
        private IDictionary<String, AssetId> _pathToAssetId;
        private IDictionary<String, AssetAddErrCode> _pathToErrorCode;
        private AddMediaAssetStatus _addMediaAssetStatus;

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
        public Guid EventSourceId
        {
            get
            {
                return this._eventSourceId;
            }

            private set
            {
                this._eventSourceId = value;
            }
        }
        /// <summary>
        /// Nothing ties the two maps together: no check makes sure a path appears in only one of
        /// them, or that either map is non-null.
        /// </summary>
        public IDictionary<String, AssetId> PathToAssetId
        {
            get
            {
                return this._pathToAssetId;
            }

            private set
            {
                this._pathToAssetId = value;
            }
        }
        public IDictionary<String, AssetAddErrCode> PathToErrorCode
        {
            get
            {
                return this._pathToErrorCode;
            }

            private set
            {
                this._pathToErrorCode = value;
            }
        }
        public AddMediaAssetStatus Status
        {
            get
            {
                return this._addMediaAssetStatus;
            }

            private set
            {
                this._addMediaAssetStatus = value;
            }
        }

        /// <summary>
        /// Assigns through the private setters; no argument is validated.
        /// </summary>
        public AddMediaAssetEventArgs(AddMediaAssetStatus addMediaAssetStatus, LibraryId libraryId, Guid eventSourceId,
                IDictionary<String, AssetId> pathToAssetId, IDictionary<String, AssetAddErrCode> pathToErrorCode)
        {
            this.Status = addMediaAssetStatus;
            this.LibraryId = libraryId;
            this.EventSourceId = eventSourceId;
            this.PathToAssetId = pathToAssetId;
            this.PathToErrorCode = pathToErrorCode;
        }
    }
}
