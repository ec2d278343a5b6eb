/*
 * ILogger takes format strings with arguments at four levels, plus exceptions, and NullLogger
 * meets it by doing nothing on every call.
 */
using System;

namespace VelteVio
{
    public interface ILogger
    {
        void Debug(string format, params object[] args);
        void Info(string format, params object[] args);
        void Warning(string format, params object[] args);
        void Error(string format, params object[] args);
        void LogException(Exception exception);
    }

    /// <summary>
    /// Drops everything it is given.
    /// </summary>
    public sealed class NullLogger : ILogger
    {
        public static readonly ILogger Value = new NullLogger();

        /// <summary>
        /// Private, so Value is the only NullLogger instance.
        /// </summary>
        NullLogger() { }

        public void Debug(string format, params object[] args) { }
        public void Info(string format, params object[] args) { }
        public void Warning(string format, params object[] args) { }
        public void Error(string format, params object[] args) { }
        public void LogException(Exception exception) { }
    }
}
