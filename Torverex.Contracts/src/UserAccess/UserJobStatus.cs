/*
 * Lists the states that download jobs and user-defined jobs report through Status.
 */
namespace Torverex.Contracts.UserAccess;

public enum UserJobStatus
{
    Success,
    Error,
    Warning,
    Cancelled,
    Waiting,
    InProgress
}
