/*
 * Event type that History publishes with empty arguments whenever its undo stack changes.
 */
using System;

using SelleVan.Common;

namespace SelleVan.Utilities.UndoRedo
    {
    public class UndoRedoChangedEvent : CompositeWpfEvent<EventArgs>
        {
        }
    }
