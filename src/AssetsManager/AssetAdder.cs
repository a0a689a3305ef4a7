/*
 * Two argument holders: one carries a file name, its error code and its asset; the other carries
 * whether an operation had an error or was cancelled.
 */
using SelleVan.Assets.Interface;

namespace SelleVan.AssetsManager
{
    public sealed class AssetAdderProgressChangedArgs
    {
        public AssetAdderProgressChangedArgs(string fileName, AssetAddErrCode errCode, FileAsset fileAsset)
        {
            FileName = fileName;
            ErrCode = errCode;
            FileAsset = fileAsset;
        }

        /// <summary>
        /// Each property has a public setter, so its value can change after construction.
        /// </summary>
        public string FileName { get; set; }
        public AssetAddErrCode ErrCode { get; set; }
        public FileAsset FileAsset { get; set; }
    }
    public sealed class AssetAdderCompletedArgs
    {
        public AssetAdderCompletedArgs(bool hasError, bool isCancelled)
        {
            HasError = hasError;
            IsCancelled = isCancelled;
        }

        public bool HasError { get; set; }
        public bool IsCancelled { get; set; }
    }
}
