/*
 * Declares the root location kinds and versioning choices used when building paths.
 */
namespace SympholightCore.AppConfiguration
{
    public enum RootPathKind
    {
        CommonData,
        LocalData,
        Settings
    }

    public enum VersionedPath
    {
        None,
        Agnostic,
        Included
    }
}
