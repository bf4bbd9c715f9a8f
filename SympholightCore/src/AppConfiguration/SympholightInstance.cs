/*
 * Wires the application together and drives its startup and shutdown. The constructor stores the
 * injected services, parses the command line and attaches the log frontend. Run then registers as
 * the single instance and prepares the user, settings and data directories. It initializes Core
 * before Frontend, may restore the last project, starts a background update check and blocks in
 * the frontend's run loop. On exit it tears down Frontend, then Core, joins the update thread and
 * saves the configuration. The returned exit code is 1 for argument or initialization failures and
 * 0 when another instance is running. Otherwise it is the frontend's or a custom runtime handler's
 * code.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using CommandLine;
using Torverex.Base.SingleInstance;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Threading;
using log4net;

namespace SympholightCore.AppConfiguration {

	public sealed class SympholightInstance : IDisposable {

		public const int MaxLogEntry = 1000;

		private readonly ISingleInstanceControl _singleInstanceControl;
		private readonly ITimezoneUpdateCheck _timezoneUpdateCheck;
		private readonly ILogConfiguration _logConfiguration;
		private readonly string _configurationPath;
		private ILog _log;
		private ILog _notify;
		/// <summary>
		/// Set only in the constructor. When true, Run returns 1 before logging or touching
		/// anything.
		/// </summary>
		private bool _hasCommandLineArgumentErrors;

		public SympholightInstance(
			string[] commandLineArgs,
			ILogConfiguration logConfiguration,
			ISympholightConfigurationInternal configuration,
			IPlatformInformation platformInformation,
			IPathHelper pathHelper,
			ISingleInstanceControl singleInstanceControl,
			ModelLifetimeManager modelLifetimeManager,
			CoreLifetimeManager coreLifetimeManager,
			ISympholightFrontend sympholightFrontend,
			ITimezoneUpdateCheck timezoneUpdateCheck)
		{
			// A null argument list is treated as no arguments, so the Length check and the
			// single-instance registration in Run never see null.
			if (commandLineArgs == null)
				commandLineArgs = new string[0];

			if (platformInformation == null)
				throw new ArgumentNullException(nameof(platformInformation));

			if (configuration == null)
				throw new ArgumentNullException(nameof(configuration));

			if (modelLifetimeManager == null)
				throw new ArgumentNullException(nameof(modelLifetimeManager));

			if (logConfiguration == null)
				throw new ArgumentNullException(nameof(logConfiguration));

			if (coreLifetimeManager == null)
				throw new ArgumentNullException(nameof(coreLifetimeManager));

			PathHelper = pathHelper;
			CommandLineArgs = commandLineArgs;
			HardwareBase = platformInformation.HardwareBase;
			Configuration = configuration;
			Models = modelLifetimeManager;
			Core = coreLifetimeManager;
			_singleInstanceControl = singleInstanceControl;
			_timezoneUpdateCheck = timezoneUpdateCheck;
			_logConfiguration = logConfiguration;
			_configurationPath = platformInformation.ConfigurationPath;
			LogAccessProvider = _logConfiguration.LogAccessProvider;
			LogAccessProviderInternal = _logConfiguration.LogAccessProviderInternal;
			PathHelper.UpdateSettingsFile("CoreSettings.xml");

			Frontend = sympholightFrontend;

			// Parse the command line settings
			if (!Core.CommandLineOptions.Parse(CommandLineArgs))
			{
				// A failed parse counts as an error only when the parser reports errors. If
				// LastParserState is null, the lifted comparison null > 0 is false, so startup
				// continues.
				_hasCommandLineArgumentErrors = Core.CommandLineOptions.LastParserState?.Errors.Count > 0;
			}

			// The log frontend is attached, with the Silent option, before the Core loggers are
			// fetched below.
			Frontend.AppendLogFrontend(Core.CommandLineOptions.Silent, logConfiguration.LoggerHierarchy, logConfiguration.NotifierHierarchy);

			_log = LogManager.GetLogger("Log", "Core");
			_notify = LogManager.GetLogger("Notify", "Core");
		}

		public IPathHelper PathHelper { get; }

		/// <summary>
		/// Only Core is disposed here.
		/// </summary>
		public void Dispose()
		{
			Core?.Dispose();
		}

		public ISympholightFrontend Frontend { get; set; }

		public ISympholightConfigurationInternal Configuration { get; }

		public ModelLifetimeManager Models { get; }

		public CoreLifetimeManager Core { get; }

		public Torverex.Contracts.Providers.ILogAccessProvider LogAccessProvider { get; }

		public Torverex.Contracts.Internal.Logging.ILogAccessProviderInternal LogAccessProviderInternal { get; }

		private string[] CommandLineArgs { get; }

		internal SympholightHardwareBase HardwareBase { get; }

		/// <summary>
		/// Body of the background thread started by Run. Only the availability check runs on this
		/// thread. Preparing and performing the update are marshalled onto Core's synchronization
		/// target, so an update that is found is ignored when that target is null. When the user
		/// accepts, shutdown is requested and Core is deinitialized before PerformUpdate, the same
		/// order as in CheckForAndPerformUpdate.
		/// </summary>
		private void UpdateCheckThread()
		{
			string newVersion;
			string currentVersion;
			string installerPath;
			if (Frontend != null && Frontend.CheckForUpdates(out currentVersion, out newVersion, out installerPath))
			{
				var synctarget = Core.SynchronizationTarget;
				synctarget?.ExecuteSynchronized(() =>
				                                {
					                                if (Frontend.PrepareUpdate(currentVersion, newVersion, installerPath))
					                                {
						                                _log?.Info("Exiting Sympholight to perform a product update.");

						                                Frontend.RequestShutdown();
						                                Core.Deinitialize();
						                                Frontend.PerformUpdate();
					                                }
					                                else
					                                {
						                                _log?.Info("Update process canceled by the user. Continuing with the current version.");
					                                }
				                                });
			}
		}

		/// <summary>
		/// Only reports whether an update is available. It is false whenever Frontend is null, for
		/// example after Run has finished and cleared it.
		/// </summary>
		public bool CheckForUpdate()
		{
			string newVersion;
			string currentVersion;
			string installerPath;
			return Frontend != null && Frontend.CheckForUpdates(out currentVersion, out newVersion, out installerPath);
		}

		/// <summary>
		/// Does what the update thread does, but synchronously on the caller's thread. &amp;&amp;
		/// short-circuits, so PrepareUpdate runs only after an update was found. True means the
		/// shutdown and update were started.
		/// </summary>
		public bool CheckForAndPerformUpdate()
		{
			string newVersion;
			string currentVersion;
			string installerPath;
			if (Frontend != null && Frontend.CheckForUpdates(out currentVersion, out newVersion, out installerPath) && Frontend.PrepareUpdate(currentVersion, newVersion, installerPath))
			{
				Frontend.RequestShutdown();
				Core.Deinitialize();
				Frontend.PerformUpdate();
				return true;
			}
			return false;
		}

		public int Run()
		{
			// If we have command line option errors, we exit the program
			if (_hasCommandLineArgumentErrors)
				return 1;

			// The informational version is logged as the commit, next to the assembly version and
			// the process bitness.
			var informationalVersion = (Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)[0] as AssemblyInformationalVersionAttribute)?.InformationalVersion;
			string isBeta = string.Empty;
			_log.Info(string.Format("e:cue Sympholight {0} Commit: {1} ({2}{3}) starting up.", Assembly.GetExecutingAssembly().GetName().Version, informationalVersion, Environment.Is64BitProcess ? "64 Bit" : "32 Bit", isBeta));


			// Registration is keyed by the entry assembly's module name and passes on the
			// arguments. When it fails, another instance is running, so this one logs and exits
			// with 0 before initializing anything.
			if (!_singleInstanceControl.RegisterInstance(Assembly.GetEntryAssembly()?.ManifestModule.ScopeName, CommandLineArgs))
			{
				_log.Info(CommandLineArgs.Length > 0 ?
					"Another instance of e:cue Sympholight is already running. Trying to open the file with that instance." :
					"Another instance of e:cue Sympholight is already running. Trying to activate that instance and shutting down.");
				return 0;
			}

			Frontend.VisualizeInitialization();

			try
			{
				if (!Directory.Exists(Configuration.UserStorageDirectory))
				{
					Directory.CreateDirectory(Configuration.UserStorageDirectory);
				}
				// Creating a randomly named file with DeleteOnClose and closing it at once proves
				// the directory is writable without leaving a file behind. Directory.Exists alone
				// would pass for a read-only location.
				var tempFileIOTest = Path.Combine(Configuration.UserStorageDirectory, Path.GetRandomFileName());
				using (File.Create(tempFileIOTest, 1, FileOptions.DeleteOnClose))
				{ }

				var storagePath = Path.Combine(Configuration.UserStorageDirectory, "public_html");
				if (!Directory.Exists(storagePath))
				{
					Directory.CreateDirectory(storagePath);
				}

				_log.Info($"Using '{Configuration.UserStorageDirectory}' as user data directory.");
			}
			catch (Exception ex)
			{
				// Fallback when the configured directory cannot be created or written:
				// <DataRootDirectory>/userstorage, tested the same way. If this also fails, the
				// error is logged as fatal but startup still continues.
				var defaultPath = Path.Combine(PathHelper.DataRootDirectory, "userstorage");

				_log.Error("User data directory could not be created. " + ex.Message);
				try
				{
					if (!Directory.Exists(defaultPath))
					{
						Directory.CreateDirectory(defaultPath);
					}
					var tempFileIOTest = Path.Combine(defaultPath, Path.GetRandomFileName());
					using (File.Create(tempFileIOTest, 1, FileOptions.DeleteOnClose))
					{ }

					var storagePath = Path.Combine(defaultPath, "public_html");
					if (!Directory.Exists(storagePath))
					{
						Directory.CreateDirectory(storagePath);
					}

					_log.Info($"Using fallback path '{defaultPath}' as user data directory.");
				}
				catch (Exception ex2)
				{
					_log.Fatal("User data directory could not be created. " + ex2.Message);
				}
			}

			// A missing common root only produces a warning.
			if (Directory.Exists(PathHelper.CommonRootDirectory))
			{
				_log.Info($"Using '{PathHelper.CommonRootDirectory}' as base directory for main configuration.");
			}
			else
			{
				_log.Warn($"Main configuration directory '{PathHelper.CommonRootDirectory}' is not present on this system. Re-installation of Sympholight is suggested.");
			}

			// Failures for the settings and data roots are downgraded to warnings, so the program
			// still runs, with settings or data that will not persist.
			try
			{
				if (!Directory.Exists(PathHelper.SettingsRootDirectory))
				{
					Directory.CreateDirectory(PathHelper.SettingsRootDirectory);
				}
				_log.Info($"Using '{PathHelper.SettingsRootDirectory}' as base directory for settings.");
			}
			catch (Exception)
			{
				_log.Warn($"Cannot use '{PathHelper.SettingsRootDirectory}' as base directory for settings. Settings will not be persistent.");
			}

			try
			{
				if (!Directory.Exists(PathHelper.DataRootDirectory))
				{
					Directory.CreateDirectory(PathHelper.DataRootDirectory);
				}
				_log.Info($"Using '{PathHelper.DataRootDirectory}' as base directory for data.");
			}
			catch (Exception)
			{
				_log.Warn($"Cannot use '{PathHelper.DataRootDirectory}' as base directory for data. Data, e.g. media will not be persistent.");
			}

			try
			{
				// Also creates the versioned settings directory that Core's path helper resolves,
				// separately from the settings root above.
				var settingsDir = Core.PathHelper.GetPath(Torverex.Contracts.Internal.RootPathKind.Settings, Torverex.Contracts.Internal.VersionedPath.Included);
				if (!Directory.Exists(settingsDir))
				{
					Directory.CreateDirectory(settingsDir);
				}
			}
			catch (Exception)
			{
				_log.Warn("Cannot create directory for settings. Settings will not be persistent.");
			}

			// The timezone check runs before Core initialization, and on the hardware it applies
			// to it may request a restart.
			_timezoneUpdateCheck.PerformCheck();
			Frontend.PrepareInitialize();

			// Core must be up before the custom runtime handlers and the frontend. On failure it
			// is deinitialized and 1 is returned.
			if (!Core.Initialize())
			{
				_log.Fatal("Unable to initialize the Sympholight Core. Exiting...");
				Core.Deinitialize();
				return 1;
			}

			int customRuntimeExitCode;
			// A StopInstance result ends the run with the handler's exit code before the frontend
			// is initialized. A CallFrontend result is acted on only after Frontend.Initialize
			// succeeds.
			var result = Core.ExecuteCustomRuntimeHandlers(out customRuntimeExitCode);
			if (result == RuntimeControlResult.StopInstance)
			{
				Core.Deinitialize();
				return customRuntimeExitCode;
			}
			if (!Frontend.Initialize())
			{
				_log.Fatal("Unable to initialize the Sympholight Frontend. Exiting...");
				Core.Deinitialize();
				return 1;
			}
			if (result == RuntimeControlResult.CallFrontend)
				Core.CallFrontendFromCustomRuntimeHandlers(Frontend);

			// Auto-restore is skipped on IpRemote hardware. With backup enabled, it runs only on
			// the master, and a non-master device logs an error instead.
			if (Configuration.IsAutoRestoreProjectEnabled && !HardwareBase.HasFlag(SympholightHardwareBase.IpRemote))
			{
				if (!Configuration.IsBackupEnabled || Configuration.IsBackupMaster)
				{
					// Runs on Core's synchronization target. Any failure, such as an unreadable or
					// invalid project file, is logged as a warning and startup continues.
					Core.SynchronizationTarget.ExecuteSynchronized(() =>
					                                               {
						                                               try
						                                               {
							                                               // Seeding happens only when the autosave directory
							                                               // is missing and its path starts,
							                                               // case-insensitively, with the versioned local data
							                                               // path. The directory is then created and filled
							                                               // from one of the versioned CurrentShow directories.
							                                               if (!Directory.Exists(Core.ShowFileManager.AutoSaveDirectory) &&
							                                                   Core.ShowFileManager.AutoSaveDirectory.StartsWith(PathHelper.GetPath(Torverex.Contracts.Internal.RootPathKind.LocalData, Torverex.Contracts.Internal.VersionedPath.Included), StringComparison.OrdinalIgnoreCase)
							                                                  )
							                                               {
								                                               var currentShowPath = PathHelper.GetAllVersionedPaths(Torverex.Contracts.Internal.RootPathKind.LocalData, "CurrentShow");

								                                               Directory.CreateDirectory(Core.ShowFileManager.AutoSaveDirectory);
								                                               // Scans the versioned paths from last to first and
								                                               // copies only from the first one that exists,
								                                               // overwriting files with the same name. For example,
								                                               // with three paths where only the second and third
								                                               // exist, the third is used.
								                                               for (var i = currentShowPath.Length - 1; i >= 0; i--)
								                                               {
									                                               if (Directory.Exists(currentShowPath[i]))
									                                               {
										                                               var files = new DirectoryInfo(currentShowPath[i]).GetFiles("*.lprj", SearchOption.TopDirectoryOnly);
										                                               foreach (var file in files)
											                                               file.CopyTo(Path.Combine(Core.ShowFileManager.AutoSaveDirectory, file.Name), true);

										                                               files = new DirectoryInfo(currentShowPath[i]).GetFiles("*.hfp", SearchOption.TopDirectoryOnly);
										                                               foreach (var file in files)
											                                               file.CopyTo(Path.Combine(Core.ShowFileManager.AutoSaveDirectory, file.Name), true);

										                                               break;
									                                               }
								                                               }
							                                               }
							                                               // A .lprj file is preferred, and .hfp is loaded only
							                                               // when there is no .lprj. With several matches, the
							                                               // first one GetFiles returns is loaded, and that
							                                               // order is not defined.
							                                               var autoSaveDir = new DirectoryInfo(Core.ShowFileManager.AutoSaveDirectory);
							                                               if (autoSaveDir.Exists)
							                                               {
								                                               var files = autoSaveDir.GetFiles("*.lprj", SearchOption.TopDirectoryOnly);
								                                               if (files.Length > 0)
									                                               Core.ShowFileManager.LoadFromFile(files[0].FullName);
								                                               else
								                                               {
									                                               files = autoSaveDir.GetFiles("*.hfp", SearchOption.TopDirectoryOnly);
									                                               if (files.Length > 0)
										                                               Core.ShowFileManager.LoadFromFile(files[0].FullName);
								                                               }
							                                               }
						                                               }
						                                               catch (Exception ex)
						                                               {
							                                               _log.Warn("Unable to load the previous project: " + ex.Message, ex);
						                                               }
					                                               });
				}
				else
				{
					_log.Error("Can not load project on start up when configured as backup device.");
				}
			}

			// As a background thread it cannot keep the process alive. It is joined after Core is
			// deinitialized, so a running check ends before the configuration is saved.
			var updateThread = new Thread(UpdateCheckThread)
			                   {
				                   Name = "UpdateCheck",
				                   IsBackground = true
			                   };
			updateThread.Start();

			// Blocks until the frontend's run loop ends, and its result becomes the exit code.
			customRuntimeExitCode = Frontend.RunFrontend();
			// Teardown runs Frontend before Core, the reverse of initialization.
			Frontend.Deinitialize();
			Core.Deinitialize();
			updateThread.Join();

			// This MUST be set to null right here to be able to free up library resources.
			Frontend = null;

			try
			{
				// FileMode.Create overwrites the previous configuration file. A failed save only
				// loses the setting changes made since startup.
				using (var fs = new FileInfo(_configurationPath).Open(FileMode.Create, FileAccess.Write, FileShare.Read))
					Configuration.SaveToXml(fs);
			}
			catch (Exception)
			{
				_log.Warn("Unable to save the Core configuration. Setting changes since startup will be lost.");
			}
			_log.Info($"e:cue Sympholight {Assembly.GetExecutingAssembly().GetName().Version} {(IntPtr.Size >= 8 ? "(64 Bit)" : "(32 Bit)")} shutting down.");
			return customRuntimeExitCode;
		}
	}
}
