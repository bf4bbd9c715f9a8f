/*
 * Reports the platform details the console host needs: where logs go, where the core settings file
 * lives, and which hardware base the process runs on, detected from marker files under
 * /etc/torverex. The log directory is fixed at construction, while the hardware base is read again
 * from the file system on each access.
 */
using System;
using System.IO;
using Torverex.Contracts.Internal;

namespace SympholightConsole {
    public class PlatformInformationSympholightConsole : IPlatformInformation {
        private readonly IPathHelper _pathHelper;

        public PlatformInformationSympholightConsole(IPathHelper pathHelper, string logDirectory) {
            // The SymplCoreS marker replaces whatever log directory was passed in, so the empty
            // check below only rejects input when that marker is absent.
            if (File.Exists("/etc/torverex/SymplCoreS")) {
                logDirectory = "/mnt/data/logs/Torverex.Sympholight";
            }

            if (string.IsNullOrEmpty(logDirectory)) {
                throw new ArgumentException("The parameter must not be null or empty.", nameof(logDirectory));
            }

            _pathHelper = pathHelper ?? throw new ArgumentNullException(nameof(pathHelper));
            LogDirectory = logDirectory;
        }

        /// <summary>
        /// Checked again on every read, with no caching. The server marker wins over the mini
        /// marker, and when neither file is present the result is Server.
        /// </summary>
        public SympholightHardwareBase HardwareBase {
            get {
                SympholightHardwareBase hardwareBase = SympholightHardwareBase.Server;
                if (File.Exists("/etc/torverex/SymplCoreS")) {
                    hardwareBase = SympholightHardwareBase.SymplCoreS;
                } else if (File.Exists("/etc/torverex/SymplCoreM")) {
                    hardwareBase = SympholightHardwareBase.SymplCoreM;
                }

                return hardwareBase;
            }
        }

        public string LogDirectory { get; }

        /// <summary>
        /// Delegates to the path helper on each read, so the result follows whatever roots that
        /// helper was built with.
        /// </summary>
        public string ConfigurationPath => _pathHelper.GetPath(RootPathKind.LocalData, VersionedPath.Included, "CoreSettings.xml");
    }
}
