/*
 * Clip marker kinds: Unknown is 0, and Marker1 to Marker7 equal their numbers.
 */
namespace SelleVan.Editing
{
    public enum ClipMarkerType
    {
        Unknown = 0,
        Marker1 = 1,
        Marker2 = 2,
        Marker3 = 3,
        Marker4 = 4,
        Marker5 = 5,
        Marker6 = 6,
        Marker7 = 7
    }
}
