/*
 * Forwards every logging form handlers use to one ASP.NET Core ILogger. Each overload reshapes its
 * arguments and calls the first Write, which logs a structured template holding method name, line
 * and message.
 */
using System;
using LoggerLib;
using Microsoft.Extensions.Logging;

namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// Writes the handlers' log lines to the web server's logging, the method name and line first.
    /// </summary>
    public class CVManagedLoggerService : ICVManagedLoggerService
    {
        private readonly ILogger logger;

        public CVManagedLoggerService(ILogger<CVManagedLoggerService> logger)
        {
            this.logger = logger;
        }

        public void Write(Severity severity, string message, string methodName = "", int lineNumber = 0)
        {
            // The level is 5 minus the Severity's number, so a severity numbered 0 logs as
            // Critical and one numbered 5 logs as Trace.
            logger.Log((LogLevel)(5 - (int)severity), "[{Method}:{Line}] {Message}", methodName, lineNumber, message);
        }

        public void Write(Severity severity, string format, object arg0, object arg1, int lineNumber)
        {
            // Formatted before logging and sent without a method name.
            Write(severity, string.Format(format, arg0, arg1), "", lineNumber);
        }

        public void Write(Severity severity, Exception exception, string methodName = "", int lineNumber = 0)
        {
            Write(severity, exception.ToString(), methodName, lineNumber);
        }

        public void Write(string message, string methodName, int lineNumber)
        {
            Write(Severity.Info, message, methodName, lineNumber);
        }

        public void Write(LoggerBase.LogLevel level, string message, string methodName, int lineNumber)
        {
            // Critical maps to Fatal, Information to Info, and any other level to Trace.
            Write(level == LoggerBase.LogLevel.Critical ? Severity.Fatal : level == LoggerBase.LogLevel.Information ? Severity.Info : Severity.Trace, message, methodName, lineNumber);
        }
    }
}
