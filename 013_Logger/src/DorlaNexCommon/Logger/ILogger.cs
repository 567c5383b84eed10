/*
 * Defines the logging contract implemented by Logger and AdaptiveLogger, plus the parameterless
 * ExecuteFunction delegate that Write takes. Each of the five levels has four overloads: plain
 * text, text with an exception, a format string with params arguments, and an exception followed
 * by a format string. IsEnable reports whether a level is active.
 */
using System;

namespace DorlaNex.Interfaces
{
    /// <summary>
    /// Work handed to Write; Logger.Write runs it and logs either success or the exception it
    /// throws.
    /// </summary>
    public delegate void ExecuteFunction();

    public interface ILogger
    {
        void Write(string modulename, ExecuteFunction fn, string info, LogType successType, LogType failType, bool raiseException);
        void Info(string modulename, object o, string info);
        void Warning(string modulename, object o, string warn);
        void Error(string modulename, object o, string error);
        void FatalError(string modulename, object o, string fatal);
        void Debug(string modulename, object o, string message);
        void Info(string modulename, object o, string info, Exception ex);
        void Warning(string modulename, object o, string warn, Exception ex);
        void Error(string modulename, object o, string error, Exception ex);
        void FatalError(string modulename, object o, string fatal, Exception ex);
        void Debug(string modulename, object o, string message, Exception ex);
        /// <summary>
        /// A call whose fourth argument is an Exception binds to the exception overload above
        /// rather than this params one, because C# prefers a normal-form match over an expanded
        /// params form.
        /// </summary>
        void Info(string modulename, object o, string infoformat, params object[] args);
        void Warning(string modulename, object o, string warnformat, params object[] args);
        void Error(string modulename, object o, string errorformat, params object[] args);
        void FatalError(string modulename, object o, string fatalformat, params object[] args);
        void Debug(string modulename, object o, string messageFormat, params object[] args);
        void Info(string modulename, object o, Exception exception, string infoformat, params object[] args);
        void Warning(string modulename, object o, Exception exception, string warnformat, params object[] args);
        void Error(string modulename, object o, Exception exception, string errorformat, params object[] args);
        void FatalError(string modulename, object o, Exception exception, string fatalformat, params object[] args);
        void Debug(string modulename, object o, Exception exception, string messageFormat, params object[] args);
        bool IsEnable(LogType type);
    }
}
