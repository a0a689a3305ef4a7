/*
 * Declares read-only access to a metadata item as two separate strings.
 */
namespace SelleVan.Utilities {
    public interface IVMDMetadata
    {
        string MetaString { get; }
        string DisplayString { get; }
    }
}
