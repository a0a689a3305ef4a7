/*
 * TV formats: Unknown is 0, then NTSC, PAL, SECAM and Custom as 1 to 4.
 */
namespace SelleVan.Editing
{
    public enum TVFormat
    {
        Unknown = 0,
        NTSC = 1,
        PAL = 2,
        SECAM = 3,
        Custom = 4
    }
}
