using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace SelleVan.Common
{
    /// <summary>
    /// An event that holds its handlers' targets weakly, so a model never keeps its listeners
    /// alive. A handler whose target has been collected is dropped; a static handler stays.
    /// </summary>
    public class WeakEvent<TDelegate> where TDelegate : class
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public void Add(TDelegate handler)
        {
            Delegate d = handler as Delegate;
            if (d == null)
            {
                return;
            }

            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => !s.IsAlive);
                foreach (Delegate single in d.GetInvocationList())
                {
                    _subscriptions.Add(new Subscription(single));
                }
            }
        }

        public void Remove(TDelegate handler)
        {
            Delegate d = handler as Delegate;
            if (d == null)
            {
                return;
            }

            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => !s.IsAlive);
                foreach (Delegate single in d.GetInvocationList())
                {
                    // Like a multicast delegate, the last matching subscription goes first.
                    int index = _subscriptions.FindLastIndex(s => s.Matches(single));
                    if (index >= 0)
                    {
                        _subscriptions.RemoveAt(index);
                    }
                }
            }
        }

        /// <summary>
        /// Calls the live handlers in the order they were added. An exception of a handler reaches
        /// the caller as it was thrown and stops the remaining handlers.
        /// </summary>
        public void Raise(object sender, EventArgs args)
        {
            Subscription[] subscriptions;
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => !s.IsAlive);
                subscriptions = _subscriptions.ToArray();
            }

            object[] parameters = new object[] { sender, args };
            foreach (Subscription subscription in subscriptions)
            {
                subscription.Invoke(parameters);
            }
        }

        private sealed class Subscription
        {
            private readonly WeakReference _target;
            private readonly MethodInfo _method;

            public Subscription(Delegate handler)
            {
                _target = handler.Target == null ? null : new WeakReference(handler.Target);
                _method = handler.Method;
            }

            public bool IsAlive
            {
                get { return _target == null || _target.IsAlive; }
            }

            public bool Matches(Delegate handler)
            {
                object target = _target == null ? null : _target.Target;
                return _method == handler.Method && ReferenceEquals(target, handler.Target);
            }

            public void Invoke(object[] parameters)
            {
                object target = null;
                if (_target != null)
                {
                    target = _target.Target;
                    if (target == null)
                    {
                        return;
                    }
                }

                try
                {
                    _method.Invoke(target, parameters);
                }
                catch (TargetInvocationException ex)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
        }
    }
}
