namespace Torverex.DistributedData
{
    /// <summary>
    /// The level of a log message distributed between instances; the values follow Microsoft.Extensions.Logging.LogLevel.
    /// </summary>
    public enum DistributedDataLogLevel
    {
        Trace = 0,
        Debug = 1,
        Information = 2,
        Warning = 3,
        Error = 4,
        Critical = 5,
        None = 6
    }
}
