/*
 * Holds one unit of deserialization work: an ID, the library it belongs to and the groups of media
 * files to read. All three are fixed by the constructor and exposed read-only.
 */
using System;
using System.Collections.Generic;
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager.Serialization;

namespace SelleVan.Assets
{
    class DeserializeMediaTask
    {
        private Guid _id;
        private IList<Group> _mediaFileGroups;
        private LibraryId _libraryId;


        public DeserializeMediaTask(Guid id, LibraryId libraryId, IList<Group> mediaFileGroups)
        {
            this._id = id;
            this._libraryId = libraryId;
            this._mediaFileGroups = mediaFileGroups;
        }


        /// <summary>
        /// DeserializeMediaTaskManager copies this ID and LibraryId into the LibraryDeserializeArgs
        /// it publishes when the task is done.
        /// </summary>
        public Guid ID
        {
            get { return this._id; }
        }
        public IList<Group> MediaFileGroups
        {
            get { return this._mediaFileGroups; }
        }
        public LibraryId LibraryId
        {
            get { return this._libraryId; }
        }
    }
}
