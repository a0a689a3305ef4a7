namespace SelleVan.AssetsManager
{
    #region FileChangedEventHandler

    /// <summary>
    /// Summary description for FileChangedEventArgs.
    /// </summary>
    public delegate void FileChangedHandler(object sender, FileChangedEventArgs e);

    #endregion
}
