namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// Log severity. The handlers name the same levels in several spellings; each spelling is an
    /// alias of one of the six levels below, from the most to the least severe.
    /// </summary>
    public enum Severity
    {
        Fatal = 0, Exception = 0,
        Error = 1, ERROR = 1, error = 1, eError = 1, MessageError = 1, SeverityError = 1, LOG_SEVERITY_ERROR = 1,
        Warning = 2, warning = 2, notice = 2, SeverityNotify = 2,
        Info = 3, INFO = 3, info = 3, eInfo = 3, Information = 3, Informational = 3, INFORMATIONAL = 3, MessageInformation = 3, Activity = 3, Audit = 3,
        Debug = 4, DEBUG = 4, debug = 4, Debug1 = 4, MessageDebug = 4, Data = 4,
        Trace = 5, trace = 5, Verbose = 5, verbose = 5, MessageVerbose = 5, eUserTrace = 5, MessageAll = 5
    }
}
