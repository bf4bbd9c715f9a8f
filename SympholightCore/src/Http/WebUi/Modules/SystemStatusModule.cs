/*
 * Builds the read-only system status page. Each request to the module's root collects a set of
 * values and renders them as display strings through SystemStatusModuleTemplate: hardware name,
 * license level, dongle mode and features, engine state, uptime, device hour and power-cycle
 * statistics, temperatures with range checks, online device count, CPU load, memory use, backup
 * and data-collection status, and an error notice. Optional services come from the IoC container
 * in the constructor, and a failed lookup leaves the field null. Capability flags on
 * IPlatformFeatures decide which statistics are filled in; values that are not filled in stay
 * null.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Base.Protection.Pic;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Controllers.Temperature;
using Torverex.Contracts.Internal.Engine;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.DataCollection;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using SympholightCore.Backup;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi.Templates;

namespace SympholightCore.Http.WebUi.Modules
{
	internal sealed class SystemStatusModule : IWebUiModule
	{
		private readonly SympholightHardwareBase _hardwareBase;
		private readonly IENetSympholightDataProvider _dataProvider;
		private readonly IDevicesManager _devicesManager;
		private readonly IEngineCoreInternal _engineCore;
		private readonly IControllerTemperatureProvider _controllerTemperatureProvider;
		private readonly IPlatformFeatures _platformFeatures;
		private readonly IBackupManager _backupManager;
		private readonly IDataCollector _dataCollector;
		/// <summary>
		/// Resolved in the field initializer, before the constructor body runs, and not guarded
		/// like the two lookups below.
		/// </summary>
		private readonly IProtectionService _protectionService = IoC.Get<IProtectionService>();
		private readonly IHaspExtendedAccess _haspExtendedAccess;
		private readonly IPicExtendedAccess _picExtendedAccess;

		public SystemStatusModule(SympholightHardwareBase hardwareBase, IENetSympholightDataProvider dataProvider, IDevicesManager devicesManager, IEngineCoreInternal engineCore, IControllerTemperatureProvider controllerTemperatureProvider, IPlatformFeatures platformFeatures, IBackupManager backupManager, IDataCollector dataCollector)
		{
			_hardwareBase = hardwareBase;
			_dataProvider = dataProvider;
			_devicesManager = devicesManager;
			_engineCore = engineCore;
			_controllerTemperatureProvider = controllerTemperatureProvider;
			_platformFeatures = platformFeatures;
			_backupManager = backupManager;
			_dataCollector = dataCollector;

			Title = "System Status";
			Uri = "systemStatus";

			// If the container cannot supply an implementation, the lookup may throw. Catching it
			// keeps the module constructible, and Handle then uses the HASP access if present,
			// otherwise the PIC access, otherwise neither.
			try
			{
				_haspExtendedAccess = IoC.Get<IHaspExtendedAccess>();
			}
			catch (Exception)
			{
				_haspExtendedAccess = null;
			}

			try
			{
				_picExtendedAccess = IoC.Get<IPicExtendedAccess>();
			}
			catch (Exception)
			{
				_picExtendedAccess = null;
			}
		}

		public string Title { get; }
		public string Uri { get; }
		public bool RequiresSharedPostInput { get { return false; } }
		
		public IWebUiModuleResult[] Handle(HttpContext context, MenuEntry callingMenu, string shortUri, bool usesAuthentication, NameValueCollection postInput)
		{
			// Only the empty path and "/" are served.
			if (!String.IsNullOrEmpty(shortUri) && shortUri != "/")
			{
				// Not to be handled by this module.
				return null;
			}
			
			// Hardware name.
			var hardwareName = "unknown";
			// Any hardware base not listed here keeps "unknown".
			switch (_hardwareBase)
			{
				case SympholightHardwareBase.Desktop:
					hardwareName = "e:cue Sympholight Application";
					break;
				case SympholightHardwareBase.Lce2:
					hardwareName = "e:cue LCE";
					break;
				case SympholightHardwareBase.TestAdapterUi:
					hardwareName = "e:cue Sympholight Test Adapter UI";
					break;
				case SympholightHardwareBase.Server:
					hardwareName = "e:cue Sympholight Server";
					break;
				case SympholightHardwareBase.SymplCoreS:
					hardwareName = "e:cue SYMPL Core S";
					break;
				case SympholightHardwareBase.SymplCoreM:
					hardwareName = "e:cue SYMPL Core M";
					break;
				case SympholightHardwareBase.FathomUi:
					hardwareName = "Fathom UI / Gateway";
					break;
			}

			// Get the license status information.
			var licenseStatus = String.Empty;
			// Any license level not listed here leaves the status as an empty string.
			switch (_protectionService.LicenseLevel)
			{
				case LicenseLevel.NotLicensed:
					licenseStatus = "Not Licensed. Please reinstall.";
					break;
				case LicenseLevel.DemoLicense:
					licenseStatus = "Restricted version. Output is disabled.";
					break;
				case LicenseLevel.FullLicense:
					licenseStatus = "Full version without content management.";
					break;
				case LicenseLevel.FullLicenseContentManagementSystem:
					licenseStatus = "Full version with content management.";
					break;
				case LicenseLevel.DeveloperLicense:
					licenseStatus = "Developer version. God mode activated.";
					break;
			}

			// With neither dongle access available, the template gets mode 0 and features
			// "unknown".
			var keyMode = 0;
			var keyFeatures = "unknown";
			if (_haspExtendedAccess != null)
			{
				var keyId = _haspExtendedAccess.GetDongleId();

				// On success the reported mode is offset by 2 (for example, 1 becomes 3); on
				// failure it is forced to 0. The features text below is built in both cases.
				if (_haspExtendedAccess.GetCurrentInformation(out _, out _, out _, out _, out _, out keyMode, out var features))
				{
					keyMode += 2;
				}
				else
				{
					keyMode = 0;
				}

				keyFeatures = new DongleFeatures(features).GetCurrentFeaturesText("<no features active>", ", ");
			}
			else if (_picExtendedAccess != null)
			{
				// The PIC mode is passed on as reported, with no offset, and the call's result is
				// not checked.
				_picExtendedAccess.GetCurrentInformation(out var secondsRemaining, out keyMode, out var features);
				keyFeatures = new DongleFeatures(features).GetCurrentFeaturesText("<no features active>", ", ");
			}

			// Engine state
			var engineState = "unknown";
			switch (_engineCore.State)
			{
				case EngineState.Halted:
					engineState = "Stopped";
					break;
				case EngineState.Running:
					engineState = $"Running at {_engineCore.Fps:0.0} fps";
					break;
				case EngineState.Paused:
					engineState = "Paused";
					break;
				case EngineState.Stopping:
					engineState = "Stopping";
					break;
			}

			// Runtime
			var runSpan = TimeSpan.FromMilliseconds(HighResolutionCounter.Microseconds / 1000.0);
			var deviceRuntime =
				(runSpan.Days > 0 ? $"{runSpan.Days} days, " : string.Empty) +
				runSpan.ToString(@"hh\:mm\:ss");

			// Device Statistics.
			string deviceHoursRuntime = null, deviceHoursRuntimeDuty = null, powerCycles = null;
			// Without statistics access, all three strings stay null. The duty time is filled in
			// only when positive; for example, 1500 minutes gives "1 days, 01:00".
			if (_platformFeatures.CanAccessDeviceStatistics)
			{
				var deviceTotalSpan = TimeSpan.FromMinutes(_platformFeatures.DeviceMinutes);
				deviceHoursRuntime =
					(deviceTotalSpan.Days > 0 ? $"{deviceTotalSpan.Days} days, " : string.Empty) +
					deviceTotalSpan.ToString(@"hh\:mm");
				if (_platformFeatures.DeviceDutyMinutes > 0)
				{
					var deviceDutySpan = TimeSpan.FromMinutes(_platformFeatures.DeviceDutyMinutes);
					deviceHoursRuntimeDuty =
						(deviceDutySpan.Days > 0 ? $"{deviceDutySpan.Days} days, " : string.Empty) +
						deviceDutySpan.ToString(@"hh\:mm");
				}
				powerCycles = _platformFeatures.PowerCycles.ToString(CultureInfo.InvariantCulture);
			}

			// Temperature Statistics
			var minTempMain = _controllerTemperatureProvider.GetTemperatureRange(_hardwareBase, TemperatureSensorLocation.Main);
			var minTempAux = _controllerTemperatureProvider.GetTemperatureRange(_hardwareBase, TemperatureSensorLocation.Assistant);

			// Degrees are scaled by 1000 and tagged with the milli prefix, so 45.5 °C is stored as
			// 45500.
			var temperatureMain = new ENetTemperature
			{
				MinValue = minTempMain != null ? (int)(minTempMain.Item1 * 1000) : 0,
				MaxValue = minTempMain != null ? (int)(minTempMain.Item2 * 1000) : 0,
				Prefix = ENetPrefix.Milli,
				Unit = ENetUnit.Celsius
			};

			var temperatureAux = new ENetTemperature
			{
				MinValue = minTempAux != null ? (int)(minTempAux.Item1 * 1000) : 0,
				MaxValue = minTempAux != null ? (int)(minTempAux.Item2 * 1000) : 0,
				Prefix = ENetPrefix.Milli,
				Unit = ENetUnit.Celsius
			};

			// NaN means no reading: the string stays null and the out-of-spec flag stays false.
			var maximumTemperatureMain = _controllerTemperatureProvider.GetMaximumTemperature(TemperatureSensorLocation.Main);
			var maximumTemperatureAux = _controllerTemperatureProvider.GetMaximumTemperature(TemperatureSensorLocation.Assistant);
			String temperatureStringMain = null;
			String temperatureStringAux = null;
			var mainTempOutOfSpec = false;
			var auxTempOutOfSpec = false;
			if (!Double.IsNaN(maximumTemperatureMain))
			{
				// The reading is rounded, while min and max above are truncated by the cast; for
				// example, 45.4996 °C becomes 45500. Out-of-spec is checked only when a range
				// exists; without one, only the value is formatted.
				temperatureMain.Value = (int)(Math.Round(maximumTemperatureMain * 1000));

				if (minTempMain != null)
				{
					temperatureStringMain = temperatureMain.ToString();
					mainTempOutOfSpec = temperatureMain.Value < temperatureMain.MinValue || temperatureMain.Value > temperatureMain.MaxValue;
				}
				else
				{
					temperatureStringMain = temperatureMain.GetTemperatureString(temperatureMain.Value);
				}
			}

			// Same handling for the auxiliary sensor.
			if (!Double.IsNaN(maximumTemperatureAux))
			{
				temperatureAux.Value = (int)(Math.Round(maximumTemperatureAux * 1000));

				if (minTempAux != null)
				{
					temperatureStringAux = temperatureAux.ToString();
					auxTempOutOfSpec = temperatureAux.Value < temperatureAux.MinValue || temperatureAux.Value > temperatureAux.MaxValue;
				}
				else
				{
					temperatureStringAux = temperatureAux.GetTemperatureString(temperatureAux.Value);
				}
			}

			// Other runtime statistics.
			var deviceInterfaces = _devicesManager.GetInterfaces();
			var onlineDevices = 0;
			foreach (var interf in deviceInterfaces)
			{
				var isOnline = interf.LiveDevice != null;
				if (isOnline)
					++onlineDevices;
			}

			string systemLoad = null;
			// Core count and speed are appended only when both can be read; otherwise only the
			// percentage is shown.
			if (_platformFeatures.CanGetProcessorLoad)
			{
				systemLoad = $"{_platformFeatures.GetProcessorLoad()}%";
				if (_platformFeatures.CanGetProcessorCores && _platformFeatures.CanGetProcessorSpeed)
					systemLoad += $" (running on {_platformFeatures.GetProcessorCores()} processors at {_platformFeatures.GetProcessorSpeedMHz()} MHz)";
			}

			string freeMemoryDescription = null;
			// Used memory is total minus free; for example, 1024 total and 256 free gives "768 MB
			// of 1024 MB used".
			if (_platformFeatures.CanGetMemoryFree && _platformFeatures.CanGetMemoryTotal)
			{
				var totalMemory = _platformFeatures.GetTotalMemory();
				var freeMemory = _platformFeatures.GetFreeMemory();
				freeMemoryDescription = $"{totalMemory - freeMemory} MB of {totalMemory} MB used";
			}

			var dataCollectionStatus = $"{_dataCollector.DataSetsCollected} collected data sets, {_dataCollector.DataSetsTransferred} of them transferred to cloud";
			// With no target configured, the status reads "Not configured".
			var dataCollectionTargetStatus = _dataCollector.Target?.GetConnectionStatus() ?? "Not configured";

			// Problem notification in case of onError state.
			string errorMessage = null;
			// The error state takes precedence over the missing-password notice, and the wording
			// depends on whether the show is unloaded on error.
			if (_platformFeatures.IsInErrorState)
			{
				errorMessage = _engineCore.UnloadShowOnError
					? "The device failed to operate with the current project multiple times. " +
					  "The operation has stopped. Please check the error in the <a href=\"/logs/\" target=\"_blank\">Logs</a>, " +
					  "try to upload the project again and contact our <a href=\"mailto:support@vendor.example\">support</a>."
					: "The device failed to operate with the current project multiple times. " +
					  "The engine or workflow has been stopped. Please check the error in the <a href=\"/logs/\" target=\"_blank\">Logs</a>, " +
					  "try to restart the device and upload the project again and contact our <a href=\"mailto:support@vendor.example\">support</a>.";
			}
			else if (!usesAuthentication)
			{
				errorMessage = "This device has not been configured yet. You need to set a password to get access to all Web UI features, including project upload.";
			}

			// Mute information.
			var isMuted = _devicesManager.IsMuted;
			// Arguments are positional, so their order must match the template constructor's
			// parameter list.
			var systemStatusModuleTemplate = new SystemStatusModuleTemplate(
				_dataProvider.LocalName,
				_dataProvider.Configuration.InstanceId.ToString(),
				hardwareName,
				AdministrativeWebUi.ServerVersion,
				licenseStatus,
				isMuted,
				engineState,
				deviceRuntime,
				deviceHoursRuntime,
				deviceHoursRuntimeDuty,
				powerCycles,
				temperatureStringMain,
				mainTempOutOfSpec,
				temperatureStringAux,
				auxTempOutOfSpec,
				onlineDevices.ToString(),
				systemLoad,
				freeMemoryDescription,
				_dataProvider.LateDatagrams.ToString(),
				_backupManager.GetStatusString(),
				dataCollectionStatus,
				dataCollectionTargetStatus,
				keyMode,
				keyFeatures,
				errorMessage);

			// The indent must be pushed before TransformText so that the rendered HTML is nested
			// two tabs deep.
			systemStatusModuleTemplate.PushIndent("\t\t");

			var systemStatusModuleResult = new WebUiInlineResult(Title, systemStatusModuleTemplate.TransformText(), System.Net.HttpStatusCode.OK);

			return new IWebUiModuleResult[] {systemStatusModuleResult};
		}
	}
}
