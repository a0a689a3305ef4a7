/*
 * Three load outcomes: no error, an unspecified failure, or failed file loading.
 */
namespace SelleVan.Editing.Interface
{
    public enum LoadError
    {
        NoError,
        Unknown,
        FilesLoadFailed,
    }
}
