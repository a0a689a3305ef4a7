namespace SelleVan.Preview.Interface {

    /// <summary>
    /// Background render.
    /// </summary>
    public interface IBackgroundRender {
        /// <summary>
        /// Start background render.
        /// </summary>
        void StartBR();

        /// <summary>
        /// Stop background render.
        /// </summary>
        void StopBR();

        /// <summary>
        /// Enable background render.
        /// </summary>
        void EnableBR( bool isEnable );

        /// <summary>
        /// Update BRR region.
        /// </summary>
        void UpdateBRRegion( long start, long duration );
    }
}
