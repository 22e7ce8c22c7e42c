using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace PellaRa.LineGene.Commons.Log
{
    /// <summary>
    /// Hands out loggers that write one line per call through System.Diagnostics.Trace.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Whether Debug lines are written; off by default.
        /// </summary>
        public static bool IsDebugEnabled { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILogger GetCurrentClassLogger()
        {
            var caller = new StackFrame(1, false).GetMethod();
            return new TraceLogger(caller?.DeclaringType?.Name ?? "Unknown");
        }

        private class TraceLogger : ILogger
        {
            private readonly string _name;

            public TraceLogger(string name)
            {
                _name = name;
            }

            public bool IsDebugEnabled => LogManager.IsDebugEnabled;

            public void Debug(string message, params object[] args)
            {
                if (IsDebugEnabled)
                    Write("DEBUG", message, args);
            }

            public void Info(string message, params object[] args)
            {
                Write("INFO", message, args);
            }

            public void Error(string message, params object[] args)
            {
                Write("ERROR", message, args);
            }

            public void Error(Exception exception)
            {
                Write("ERROR", exception.ToString(), null);
            }

            private void Write(string level, string message, object[] args)
            {
                // Callers pass text holding braces, so it is formatted only when args are given.
                if (args != null && args.Length > 0)
                    message = string.Format(message, args);
                Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {_name} {message}");
            }
        }
    }
}
