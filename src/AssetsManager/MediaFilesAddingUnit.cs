using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// A request to add media files, handed to MediaAssetManager.AddMediaFilesAsync.
    /// The events are raised with the unit as sender.
    /// </summary>
    internal sealed class MediaFilesAddingUnit
    {
        public Guid ID { get; set; }

        public IDictionary<string, AddAVInfo> FilesToAdd { get; set; }

        public bool RequestCompleted { get; set; }

        public bool CanUndo { get; set; }

        public object RequestSource { get; set; }

        /// <summary>
        /// Raised for each file detected; the user state is an AssetAdderProgressChangedArgs.
        /// </summary>
        public event ProgressChangedEventHandler OnProgressChanged;

        /// <summary>
        /// Raised when all files are detected.
        /// </summary>
        public event RunWorkerCompletedEventHandler OnAddCompleted;

        internal void RaiseProgressChanged(ProgressChangedEventArgs e)
        {
            ProgressChangedEventHandler handler = OnProgressChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal void RaiseAddCompleted(RunWorkerCompletedEventArgs e)
        {
            RequestCompleted = true;

            RunWorkerCompletedEventHandler handler = OnAddCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
