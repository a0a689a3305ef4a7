/*
 * Declares an aggregated event for timeline actions. Its payload pairs a TimelineAction, fixed at
 * construction, with an optional untyped Parameter that stays writable.
 */
using System;
using SelleVan.Common;

namespace SelleVan.Editing
{
    public class TimelineActionEvent : CompositeWpfEvent<TimelineActionEventArgs>
    {
        public TimelineActionEvent()
        {
        }
    }

    public class TimelineActionEventArgs : EventArgs
    {
        private TimelineAction _timelineAction;

        public TimelineActionEventArgs(TimelineAction action)
        {
            _timelineAction = action;
        }

        /// <summary>
        /// The one-argument constructor leaves Parameter null, so receivers must check it.
        /// </summary>
        public TimelineActionEventArgs(TimelineAction action, Object parameter)
        {
            _timelineAction = action;
            this.Parameter = parameter;
        }

        public TimelineAction TimelineAction
        {
            get { return _timelineAction; }
            private set { _timelineAction = value; }
        }

        public Object Parameter { get; set; }
    }
}
