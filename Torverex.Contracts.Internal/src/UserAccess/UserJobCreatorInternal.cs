namespace Torverex.Contracts.Internal.UserAccess
{
    /// <summary>
    /// Source that started a job.
    /// </summary>
    public enum UserJobCreatorInternal
    {
        Scripting,
        RestApi,
        Workflow,

        // Other names under which callers use the same values.
        Script = Scripting,
        Api = RestApi,
        ExternalUser = RestApi,
        Default = Scripting,
        Generic = Scripting,
        User = Scripting
    }
}
