/*
 * Defines a contract for building a path from a root kind, a versioning choice and path nodes, for
 * listing versioned paths and for updating a settings file.
 */
using SympholightCore.AppConfiguration;

namespace Torverex.Base.Utils
{
    public interface IPathHelper
    {
        string GetPath(SympholightCore.AppConfiguration.RootPathKind root,
            VersionedPath versionedPath, params string[] pathNodes);
        string[] GetAllVersionedPaths(RootPathKind root, params string[] pathNodes);
        void UpdateSettingsFile(params string[] pathNodes);
    }
}
