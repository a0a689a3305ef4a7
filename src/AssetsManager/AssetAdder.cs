using Ace;
using Ellemex.CommonResources;
using SelleVan.AssetsManager.Properties;
using SelleVan.Assets.Interface;
using SelleVan.Runtime.Assets.Nrv.Ne;
using SelleVan.Runtime.Commands;
using SelleVan.Runtime.Contracts;
using SelleVan.Runtime.VE;
using SelleVan.Templates;
using SelleVan.Videos.Interface;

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
