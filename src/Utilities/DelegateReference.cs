using System;
using System.Reflection;

namespace SelleVan.Utilities
{
    /// <summary>
    /// Holds a delegate either strongly or through a weak reference to its target object. A weak
    /// reference lets the subscriber be collected; Target then returns null and the event drops the
    /// subscription at its next publish.
    /// </summary>
    public class DelegateReference : IDelegateReference
    {
        private readonly Delegate _delegate;
        private readonly WeakReference _weakReference;
        private readonly MethodInfo _method;
        private readonly Type _delegateType;

        public DelegateReference(Delegate @delegate, bool keepReferenceAlive)
        {
            if (@delegate == null)
            {
                throw new ArgumentNullException("delegate");
            }

            if (keepReferenceAlive)
            {
                _delegate = @delegate;
            }
            else
            {
                // A static method has no target to lose, so its Target never turns null.
                _weakReference = new WeakReference(@delegate.Target);
                _method = @delegate.Method;
                _delegateType = @delegate.GetType();
            }
        }

        public Delegate Target
        {
            get
            {
                if (_delegate != null)
                {
                    return _delegate;
                }

                if (_method.IsStatic)
                {
                    return Delegate.CreateDelegate(_delegateType, null, _method);
                }

                // The delegate is rebuilt for the target while it is still alive.
                object target = _weakReference.Target;
                return target == null ? null : Delegate.CreateDelegate(_delegateType, target, _method);
            }
        }
    }
}
