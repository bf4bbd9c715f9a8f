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
        InProgress
    }
}
