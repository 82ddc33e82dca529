// Stand-in for the product's logging library LoggerLib (outside code): the log levels that handlers name.
namespace LoggerLib
{
    public class LoggerBase
    {
        public enum LogLevel
        {
            Critical,
            Information,
            Verbose
        }
    }
}
