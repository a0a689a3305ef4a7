/*
 * Shared counter issuing ids 1, 2, 3 and so on, restarting at 1 after ResetID.
 */
namespace SelleVan.Editing.Serialization.Internal
{
    internal static class IDProvider
    {
        private static int ID;

        internal static void ResetID()
        {
            ID = 0;
        }

        internal static int NewID()
        {
            return ++ID;
        }
    }
}
