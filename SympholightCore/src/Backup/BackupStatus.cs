/*
 * Connection and upload states reported by the backup manager.
 */
namespace SympholightCore.Backup
{
    public enum BackupStatus
    {
        Disabled,
        Connecting,
        Connected,
        UploadPending,
        Uploading,
        Error,
        Timeout,
        Backup
    }
}
