namespace Torverex.Contracts.Internal.UserAccess
{
    /// <summary>
    /// Source that started a job.
    /// </summary>
    public enum UserJobCreatorInternal
    {
        Scripting,
        RestApi,
        Workflow
    }
}
