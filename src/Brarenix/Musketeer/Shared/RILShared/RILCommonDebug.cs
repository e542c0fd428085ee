using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace Brarenix.Musketeer.Shared.RILShared
{
    /// <summary>
    /// The program's log. Every line goes to one file per day beside the program
    /// (Server-yyyy-MM-dd.log in AppDomain.CurrentDomain.BaseDirectory), with a timestamp, the
    /// thread, the tracking id of the thread if one is set, a kind and the caller's names.
    /// </summary>
    public static class RILCommonDebug
    {
        #region Consts

        private const string FILE_PREFIX = "Server-";
        private const string FILE_EXTENSION = ".log";

        #endregion

        #region Private Members

        private static readonly object fileLock = new object();
        private static readonly Encoding fileEncoding = new UTF8Encoding(false);
        private static int lastTrackingId;

        [ThreadStatic]
        private static string trackingId;

        #endregion

        #region Public Properties

        /// <summary>
        /// The folder the log files are written to.
        /// </summary>
        public static string LogFolder { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

        #endregion

        #region Public Methods

        /// <summary>
        /// Writes a debug line. An important line is marked as such in the file.
        /// </summary>
        public static void DBG(string message, bool important = false, string function = "", string module = "", int line = 0)
        {
            WriteLine(important ? "NOTE" : "DEBUG", message, function, module, line);
        }

        /// <summary>
        /// Writes an exception with its stack trace and inner exceptions.
        /// </summary>
        public static void ErrorLog(this Exception exception, bool important = false, string function = "", string module = "", int line = 0, string prefix = null)
        {
            string text = exception != null ? exception.ToString() : "(no exception)";
            if (!string.IsNullOrEmpty(prefix))
                text = prefix + ": " + text;
            WriteLine("ERROR", text, function, module, line);
        }

        /// <summary>
        /// Writes a line of protocol tracing (what is sent to and received from the panels).
        /// </summary>
        public static void ProtocolTracing(string text, string function = "", string module = "", int line = 0)
        {
            WriteLine("TRACE", text, function, module, line);
        }

        /// <summary>
        /// Writes a line of AC-825 message tracing.
        /// </summary>
        public static void Write825Trace(string action, string command)
        {
            WriteLine("AC825", action + " " + command, "", "", 0);
        }

        /// <summary>
        /// Returns the bytes as two-digit hex values separated by spaces.
        /// </summary>
        public static string ConvertCommand(byte[] data)
        {
            if (data == null)
                return string.Empty;

            StringBuilder text = new StringBuilder(data.Length * 3);
            for (int i = 0; i < data.Length; i++)
            {
                if (i > 0)
                    text.Append(' ');
                text.Append(data[i].ToString("X2", CultureInfo.InvariantCulture));
            }
            return text.ToString();
        }

        /// <summary>
        /// Returns the name of a method on the calling stack: depth 1 is the method that calls
        /// this one, 2 is its caller, and so on. Depth 0 is taken as 1, the calling method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCallerFunction(int depth)
        {
            MethodBase method = new StackFrame(Math.Max(depth, 1), false).GetMethod();
            return method != null ? method.Name : string.Empty;
        }

        /// <summary>
        /// Returns the name of the calling method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentMethod()
        {
            MethodBase method = new StackFrame(1, false).GetMethod();
            return method != null ? method.Name : string.Empty;
        }

        /// <summary>
        /// Returns the namespace of the calling method's class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentNamespace()
        {
            MethodBase method = new StackFrame(1, false).GetMethod();
            return method != null && method.DeclaringType != null ? method.DeclaringType.Namespace : string.Empty;
        }

        /// <summary>
        /// Gives the calling thread a tracking id, shown on each of its log lines, until the
        /// returned object is disposed; the previous id is then restored. Without an id a new
        /// number is taken.
        /// </summary>
        public static IDisposable SetTrackingId(string id = null)
        {
            string previous = trackingId;
            trackingId = id ?? Interlocked.Increment(ref lastTrackingId).ToString(CultureInfo.InvariantCulture);
            return new TrackingScope(previous);
        }

        #endregion

        #region Private Methods

        private static void WriteLine(string kind, string message, string function, string module, int line)
        {
            DateTime now = DateTime.Now;
            StringBuilder text = new StringBuilder();
            text.Append(now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
            text.Append(" [").Append(Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture));
            if (trackingId != null)
                text.Append(' ').Append(trackingId);
            text.Append("] ").Append(kind);
            // The callers pass the function and the module (or file) in either order, so both are
            // written as given.
            if (!string.IsNullOrEmpty(function))
                text.Append(' ').Append(function);
            if (!string.IsNullOrEmpty(module))
                text.Append(' ').Append(module);
            if (line != 0)
                text.Append(':').Append(line.ToString(CultureInfo.InvariantCulture));
            text.Append(" - ").Append(message).Append(Environment.NewLine);

            string path = Path.Combine(LogFolder, FILE_PREFIX + now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + FILE_EXTENSION);
            lock (fileLock)
            {
                try
                {
                    File.AppendAllText(path, text.ToString(), fileEncoding);
                }
                catch (IOException)
                {
                    // Logging never stops the caller; a line that cannot be written is lost.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        #endregion

        #region Nested Types

        private sealed class TrackingScope : IDisposable
        {
            private readonly string previous;
            private bool disposed;

            public TrackingScope(string previous)
            {
                this.previous = previous;
            }

            public void Dispose()
            {
                if (disposed)
                    return;
                disposed = true;
                trackingId = previous;
            }
        }

        #endregion
    }
}
