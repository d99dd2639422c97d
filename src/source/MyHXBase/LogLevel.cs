namespace HX_Base
{
    /// <summary>
    /// log levels, from the most verbose to the least; a log writes the lines
    /// whose level is at least its own
    /// </summary>
    public enum LogLevel
    {
        LOG_TRACE = 1,
        LOG_DEBUG = 2,
        LOG_INFORMATION = 3,
        LOG_ERROR = 4
    }
}
