/*
 * Records the host hands back from its detection and import dialogs (IExternalFunctionManager).
 * The editor only passes them on; it reads no member of them.
 */
namespace SelleVan.Utilities.ExternalFunction
{
    /// <summary>
    /// A clip found by scene, music or commercial detection.
    /// </summary>
    public sealed class ClipInfo
    {
    }

    /// <summary>
    /// A file chosen in the host's import dialog.
    /// </summary>
    public sealed class ImportFileInfo
    {
    }

    /// <summary>
    /// A device the host can import from.
    /// </summary>
    public sealed class DeviceInfo
    {
    }
}
