/*
 * Immutable payload holding one boolean, IsActive, fixed at construction with no setter to change
 * it later.
 */
using System;

namespace SelleVan.Editing.Interface
{
    public class EditingMainWinActiveChangedEventArgs : EventArgs
    {
        private bool isActive;
        public bool IsActive
        {
            get { return isActive;  }
        }

        public EditingMainWinActiveChangedEventArgs(bool isActive)
        {
            this.isActive = isActive;
        }
    }
}
