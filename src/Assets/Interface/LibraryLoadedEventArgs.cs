/*
 * Empty payload, so the event itself is the whole signal.
 */
using System;

namespace SelleVan.Assets.Interface
{
    public class LibraryLoadedEventArgs : System.EventArgs
    {
    }
}
