using System;

namespace MovieMaker.LogFactory.ITF
{
    /// <summary>
    /// The logger that the library's caller hands to CPPContainer.
    /// </summary>
    public interface ILog
    {
        void Log(LogType in_type, string in_message);

        void Log(LogType in_type, string in_message, Exception in_exception);
    }
}
