namespace SelleVan.Editing
{
    using System;

    /// <summary>
    /// Event data of FrameProvider.FrameRetrieved: which kind of frame has been retrieved.
    /// </summary>
    internal class FrameRetrievedEventArgs : EventArgs
    {
        internal FrameRetrievedEventArgs(FrameType frameType)
        {
            FrameType = frameType;
        }

        /// <summary>
        /// Gets the kind of frame that has been retrieved.
        /// </summary>
        public FrameType FrameType { get; private set; }
    }
}
