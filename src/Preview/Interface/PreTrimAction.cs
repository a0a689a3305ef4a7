/*
 * Pre-trim outcomes: subclip generated, image length changed, or clip trimmed.
 */
namespace SelleVan.Preview.Interface
{
    public enum PreTrimAction
    {
        SubClipGenerated,
        ImageLenChanged,
        ClipTrimed
    }
}
