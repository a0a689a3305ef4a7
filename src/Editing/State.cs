/*
 * Internal run states with fixed values, from Ready = 0 to Failed = 3.
 */
namespace SelleVan.Editing
{
    internal enum State
    {
        Ready = 0,
        Running = 1,
        Compeleted = 2,
        Failed = 3
    }
}
