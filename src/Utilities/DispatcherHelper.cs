using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;

namespace SelleVan.Utilities
{
    /// <summary>
    /// Makes dispatchers that run on threads of their own, and objects bound to them.
    /// </summary>
    public static class DispatcherHelper
    {
        /// <summary>
        /// Starts a background STA thread with the given name that runs a dispatcher until it is
        /// shut down, and returns that dispatcher once it runs.
        /// </summary>
        public static Dispatcher CreateDispatcher(string name)
        {
            Dispatcher dispatcher = null;
            using (ManualResetEvent created = new ManualResetEvent(false))
            {
                Thread thread = new Thread(() =>
                {
                    dispatcher = Dispatcher.CurrentDispatcher;
                    created.Set();
                    Dispatcher.Run();
                });
                thread.Name = name;
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                created.WaitOne();
            }
            return dispatcher;
        }

        /// <summary>
        /// Creates a T on the dispatcher's thread, so the object belongs to that dispatcher, and
        /// waits for it. An exception of the constructor is thrown here.
        /// </summary>
        public static T CreateDispatcherObject<T>(Dispatcher dispatcher) where T : DispatcherObject
        {
            if (dispatcher.CheckAccess())
            {
                return (T)Activator.CreateInstance(typeof(T), true);
            }

            T result = null;
            Exception error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                // BeginInvoke and a wait rather than Invoke, whose cross-thread form never returns
                // under Mono.
                dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
                {
                    try
                    {
                        result = (T)Activator.CreateInstance(typeof(T), true);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                }));
                done.WaitOne();
            }

            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            return result;
        }
    }
}
