namespace Torverex.Contracts.Internal.UserAccess
{
    /// <summary>
    /// Waiting and InProgress are live states; the others are end states.
    /// </summary>
    public enum UserJobStatusInternal
    {
        Success,
        Error,
        Warning,
        Cancelled,
        Waiting,
        InProgress,

        // Other names under which callers use the same values.
        Canceled = Cancelled,
        Failed = Error,
        Pending = Waiting
    }
}
