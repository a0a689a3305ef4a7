/*
 * Holds a start and stop time as longs, and hides System.TimeSpan inside this namespace.
 */
namespace SelleVan.Editing.Title
{
    public struct TimeSpan
    {
        public long StartTime;
        public long StopTime;
    }
}
