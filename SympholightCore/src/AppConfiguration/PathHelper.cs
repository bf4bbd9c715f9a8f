using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Torverex.Contracts.Internal;

namespace SympholightCore.AppConfiguration
{
    /// <summary>
    /// Builds the product's folders under the common, settings and data roots. A versioned path
    /// puts a "Major.Minor" folder of the running version between the root and the path nodes;
    /// settings files of older versions are found in the other version folders of the same root.
    /// </summary>
    public class PathHelper : Torverex.Contracts.Internal.IPathHelper, Torverex.Base.Utils.IPathHelper
    {
        private readonly string _versionFolder;

        public PathHelper(string commonRootDirectory, string settingsRootDirectory, string dataRootDirectory)
        {
            if (string.IsNullOrEmpty(commonRootDirectory))
            {
                throw new ArgumentNullException(nameof(commonRootDirectory));
            }
            if (string.IsNullOrEmpty(settingsRootDirectory))
            {
                throw new ArgumentNullException(nameof(settingsRootDirectory));
            }
            if (string.IsNullOrEmpty(dataRootDirectory))
            {
                throw new ArgumentNullException(nameof(dataRootDirectory));
            }

            CommonRootDirectory = commonRootDirectory;
            SettingsRootDirectory = settingsRootDirectory;
            DataRootDirectory = dataRootDirectory;

            Version version = typeof(PathHelper).Assembly.GetName().Version;
            _versionFolder = $"{version.Major}.{version.Minor}";
        }

        public string CommonRootDirectory { get; }

        public string SettingsRootDirectory { get; }

        public string DataRootDirectory { get; }

        public string GetPath(Torverex.Contracts.Internal.RootPathKind root, Torverex.Contracts.Internal.VersionedPath versionedPath, params string[] pathNodes)
        {
            var parts = new List<string> { GetRoot(root) };
            if (versionedPath == Torverex.Contracts.Internal.VersionedPath.Included)
            {
                parts.Add(_versionFolder);
            }
            parts.AddRange(pathNodes ?? new string[0]);
            return Path.Combine(parts.ToArray());
        }

        /// <summary>
        /// The unversioned path first, then the path in every version folder found in the root, the
        /// running version last (ordered by version), so the last entry is the preferred one.
        /// </summary>
        public string[] GetAllVersionedPaths(Torverex.Contracts.Internal.RootPathKind root, params string[] pathNodes)
        {
            string rootDirectory = GetRoot(root);
            var versions = new List<Version>();
            if (Directory.Exists(rootDirectory))
            {
                foreach (string directory in Directory.GetDirectories(rootDirectory))
                {
                    Version version;
                    if (Version.TryParse(Path.GetFileName(directory), out version) && Path.GetFileName(directory) != _versionFolder)
                    {
                        versions.Add(version);
                    }
                }
            }
            versions.Add(Version.Parse(_versionFolder));

            var result = new List<string> { GetPath(root, Torverex.Contracts.Internal.VersionedPath.None, pathNodes) };
            foreach (Version version in versions.OrderBy(v => v))
            {
                result.Add(Path.Combine(new[] { rootDirectory, $"{version.Major}.{version.Minor}" }.Concat(pathNodes ?? new string[0]).ToArray()));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Saves to the versioned path of the running version: when the file is not there yet, it
        /// is copied from the newest other location (older version folders, then the unversioned
        /// path) where it exists.
        /// </summary>
        public void UpdateSettingsFile(params string[] pathNodes)
        {
            string[] paths = GetAllVersionedPaths(Torverex.Contracts.Internal.RootPathKind.LocalData, pathNodes);
            string target = paths[paths.Length - 1];
            if (File.Exists(target))
            {
                return;
            }

            for (int i = paths.Length - 2; i >= 0; i--)
            {
                if (File.Exists(paths[i]))
                {
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(paths[i], target, false);
                    }
                    catch (IOException)
                    {
                        // The old settings stay where they are; the defaults are used.
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                    return;
                }
            }
        }

        public void ClearFolder(string folderName)
        {
            var directory = new DirectoryInfo(folderName);
            if (!directory.Exists)
            {
                return;
            }

            foreach (FileInfo file in directory.GetFiles())
            {
                file.Delete();
            }
            foreach (DirectoryInfo subDirectory in directory.GetDirectories())
            {
                subDirectory.Delete(true);
            }
        }

        string Torverex.Base.Utils.IPathHelper.GetPath(RootPathKind root, VersionedPath versionedPath, params string[] pathNodes)
        {
            return GetPath((Torverex.Contracts.Internal.RootPathKind)(int)root, (Torverex.Contracts.Internal.VersionedPath)(int)versionedPath, pathNodes);
        }

        string[] Torverex.Base.Utils.IPathHelper.GetAllVersionedPaths(RootPathKind root, params string[] pathNodes)
        {
            return GetAllVersionedPaths((Torverex.Contracts.Internal.RootPathKind)(int)root, pathNodes);
        }

        private string GetRoot(Torverex.Contracts.Internal.RootPathKind root)
        {
            switch (root)
            {
                case Torverex.Contracts.Internal.RootPathKind.CommonData:
                    return CommonRootDirectory;
                case Torverex.Contracts.Internal.RootPathKind.Settings:
                    return SettingsRootDirectory;
                default:
                    return DataRootDirectory;
            }
        }
    }
}
