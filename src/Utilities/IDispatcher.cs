using System;
using SelleVan.Utilities;
using System.Windows.Threading;
using System.ComponentModel;

namespace SelleVan.Utilities
{
    #region IDispatcher

    /// <summary>
    /// Provides a way to execute code in another dispatcher.
    /// </summary>
    public interface IDispatcher
    {
        /// <summary> 
        /// Asynchronously executes the specified method with the specified
        /// arguments on this dispatcher's Dispatcher. The specified method
        /// is queued with the NORMAL priority.
        /// </summary>
        /// <param name="method">The method to execute.</param>
        /// <param name="args">
        /// The arguments to pass to the specified method when executed.
        /// </param>
        /// <returns>
        /// The DispatcherOperation representing the action to execute or null if the action is already executing and MaxQueueSize
        /// is not zero.
        /// </returns>
        DispatcherOperation BeginInvoke(Delegate method, params object[] args);

        /// <summary>
        /// Asynchronously executes the specified method with the specified
        /// arguments on this dispatcher's Dispatcher.
        /// </summary>
        /// <param name="method">The method to execute.</param>
        /// <param name="priority">
        /// The priority to use during calling the method.
        /// </param>
        /// <param name="args">
        /// The arguments to pass to the specified method when executed.
        /// </param>
        /// <returns>
        /// The DispatcherOperation representing the action to execute or null if the action is already executing and MaxQueueSize
        /// is not zero.
        /// </returns>
        DispatcherOperation BeginInvoke(Delegate method,
            DispatcherPriority priority, params object[] args);

        /// <summary>
        /// Asynchronously executes the specified method with the specified
        /// arguments on this dispatcher's Dispatcher.
        /// </summary>
        /// <param name="priority">The priority to use during calling the method.</param>
        /// <param name="method">The method to execute.</param>
        /// <param name="arg">
        /// The arguments to pass to the specified method when executed.
        /// </param>
        /// <returns>
        /// The DispatcherOperation representing the action to execute or null if the action is already executing and MaxQueueSize
        /// is not zero.
        /// </returns>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        DispatcherOperation BeginInvoke(DispatcherPriority priority, Delegate method, Object arg);

        /// <summary>
        /// Asynchronously executes the specified method with the specified
        /// arguments on this dispatcher's Dispatcher.
        /// </summary>
        /// <param name="priority">The priority to use during calling the method.</param>
        /// <param name="method">The method to execute.</param>
        /// <param name="arg">
        /// The arguments to pass to the specified method when executed.
        /// </param>
        /// <param name="args">
        /// The arguments to pass to the specified method when executed.
        /// </param>
        /// <returns>
        /// The DispatcherOperation representing the action to execute or null if the action is already executing and MaxQueueSize
        /// is not zero.
        /// </returns>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        DispatcherOperation BeginInvoke(DispatcherPriority priority, Delegate method, Object arg, params object[] args);

        /// <summary>
        /// Asynchronously executes the specified method with the specified
        /// arguments on this dispatcher's Dispatcher.
        /// </summary>
        /// <param name="priority">The priority to use during calling the method.</param>
        /// <param name="method">The method to execute.</param>
        /// <returns>
        /// The DispatcherOperation representing the action to execute or null if the action is already executing and MaxQueueSize
        /// is not zero.
        /// </returns>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        DispatcherOperation BeginInvoke(DispatcherPriority priority, Delegate method);
    }

    /// <summary>
    /// Provides a way to execute code in another dispatcher on a given model type.
    /// </summary>
    /// <typeparam name="T">The type of the model bound to the view.</typeparam>
    public interface IDispatcher<T>
        : IDispatcher
    {
        /// <summary>
        /// Asynchronously executes the specified method with the specified
        /// arguments on this dispatcher's Dispatcher. The specified method
        /// is queued with the NORMAL priority.
        /// </summary>
        /// <param name="action">The method to execute.</param>
        void BeginInvoke(Action<T> action);
    }

    #endregion
}
