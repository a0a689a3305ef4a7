/*
 * Defines an aggregated event whose payload is InfoFieldEventArgs, which pairs an InfoFieldAction
 * with an optional untyped parameter. It also defines TipMessage, an immutable holder of an
 * InfoFieldType, arbitrary content and a lifetime in seconds.
 */
using System;
using SelleVan.Common;

namespace SelleVan.Editing
{
    public class InfoFieldEvent : CompositeWpfEvent<InfoFieldEventArgs>
    {
        public InfoFieldEvent()
        {
        }
    }

    public class InfoFieldEventArgs : EventArgs
    {
        private InfoFieldAction _type;

        public InfoFieldAction Type
        {
            get { return _type; }
            private set { _type = value; }
        }

        /// <summary>
        /// This value is untyped, so receivers must cast it to whatever the raiser of that action
        /// put there; the one-argument constructor leaves it null.
        /// </summary>
        public Object Parameter { get; set; }

        public InfoFieldEventArgs(InfoFieldAction type)
        {
            _type = type;
        }

        public InfoFieldEventArgs(InfoFieldAction type, Object parameter)
        {
            _type = type;
            this.Parameter = parameter;
        }
    }

    public sealed class TipMessage
    {
        /// <summary>
        /// Chains to the three-argument constructor and passes a lifetime of -1.
        /// </summary>
        public TipMessage(InfoFieldType type, Object content)
            : this(type, content, -1)
        {
        }

        public TipMessage(InfoFieldType isVisible, Object content, long lifeTimeInSeconds)
        {
            this.Type = isVisible;
            this.Content = content;
            this.LiftTimeInSeconds = lifeTimeInSeconds;
        }

        public InfoFieldType Type { get; private set; }

        public Object Content { get; private set; }

        public long LiftTimeInSeconds { get; private set; }
    }
}
