namespace SelleVan.Utilities.Logging
{
    /// <summary>
    /// A named tracer from TraceManager; the formatted overloads format with the invariant culture.
    /// </summary>
    public interface ITrace
    {
        void TraceInformation(string message);

        void TraceInformation(string format, params object[] args);

        void TraceWarning(string message);

        void TraceWarning(string format, params object[] args);

        void TraceError(string message);

        void TraceError(string format, params object[] args);

        /// <summary>
        /// Closes the tracer's listener; later calls are ignored.
        /// </summary>
        void Close();
    }
}
