/*
 * Outcomes of loading a show. Success is declared first, so default(LoadShowResult) is Success.
 */
namespace Torverex.Contracts.Internal.ShowManagement
{
    public enum LoadShowResult
    {
        Success,
        ShowVersionMismatch,
        ModelVersionMismatch,
        InvalidContent,
        IncompatibleContent,
        UserCancel,
        NotFound,
        InvalidPatchContent,
        ShowVersionNewer,

        // Other names under which callers use the same values.
        UpgradeFailed = InvalidContent,
        CopyMediaFilesFailed = IncompatibleContent,
        VersionMismatch = ShowVersionMismatch,
        VersionUpgradeRefused = ModelVersionMismatch,
        UserCancelled = UserCancel
    }
}
