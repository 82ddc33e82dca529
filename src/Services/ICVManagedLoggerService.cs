using System;
using LoggerLib;

namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// The logger handlers write to, in every form they call it.
    /// </summary>
    public interface ICVManagedLoggerService
    {
        void Write(Severity severity, string message, string methodName = "", int lineNumber = 0);
        void Write(Severity severity, string format, object arg0, object arg1, int lineNumber);
        void Write(Severity severity, Exception exception, string methodName = "", int lineNumber = 0);
        void Write(string message, string methodName, int lineNumber);
        void Write(LoggerBase.LogLevel level, string message, string methodName, int lineNumber);
    }
}
