namespace Torverex.Contracts.Internal.UserAccess
{
    /// <summary>
    /// Kinds of background job.
    /// </summary>
    public enum UserJobTypeInternal
    {
        FileDownload,
        VideoImport
    }
}
