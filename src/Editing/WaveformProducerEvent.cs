namespace SelleVan.Editing
{
    /// <summary>
    /// The notify event that waveform producer task raised.
    /// </summary>
    public enum WaveformProducerEvent
    {
        /// <summary>
        /// No event raised.
        /// </summary>
        None = 0x0,

        /// <summary>
        /// The waveform producer task has woke up to do work. 
        /// A producing task in derived producers because of a cache request which asking for some samples that does not cached 
        /// in current task so current task run through one cycle to load new cache and calcute wave data.
        /// </summary>
        ProgressChanged = 0x1,
        /// <summary>
        /// Producer is going to sleep. Not exist until cancled or aborted.
        /// </summary>
        AllWorkComplete = 0x2,
    }
}
