/*
 * Event subscription that hands each action to a WPF Dispatcher instead of calling it directly, so
 * the handler runs on that dispatcher's thread.
 */
using System;

using System.Windows.Threading;

namespace SelleVan.Utilities
{
    public class DispatcherEventSubscription<TPayload> : EventSubscription<TPayload>
    {
        private readonly Dispatcher dispatcher;

        public DispatcherEventSubscription(IDelegateReference actionReference, IDelegateReference filterReference, Dispatcher dispatcher)
            : base(actionReference, filterReference)
        {
            this.dispatcher = dispatcher;
        }

        public override void InvokeAction(Action<TPayload> action, TPayload argument)
        {
            // BeginInvoke queues the call at Normal priority and returns without waiting for the
            // handler.
            dispatcher.BeginInvoke(DispatcherPriority.Normal, action, argument);
        }
    }
}
