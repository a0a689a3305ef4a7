/*
 * Event arguments holding one untyped, settable Parameter, set at construction, where null is
 * accepted.
 */
using System;
namespace SelleVan.Preview.Interface
{
    public class BackgroundRenderResetedEventArgs : EventArgs
    {
        public object Parameter { get; set; }

        public BackgroundRenderResetedEventArgs(object parameter)
        {
            Parameter = parameter;
        }
    }
}
