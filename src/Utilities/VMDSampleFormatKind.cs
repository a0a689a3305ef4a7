namespace SelleVan.Utilities
{
    /// <summary>
    /// Kinds of VMDSampleFormat; Undefined lies outside the codes a VMDSampleFormat stores (-1 to 2).
    /// </summary>
    public enum VMDSampleFormatKind
    {
        Undefined = -2
    }
}
