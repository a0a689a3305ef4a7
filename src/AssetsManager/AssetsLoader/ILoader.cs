using System.ComponentModel;

namespace SelleVan.AssetsManager.AssetsLoader
{
    /// <summary>
    /// Loads assets in the background.
    /// </summary>
    internal interface ILoader
    {
        event RunWorkerCompletedEventHandler LoadCompleted;

        void LoadAsync();
    }
}
