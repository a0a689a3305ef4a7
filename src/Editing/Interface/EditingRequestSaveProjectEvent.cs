/*
 * Event type derived from CompositeWpfEvent that carries only plain EventArgs.
 */
using System;
using SelleVan.Common;

namespace SelleVan.Editing.Interface
{
    public class EditingRequestSaveProjectEvent : CompositeWpfEvent<EventArgs>
    {
    }
}
