/*
 * Console frontend and entry point for the Sympholight host. Main bootstraps the Autofac
 * container, picks root directories for the operating system, and fixes the platform information
 * and instance id. It then creates and runs the SympholightInstance, which it keeps in a static
 * field that the frontend's members read through Backend. RunFrontend starts the engine and loads
 * or creates a show, then blocks until Ctrl+C sets the cancel event. While it waits, a 30-second
 * timer autosaves dirty shows through a temporary file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Timers;
using Autofac;
using Torverex.Base;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using Torverex.DistributedData.NetFramework;
using Torverex.Scripting.Compatibility;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using SympholightCore.AppConfiguration;
using IPathHelper = Torverex.Contracts.Internal.IPathHelper;
using RootPathKind = Torverex.Contracts.Internal.RootPathKind;
using VersionedPath = Torverex.Contracts.Internal.VersionedPath;

namespace SympholightConsole {
    public sealed class SympholightConsoleFrontend : ISympholightFrontend {
        /// <summary>
        /// Set by the first cancel key press. RunFrontend blocks on it, and CancelKeyPressed tests
        /// it to tell a first signal from a repeated one.
        /// </summary>
        private readonly System.Threading.ManualResetEvent _cancelEvent = new System.Threading.ManualResetEvent(false);
        private readonly ILog _log = LogManager.GetLogger("Log", "Main");
        private Timer _autoSaveTimer;
        /// <summary>
        /// Microsecond clock reading taken each time the interval check passes. It starts at zero.
        /// </summary>
        private long _lastAutoSaveCheck;
        private DataHubClient _dataHubClient;

        public SympholightConsoleFrontend() {
            _dataHubClient = IoC.Get<DataHubClient>();
            // Subscribing in the constructor means Ctrl+C is intercepted from the moment this
            // singleton is created.
            Console.CancelKeyPress += CancelKeyPressed;
        }

        /// <summary>
        /// Reads the static instance assigned in Main, so it stays null until Main has resolved the
        /// SympholightInstance.
        /// </summary>
        public SympholightInstance Backend => _sympholightInstance;

        public void VisualizeInitialization() { /* Not implemented for this frontend */ }
        public bool CheckForUpdates(out string currentVersion, out string newVersion, out string installerPath) {
            currentVersion = null;
            newVersion = null;
            installerPath = null;
            return false;
        }
        public bool PrepareUpdate(string currentVersion, string newVersion, string installerPath) { return false; }
        public bool PerformUpdate() { return false; }

        public bool Initialize() {
            // A failed library load is recovered by resetting the library rather than failing, so
            // initialization always reports success.
            if (Backend.Core.MediaManager.LibraryLoadError) {
                _log.Info("Re-Creating media library...");
                Backend.Core.MediaManager.ResetLibrary();
            }

            return true;
        }

        public void PrepareInitialize() { /* Not implemented for this frontend */ }
        /// <summary>
        /// When not silent, one console appender is attached to the root of both hierarchies, so
        /// logger and notifier output share the same console.
        /// </summary>
        public void AppendLogFrontend(bool silent, Hierarchy loggerHierarchy, Hierarchy notifierHierarchy) {
            if (!silent) {
                var patternLayout = new PatternLayout { ConversionPattern = "%-5level %date [%logger] - %message%newline" };
                patternLayout.ActivateOptions();

                var consoleAppender = new ConsoleAppender { Layout = patternLayout };
                consoleAppender.ActivateOptions();

                loggerHierarchy.Root.AddAppender(consoleAppender);
                notifierHierarchy.Root.AddAppender(consoleAppender);
            }
        }

        public int RunFrontend() {
            ((Torverex.OldRenderEngine.Engine.Core.EngineCore)Backend.Core.Engine).Start();

            // HasFlag excludes any hardware base that includes the Sh4 bit. The 30000 ms tick only
            // polls; the configured interval is enforced in the handler.
            if (!IoC.Get<IPlatformInformation>().HardwareBase.HasFlag(SympholightHardwareBase.Sh4)) {
                _autoSaveTimer = new Timer(30000);
                _autoSaveTimer.Elapsed += HandleAutoSaveTimerElapsed;
                _autoSaveTimer.Start();
            }

            // Only the first positional command-line item is treated as a show file. If it is
            // missing or not found, a new show is created instead, unless the last project was
            // restored at start.
            string commandLineFile = Backend.Core.CommandLineOptions.Items.FirstOrDefault();
            if (!string.IsNullOrEmpty(commandLineFile) && File.Exists(commandLineFile)) {
                Backend.Core.ShowFileManager.LoadFromFile(commandLineFile);
            } else if (Backend.Core.ShowFileManager.ShowName == null) {
                Backend.Core.ShowFileManager.CreateNewShow(true);
            }

            // Wait for event bound to CancelKeyPress, blocking the main thread until
            // our console gets a termination signal.
            _cancelEvent.WaitOne();

            // Unbind the timer
            if (_autoSaveTimer != null) {
                // Stopping and unhooking the handler before disposing keeps the timer from
                // starting further autosaves once shutdown has begun.
                _autoSaveTimer.Stop();
                _autoSaveTimer.Elapsed -= HandleAutoSaveTimerElapsed;
                _autoSaveTimer.Dispose();
            }

            // Reached only after a cancel signal, and the exit code is always 0.
            return 0;
        }

        public bool RequestShutdown() { return true; }
        public void Deinitialize() { /* Not implemented for this frontend */ }

        private void CancelKeyPressed(object sender, ConsoleCancelEventArgs consoleCancelEventArgs) {
            // WaitOne(0) polls without blocking, so it returns true only if an earlier key press
            // already set the event.
            if (_cancelEvent.WaitOne(0)) {
                // The event has been set before. This is the second time, we directly
                // terminate our application.
                _log.Info("Cancel event received more than once. Directly terminating...");

                // Flush all buffering appenders
                foreach (ILoggerRepository repository in LogManager.GetAllRepositories()) {
                    foreach (var appender in repository.GetAppenders()) {
                        (appender as BufferingAppenderSkeleton)?.Flush();
                    }
                }

                // Leaving Cancel false lets the runtime terminate the process at once, without
                // waiting for RunFrontend to unwind.
                consoleCancelEventArgs.Cancel = false;
            } else {
                // This is the first event and we want to shutdown Sympholight as gracefully
                // as possible.
                _log.Info("Cancel event received. Shutting down...");
                _cancelEvent.Set();
                // Cancel true keeps the process alive, so RunFrontend can wake, clean up and
                // return normally.
                consoleCancelEventArgs.Cancel = true;
            }
        }

        private void HandleAutoSaveTimerElapsed(object sender, ElapsedEventArgs e) {
            // The interval is in minutes, as the conversion to microseconds below shows.
            int autoSaveInterval = Backend.Configuration.AutoSaveInterval;
            if (autoSaveInterval <= 0) {
                // Autosave disabled, just return
                return;
            }

            // With an interval of 5, the threshold is 5 * 60 * 1000000 = 300,000,000 µs, so ticks
            // within 300 s of the last check return here. The long literal makes the final
            // multiplication 64-bit.
            if (_lastAutoSaveCheck > HighResolutionCounter.ClockMicroseconds - autoSaveInterval * 60 * 1000000L) {
                // Last save was not far enough in the past.
                return;
            }

            // The timestamp advances before the path and dirty checks, so a tick that skips a
            // clean show still restarts the interval.
            _lastAutoSaveCheck = HighResolutionCounter.ClockMicroseconds;
            string showName = Backend.Core.ShowFileManager.ShowName;
            if (string.IsNullOrEmpty(showName) || !Path.IsPathRooted(showName) || !IsProjectDirty()) {
                // We don't want to autosave show projects, just regular shows.
                return;
            }

            if (Backend.Core.ShowFileManager.IsMigratedShow) {
                // We don't want to overwrite the old show while it's showing.
                return;
            }

            // The temporary file sits beside the show, named after it plus "_part" and a 17-digit
            // timestamp. The existing show file therefore stays untouched until a complete copy
            // exists.
            string timestamp = DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture);
            string tempFilePath = showName + "_part" + timestamp;
            bool success = false;
            try {
                using (var fileStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite)) {
                    // The returned flag, not only the absence of exceptions, decides below whether
                    // the temporary file replaces the show.
                    success = Backend.Core.ShowFileManager.SaveToStream(fileStream, false, true, new List<object>(), null, showName);
                }
            } catch (Exception) {
                success = false;
            } finally {
                try {
                    if (success) {
                        // The old file is deleted first because File.Move does not overwrite an
                        // existing target. The move runs only once the old file is gone.
                        File.Delete(showName);
                        if (!File.Exists(showName)) {
                            File.Move(tempFilePath, showName);
                        }
                    } else {
                        // A failed save leaves the original show in place and discards the partial
                        // copy.
                        File.Delete(tempFilePath);
                    }
                } catch (Exception) {
                    // Any file error during the swap or cleanup turns the result into failure, so
                    // the dirty flags stay set.
                    success = false;
                }
            }

            if (success) {
                // Both the models and the data hub client are cleared together, matching
                // IsProjectDirty, which treats either one as dirty.
                MarkShowDirty(false);
            }
        }

        private bool IsProjectDirty() {
            return Backend.Models.IsDirty || _dataHubClient.IsDirty;
        }

        private void MarkShowDirty(bool isDirty) {
            Backend.Models.IsDirty = isDirty;
            _dataHubClient.IsDirty = isDirty;
        }

        /// <summary>
        /// Static because Main creates the instance through the container, while the frontend that
        /// reads it is itself a container singleton.
        /// </summary>
        private static SympholightInstance _sympholightInstance;

        private static int Main(string[] args) {
            ILifetimeScope container = IoC.BootstrapApplication();

            string commonRootDirectory;
            string settingsRootDirectory;
            string dataRootDirectory;
            // Unix-like hosts use one fixed root for all three kinds. Elsewhere each kind maps to
            // its own common, roaming or local application-data folder, with a torverex subfolder.
            if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX) {
                commonRootDirectory = "/mnt/data";
                settingsRootDirectory = "/mnt/data";
                dataRootDirectory = "/mnt/data";
            } else {
                commonRootDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "torverex");
                settingsRootDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "torverex");
                dataRootDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "torverex");
            }

            IPathHelper pathHelper = container.Resolve<IPathHelper>(new NamedParameter("commonRootDirectory", commonRootDirectory), new NamedParameter("settingsRootDirectory", settingsRootDirectory), new NamedParameter("dataRootDirectory", dataRootDirectory));
            // IPlatformInformation is a singleton that needs the logDirectory parameter. This
            // resolve must therefore come first; it fixes the log directory to Logs under the
            // versioned data root for every later lookup.
            container.ResolveNamed<IPlatformInformation>("SympholightConsole", new NamedParameter("logDirectory", pathHelper.GetPath(RootPathKind.Data, VersionedPath.Versioned, "Logs")));

            // The instance id is written into the built configuration before the
            // SympholightInstance that consumes it is resolved.
            container.Resolve<ISympholightConfigurationBuilder>().Build().InstanceId = CoreLifetimeManager.GetInstanceId(pathHelper);

            // The command-line arguments reach the instance constructor through the named "args"
            // parameter of its registration.
            _sympholightInstance = container.Resolve<SympholightInstance>(new NamedParameter("args", args));
            int result = _sympholightInstance.Run();
            // The instance is disposed before the container that created it.
            _sympholightInstance.Dispose();

            IoC.Dispose();
            ILog log = LogManager.GetLogger("Log", "Main");
            log.Info("Shutdown complete.");

            return result;
        }
    }
}
