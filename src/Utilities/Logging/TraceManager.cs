using System;
using System.Collections.Generic;

namespace SelleVan.Utilities.Logging
{
    /// <summary>
    /// Manager of tracer.
    /// </summary>
    public sealed class TraceManager
    {
        #region Private fields

        /// <summary>
        /// Tracer dictionary.
        /// </summary>
        private static Dictionary<string, TraceImplementation> _traceDict = new Dictionary<string, TraceImplementation>();

        #endregion

        #region Constructor

        /// <summary>
        /// Private constructor.
        /// </summary>
        private TraceManager()
        { }

        #endregion

        #region Public methods

        /// <summary>
        /// Initialize a tracer.
        /// </summary>
        /// <param name="name">Name of tracer.</param>
        /// <param name="config">Specified configuration of tracer.</param>
        public static void InitializeTrace(string name, IConfig config)
        {
            // The same null and empty name checks open every public method here; an empty name is
            // refused rather than treated as unknown.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (name.Length == 0)
            {
                throw new ArgumentException("Please specified the name of trace", "name");
            }
            lock (_traceDict)
            {
                // A duplicate name is rejected before the listener is created, so no listener is built
                // for a name that cannot be added.
                if (_traceDict.ContainsKey(name))
                {
                    throw new ArgumentException("The tracer already exist.", "name");
                }
                if (config == null)
                {
                    throw new ArgumentNullException("config");
                }

                // Create the tracer.
                TraceImplementation newTrace = new TraceImplementation(config.CreateListener(name));

                //Add the tracer to dictionary.
                // The check, creation and insert share this lock with every lookup in Exists,
                // GetTrace, CloseTrace and CloseAllTrace.
                _traceDict.Add(name, newTrace);
            }
        }

        /// <summary>
        /// Check if a trace is existed.
        /// </summary>
        /// <param name="name">Name of tracer.</param>
        /// <returns>True if the trace already exist, or false.</returns>
        public static bool Exists(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (name.Length == 0)
            {
                throw new ArgumentException("Please specified the name of trace", "name");
            }

            lock (_traceDict)
            {
                return _traceDict.ContainsKey(name);
            }
        }

        /// <summary>
        /// Get a tracer by a name.
        /// </summary>
        /// <param name="name">Name of tracer.</param>
        /// <returns>Return the instance of this tracer, or null.</returns>
        public static ITrace GetTrace(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (name.Length == 0)
            {
                throw new ArgumentException("Please specified the name of trace", "name");
            }

            // An unknown name returns null instead of throwing, so callers must check the result.
            lock (_traceDict)
            {
                if (_traceDict.ContainsKey(name))
                {
                    return _traceDict[name];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Close a tracer.
        /// </summary>
        /// <param name="name">Name of tracer.</param>
        public static void CloseTrace(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (name.Length == 0)
            {
                throw new ArgumentException("Please specified the name of trace", "name");
            }


            // Closing leaves the tracer in the dictionary, so the name stays taken and GetTrace
            // still returns the closed tracer.
            lock (_traceDict)
            {
                if ( _traceDict.ContainsKey(name) )
                {
                    TraceImplementation trace = _traceDict[name];
                    trace.Close();
                }
            }
        }

        /// <summary>
        /// Close all tracer.
        /// </summary>
        public static void CloseAllTrace()
        {
            lock (_traceDict)
            {
                // Each tracer is closed in place; none is removed, so calling this twice closes
                // every tracer again.
                foreach (TraceImplementation trace in _traceDict.Values)
                {
                    trace.Close();
                }
            }
         }
        
        #endregion
    }
}
