/*
 * Event and arguments that History publishes when undoing or redoing a command named RidBlackBars
 * or UndoRidBlackBars, sent before the command itself is replayed.
 */
using System;

using SelleVan.Common;

namespace SelleVan.Utilities.UndoRedo
    {
    public class UndoRedoRidBlackEdgeEvent : CompositeWpfEvent<UndoRedoRidBlackEdgeEventArgs>
        {
        }

    public class UndoRedoRidBlackEdgeEventArgs : EventArgs
        {
        private bool mIsUndo;
        private bool mIsRidBlackEdge;

        public bool IsUndo
            {
            get { return mIsUndo; }
            }

        public bool IsRidBlackEdge
            {
            get { return mIsRidBlackEdge; }
            }

        public bool IsNeedCalculateBlackBars
            {
            get 
                { 
                // True when exactly one flag is set. Undoing UndoRidBlackBars gives (true, false)
                // and redoing RidBlackBars gives (false, true), both true, while undoing
                // RidBlackBars gives (true, true), which is false.
                return ((IsUndo && !IsRidBlackEdge) || (!IsUndo && IsRidBlackEdge)); 
                }
            }

        public UndoRedoRidBlackEdgeEventArgs(bool isUndo, bool isRidBlackEdge)
            {
            mIsUndo = isUndo;
            mIsRidBlackEdge = isRidBlackEdge;
            }
        }
    }
