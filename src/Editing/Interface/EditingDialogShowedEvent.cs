/*
 * Event type that publishes EditingDialogShowedEventArgs through the CompositeWpfEvent mechanism.
 */
using System.Windows;
using SelleVan.Utilities;

namespace SelleVan.Editing.Interface
{
    public class EditingDialogShowedEvent : CompositeWpfEvent<EditingDialogShowedEventArgs> { }
}
