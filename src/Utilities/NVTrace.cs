/*
 * Static logging front end whose four output methods share one routing rule: when
 * ExternalFunction.Router.ExternalFunctionManager is set, messages go to its Trace method with an
 * "[Editing]" prefix, otherwise to System.Diagnostics.Trace with a time header. The static
 * constructor adds a log file listener in the application data folder only if that manager is null
 * when the class is first used. IsEnabled gates all output, and DebugOutput also needs the editing
 * debug setting.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

using SelleVan.Editing;
using SelleVan.Utilities.ExternalFunction;

namespace SelleVan.Utilities
{
    public static class NVTrace
    {
        private static bool _isEnabled;

        public static bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        }

        /// <summary>
        /// Runs once, before the first use of any member, so whether a log file is created is
        /// decided then; a manager set afterwards still receives messages because each method
        /// checks it on every call.
        /// </summary>
        static NVTrace()
        {
            _isEnabled = true;

            string logFilePath = Path.Combine(AppData.AppDataFolder, "EllemexVideoLog.txt");

            try
            {
                if (ExternalFunction.Router.ExternalFunctionManager == null)
                {
                    if (!Directory.Exists(AppData.AppDataFolder))
                        Directory.CreateDirectory(AppData.AppDataFolder);

                    // This constructor overwrites any existing log file; AutoFlush makes each line
                    // reach the file as it is written.
                    StreamWriter sw = new StreamWriter(logFilePath);
                    sw.AutoFlush = true;

                    // Trace may be called from several threads, so the writer is wrapped to
                    // serialize access.
                    TextWriter synchronizedSw = TextWriter.Synchronized(sw);
                    TextWriterTraceListener logTextFileListener = new TextWriterTraceListener(synchronizedSw, "LogFile");
                    // Written before the file listener is added, so this line goes only to
                    // listeners already registered, not to the log file.
                    Trace.WriteLine(
                        @"[" + Assembly.GetExecutingAssembly().Location + "] Write to \"" + logFilePath + "\"");
                    Trace.Listeners.Add(logTextFileListener);
                }
            }
            catch (Exception)
            {
                // If setting up the file fails, the default listener's assertion dialog is turned
                // off and logging continues without a file.
                DefaultTraceListener defaultListener = (DefaultTraceListener)Trace.Listeners["Default"];
                defaultListener.AssertUiEnabled = false;
            }

            // Applies to every listener present at this point, including the file listener when it
            // was added.
            foreach (TraceListener traceListener in Trace.Listeners)
            {
                traceListener.IndentSize = 4;
            }
        }

        public static void TraceOutput(string format, params object[] args)
        {
            if (IsEnabled)
            {
                if (ExternalFunction.Router.ExternalFunctionManager != null)
                {
                    ExternalFunction.Router.ExternalFunctionManager.Trace(
                        new StringBuilder("[Editing] ").AppendFormat(CultureInfo.CurrentCulture, format, args).ToString());
                }
                else
                {
                    try
                    {
                        // Produces lines like "[09:05:03] message"; an IOException from a listener
                        // is ignored so a failed write does not reach the caller, but a malformed
                        // format string still throws.
                        Trace.WriteLine(GetTraceHeader().Append(" ").AppendFormat(CultureInfo.CurrentCulture, format, args).ToString());
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        public static void ErrorOutput(string format, params object[] args)
        {
            // Unlike TraceOutput, a null or empty format is dropped silently.
            if (string.IsNullOrEmpty(format))
            {
                return;
            }

            if (IsEnabled)
            {
                if (ExternalFunction.Router.ExternalFunctionManager != null)
                {
                    ExternalFunction.Router.ExternalFunctionManager.Trace(new StringBuilder("[Editing][ERROR] ").AppendFormat(CultureInfo.CurrentCulture, format, args).ToString());
                }
                else
                {
                    try
                    {
                        Trace.WriteLine(GetTraceHeader().Append("[ERROR] ").AppendFormat(CultureInfo.CurrentCulture, format, args).ToString());
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        public static void ExceptionOutput(Exception e)
        {
            // Exceptions with an empty message are not logged. The manager path also sends the
            // stack trace and any inner exception's message and stack trace, while the local path
            // writes only the message.
            if (string.IsNullOrEmpty(e.Message))
                return;

            if (IsEnabled)
            {
                if (ExternalFunction.Router.ExternalFunctionManager != null)
                {
                    ExternalFunction.Router.ExternalFunctionManager.Trace(new StringBuilder("[Editing][ERROR] ").Append(e.Message).ToString());
                    ExternalFunction.Router.ExternalFunctionManager.Trace(e.StackTrace);
                    if (e.InnerException != null)
                    {
                        ExternalFunction.Router.ExternalFunctionManager.Trace(new StringBuilder("[Editing][ERROR][INNEREXCEPTION] ").Append(e.InnerException.Message).ToString());
                        ExternalFunction.Router.ExternalFunctionManager.Trace(e.InnerException.StackTrace);
                    }
                }
                else
                {
                    try
                    {
                        Trace.WriteLine(GetTraceHeader().Append("[ERROR] ").Append(e.Message).ToString());
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        public static void DebugOutput(string format, params object[] args)
        {
            // The debug setting is read on every call, so its current value applies to each
            // message.
            if (IsEnabled && Editing.EditingSolution.Configuration.Debug.IsEditingDebugLogged)
            {
                // Frame 1 is the method that called DebugOutput; its type and method name are
                // added as "(Type.Method) ".
                StackFrame caller = new StackFrame(1);
                MethodBase callerMethodInfo = caller.GetMethod();
                if (ExternalFunction.Router.ExternalFunctionManager != null)
                {
                    ExternalFunction.Router.ExternalFunctionManager.Trace(new StringBuilder("[Editing][DEBUG] ")
                        .AppendFormat(CultureInfo.CurrentCulture, "({0}.{1}) ", callerMethodInfo.DeclaringType.Name, callerMethodInfo.Name)
                            .AppendFormat(CultureInfo.CurrentCulture, format, args).ToString());
                }
                else
                {
                    try
                    {
                        Trace.WriteLine(GetDebugHeader()
                        .AppendFormat(CultureInfo.CurrentCulture, "({0}.{1}) ", callerMethodInfo.DeclaringType.Name, callerMethodInfo.Name)
                            .AppendFormat(CultureInfo.CurrentCulture, format, args).ToString());
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        internal static StringBuilder GetTraceHeader()
        {
            return new StringBuilder().AppendFormat(CultureInfo.CurrentCulture, "[{0}]", DateTime.Now.ToString("HH:mm:ss", CultureInfo.CurrentCulture));
        }

        internal static StringBuilder GetDebugHeader()
        {
            // The thread's hash code is written as at least four hex digits, e.g. 26 becomes
            // 0x001A; the time pattern keeps a space between minutes and seconds, giving
            // [TID:0x001A][TIME:09:05 03.120].
            return new StringBuilder().AppendFormat(CultureInfo.CurrentCulture, "[TID:0x{0:X4}][TIME:{1}]", Thread.CurrentThread.GetHashCode(), DateTime.Now.ToString("HH:mm ss.fff", CultureInfo.CurrentCulture));

        }
    }

}
