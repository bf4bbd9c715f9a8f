namespace Torverex.Contracts.Internal.UserAccess
{
    /// <summary>
    /// Kinds of background job.
    /// </summary>
    public enum UserJobTypeInternal
    {
        FileDownload,
        VideoImport,
        UserDefined,

        // Other names under which callers use the same values.
        ImportVideo = VideoImport,
        Import = VideoImport
    }
}
