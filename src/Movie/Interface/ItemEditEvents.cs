/*
 * Declares the events raised around timeline edits and the payloads they carry. Each event class
 * adds nothing to CompositeWpfEvent except fixing its argument type, so the event type alone tells
 * a subscriber which payload arrives. Payload values are set once in the constructor behind
 * private setters, so handlers cannot change them. Trim, slip and cut payloads, and each side of a
 * roll, carry the same four values: an action, the affected item, a preview type and a start
 * position.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SelleVan.Utilities;
using System.Windows.Media.Media3D;

namespace SelleVan.Movie.Interface
{
    public class ItemPreAddEvent : CompositeWpfEvent<ItemPreAddEventArgs>
    {
    }

    /// <summary>
    /// Unlike the trim, slip and cut payloads it names no item, only the action and a position.
    /// </summary>
    public class ItemPreAddEventArgs : EventArgs
    {
        public ItemPreAddAction PreAddAction
        { get; private set; }
        public long Position
        { get; private set; }

        public ItemPreAddEventArgs(ItemPreAddAction action, long pos)
        {
            PreAddAction = action;
            Position = pos;
        }
    }

    public class ItemChangedEvent : CompositeWpfEvent<ItemdChangedEventArgs>
    {
    }

    /// <summary>
    /// Carries no data, so subscribers learn only that a change happened.
    /// </summary>
    public class ItemdChangedEventArgs : EventArgs
    {
        public ItemdChangedEventArgs()
        {
        }
    }

    public class ItemDoubleClickedEvent : CompositeWpfEvent<ItemDoubleClickedArgs>
    {
    }

    public class ItemDoubleClickedArgs : EventArgs
    {
        /// <summary>
        /// The item is stored as passed, with no null check.
        /// </summary>
        public ItemDoubleClickedArgs(IMovieItem clickedItem)
        {
            ClickedItem = clickedItem;
        }

        public IMovieItem ClickedItem { get; private set; }
    }

    public class ItemPreTrimEvent : CompositeWpfEvent<ItemPreTrimEventArgs>
    {
    }

    public class ItemPreTrimEventArgs : EventArgs
    {
        public ItemPreTrimEventArgs(ItemPreTrimAction trimAction, IMovieItem trimItem, FramePreviewType type, long startPos)
        {
            TrimAction = trimAction;
            TrimItem = trimItem;
            Type = type;
            Position = startPos;
        }

        public ItemPreTrimAction TrimAction
        { get; private set; }
        public IMovieItem TrimItem
        { get; private set; }
        public FramePreviewType Type
        { get; private set; }
        public long Position
        { get; private set; }
    }

    public class ItemPreSlipEvent : CompositeWpfEvent<ItemPreSlipEventArgs>
    {
    }

    public class ItemPreSlipEventArgs : EventArgs
    {
        public ItemPreSlipEventArgs(ItemPreSlipAction slipAction, IMovieItem slipItem, FramePreviewType type, long startPos)
        {
            SlipAction = slipAction;
            SlipItem = slipItem;
            Type = type;
            Position = startPos;
        }

        public ItemPreSlipAction SlipAction
        { get; private set; }
        public IMovieItem SlipItem
        { get; private set; }
        public FramePreviewType Type
        { get; private set; }
        public long Position
        { get; private set; }
    }

    public class ItemPreRollEvent : CompositeWpfEvent<ItemPreRollEventArgs>
    {
    }
    
    /// <summary>
    /// A roll touches two items at once, so this payload holds two ItemPreRollData records, Left
    /// and Right, instead of the single item used by trim, slip and cut.
    /// </summary>
    public class ItemPreRollEventArgs : EventArgs
    {
        public ItemPreRollEventArgs(ItemPreRollData left, ItemPreRollData right)
        {
            LeftData = left;
            RightData = right;
        }
        public ItemPreRollData LeftData
        { get; private set; }
        public ItemPreRollData RightData
        { get; private set; }
    }

    /// <summary>
    /// The class stores the data of roll
    /// </summary>
    public class ItemPreRollData
    {
        /// <summary>
        /// Not derived from EventArgs. In the code here it appears only as the LeftData and
        /// RightData parts of ItemPreRollEventArgs, with the same four values as a trim payload.
        /// </summary>
        public ItemPreRollData(ItemPreRollAction rollAction, IMovieItem rollItem, FramePreviewType type, long startPos)
        {
            RollAction = rollAction;
            RollItem = rollItem;
            Type = type;
            Position = startPos;
        }

        public ItemPreRollAction RollAction
        { get; private set; }
        public IMovieItem RollItem
        { get; private set; }
        public FramePreviewType Type
        { get; private set; }
        public long Position
        { get; private set; }
    }

    public class ItemPreCutEvent : CompositeWpfEvent<ItemPreCutEventArgs>
    {
    }

    public class ItemPreCutEventArgs : EventArgs
    {
        public ItemPreCutEventArgs(ItemPreCutAction cutAction, IMovieItem cutItem, FramePreviewType type, long startPos)
        {
            CutAction = cutAction;
            CutItem = cutItem;
            Type = type;
            Position = startPos;
        }

        public ItemPreCutAction CutAction
        { get; private set; }
        public IMovieItem CutItem
        { get; private set; }
        public FramePreviewType Type
        { get; private set; }
        public long Position
        { get; private set; }
    }
}
