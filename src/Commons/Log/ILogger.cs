/*
 * A logger with debug, info and error levels; Error also takes an exception on its own.
 */
using System;

namespace PellaRa.LineGene.Commons.Log
{
    public interface ILogger
    {
        bool IsDebugEnabled { get; }
        void Debug(string message, params object[] args);
        void Info(string message, params object[] args);
        void Error(string message, params object[] args);
        void Error(Exception exception);
    }
}
