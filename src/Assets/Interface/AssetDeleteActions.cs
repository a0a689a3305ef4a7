namespace SelleVan.Assets.Interface
{
    /// <summary>
    /// What was deleted when an asset goes away.
    /// </summary>
    public enum AssetDeleteActions
    {
        AssetFileDeleted = 0,
        AssetDeleted = 1
    }
}
