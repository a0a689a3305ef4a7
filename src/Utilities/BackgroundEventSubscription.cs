using System;
using System.Threading;

namespace SelleVan.Utilities
{
    /// <summary>
    /// Delivers the event action on a thread-pool thread, so the publisher never waits for it.
    /// </summary>
    public class BackgroundEventSubscription<TPayload> : EventSubscription<TPayload>
    {
        public BackgroundEventSubscription(IDelegateReference actionReference, IDelegateReference filterReference)
            : base(actionReference, filterReference)
        {
        }

        public override void InvokeAction(Action<TPayload> action, TPayload argument)
        {
            ThreadPool.QueueUserWorkItem(state => action((TPayload)state), argument);
        }
    }
}
