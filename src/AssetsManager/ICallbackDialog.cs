using SelleVan.Common;
namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Summary description for CallbackDialog.
    /// </summary>
    public interface ICallbackDialog
    {
        bool CheckResult(string fileName);
    }
}
