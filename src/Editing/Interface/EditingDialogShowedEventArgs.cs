/*
 * Immutable payload carrying a dialog object and a flag, both set only by the constructor; IsClose
 * is false when the second argument is omitted.
 */
using System;

namespace SelleVan.Editing.Interface
{
    public class EditingDialogShowedEventArgs : EventArgs
    {
        private object dialog;
        public object Dialog
        {
            get { return dialog; }
        }

        private bool isClose;
        public bool IsClose
        {
            get { return isClose; } 
        }

        public EditingDialogShowedEventArgs(object dialog, bool isClose = false)
        {
            this.dialog = dialog;
            this.isClose = isClose;
        }
    }
}
