using System;
using System.Windows.Threading;

namespace SelleVan.Common
{
    /// <summary>
    /// Runs work on a dispatcher unless it is missing or shutting down, in which case the work is
    /// skipped and false is returned.
    /// </summary>
    public static class DispatcherExtensions
    {
        /// <summary>
        /// Runs the action synchronously: directly on the dispatcher's own thread, otherwise
        /// through Invoke.
        /// </summary>
        public static bool TryInvoke(this Dispatcher dispatcher, DispatcherPriority priority, Action action)
        {
            if (dispatcher == null || dispatcher.HasShutdownStarted)
            {
                return false;
            }

            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(priority, action);
            }
            return true;
        }

        public static bool TryBeginInvoke(this Dispatcher dispatcher, DispatcherPriority priority, Action action)
        {
            if (dispatcher == null || dispatcher.HasShutdownStarted)
            {
                return false;
            }

            dispatcher.BeginInvoke(priority, action);
            return true;
        }

        public static bool TryBeginInvoke(this Dispatcher dispatcher, Action action)
        {
            return TryBeginInvoke(dispatcher, DispatcherPriority.Normal, action);
        }
    }
}
