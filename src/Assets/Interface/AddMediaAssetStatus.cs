namespace SelleVan.Assets.Interface
{
    /// <summary>
    /// Summary description for AddFileWorkerProgressArgsStatus.
    /// </summary>
    public enum AddMediaAssetStatus
    {
        /// <summary>
        /// ProgressChanged event
        /// </summary>
        ProgressChanged, 
        /// <summary>
        /// Completed event
        /// </summary>
        Completed   
    }
}
