/*
 * Names the library whose deserialization finished and the ID of the task that did it.
 * DeserializeMediaTaskManager builds one from a finished task's LibraryId and ID, and both values
 * are fixed by the constructor.
 */
using System;

namespace SelleVan.Assets.Interface
{
    public class LibraryDeserializeArgs : System.EventArgs
    {
        private LibraryId _libraryId;
        private Guid _eventSourceId;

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


        public LibraryDeserializeArgs(LibraryId libraryId, Guid eventSourceId)
        {
            this.LibraryId = libraryId;
            this.EventSourceId = eventSourceId;
        }
    }
}
