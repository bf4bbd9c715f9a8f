using System;
using System.IO;
using System.Reflection;
using log4net;
using Torverex.Contracts.Internal;

namespace SympholightCore.ShowManagement.Persistence.FixtureLibrary
{
    /// <summary>
    /// Rebuilds the imported fixture library (ImportedFixtureLibrary.xml of the local data, the file
    /// <see cref="FixtureLibraryManager"/> keeps) from the standard library: FixtureLibrary.xml of
    /// the common data if there is one, else the one next to the executables.
    /// </summary>
    internal static class LibraryMerger
    {
        private static readonly ILog _log = LogManager.GetLogger("Log", "Fixture Library");

        public enum ExitCode
        {
            Success,
            SourceNotFound,
            Failed
        }

        public static ExitCode ImportLasLibrary(IPathHelper pathHelper)
        {
            try
            {
                string source = pathHelper.GetPath(RootPathKind.CommonData, VersionedPath.Included, "FixtureLibrary.xml");
                if (!File.Exists(source))
                {
                    source = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? Environment.CurrentDirectory, "FixtureLibrary.xml");
                }
                if (!File.Exists(source))
                {
                    _log.Warn("No standard fixture library found to merge.");
                    return ExitCode.SourceNotFound;
                }

                string target = pathHelper.GetPath(RootPathKind.LocalData, VersionedPath.Included, FixtureLibraryManager.FixtureLibraryFileName);
                string targetDirectory = Path.GetDirectoryName(target);
                if (!string.IsNullOrEmpty(targetDirectory))
                {
                    Directory.CreateDirectory(targetDirectory);
                }
                File.Copy(source, target, true);
                return ExitCode.Success;
            }
            catch (Exception e)
            {
                _log.Error("Unable to merge the standard fixture library: " + e.Message, e);
                return ExitCode.Failed;
            }
        }
    }
}
