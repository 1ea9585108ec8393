/*
 * Severity of a log line; ConsoleLog prints every kind except INFO.
 */
namespace MovieMaker.LogFactory
{
    public enum LogType
    {
        INFO,
        ERROR,
        FATAL
    }
}
