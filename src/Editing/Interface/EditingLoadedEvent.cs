/*
 * Defines an event type, derived from CompositeWpfEvent, whose arguments report how a load ended.
 * They hold a LoadError and a list of failed file names. Both are set once by the constructor and
 * exposed through read-only properties.
 */
using System;
using System.Collections.Generic;
using SelleVan.Common;

namespace SelleVan.Editing.Interface
{
    public class EditingLoadedEvent : CompositeWpfEvent<EditingLoadedEventArgs>
    {
    }

    public class EditingLoadedEventArgs : EventArgs
    {
        private LoadError error;
        private IList<string> files;

        /// <summary>
        /// The load project error
        /// </summary>
        public LoadError Error
        {
            get
            {
                return this.error;
            }
        }

        /// <summary>
        /// The file load fail list
        /// </summary>
        public IList<string> FailedFiles
        {
            get
            {
                return this.files;
            }
        }

        /// <summary>
        /// The list reference is stored as passed, so the caller's list is the one exposed; no null
        /// check is made on either argument.
        /// </summary>
        public EditingLoadedEventArgs(LoadError error, IList<string> files)
        {
            this.error = error;
            this.files = files;
        }
    }
}
