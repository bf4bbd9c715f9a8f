using Torverex.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using SympholightCore.Http.Core;
using SympholightCore.ShowManagement.Persistence;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using SympholightCore.Http.WebUi.Templates;

namespace SympholightCore.Http.WebUi.Modules
{
	/// <inheritdoc />
	/// <summary>
	/// Provides functionality added by the module 'Sympholight Instances'.
	/// </summary>
	/// <seealso cref="IWebUiModule" />
	internal sealed class SympholightInstancesModule : IWebUiModule
	{
		private readonly IDevicesManager _devicesManager;

		/// <summary>
		/// Initializes a new instance of the <see cref="SympholightInstancesModule"/> class.
		/// </summary>
		/// <param name="devicesManager">A reference to the global devices manager.</param>
		public SympholightInstancesModule(IDevicesManager devicesManager)
		{
			_devicesManager = devicesManager;

			Title = "Sympholight Instances";
			Uri = "sympholightInstances";
		}

		/// <summary>
		/// Gets a well-readable title of the module.
		/// </summary>
		/// <value>The title of the module.</value>
		/// <remarks>This will be used for the module menu and as headline of the module web page.</remarks>
		public string Title { get; }

		/// <summary>
		/// Gets the shortened URI of the module that allows for distinct identification of modules.
		/// </summary>
		/// <value>The URI of the module.</value>
		/// <remarks>This will be appended to the request URI path of the module menu and others.</remarks>
		public string Uri { get; }

		/// <summary>
		/// Indicates whether the module wants to read the post input or not.
		/// </summary>
		public bool RequiresSharedPostInput => false;

		/// <summary>
		/// Called by the administrative Web user interface when the URL that is related to
		/// this module is requested.
		/// </summary>
		/// <param name="context">The current HTTP context.</param>
		/// <param name="callingMenu">The menu that has linked to the page.</param>
		/// <param name="shortUri">The remaining URI after the first menu URI.</param>
		/// <param name="usesAuthentication">if set to <c>true</c> the Web interface uses authentication.</param>
		/// <param name="postInput">Data that has been read from the post input stream or null.</param>
		/// <returns>
		/// The result of the request or null if the URI has not been handled.
		/// </returns>
		/// <exception cref="System.InvalidOperationException">
		/// Thrown if the context is in invalid state (e.g. mixed GET and post output).
		/// </exception>
		public IWebUiModuleResult[] Handle(HttpContext context, MenuEntry callingMenu, string shortUri, bool usesAuthentication, NameValueCollection postInput)
		{
			if (!string.IsNullOrEmpty(shortUri) && shortUri != "/")
			{
				return null;
			}

			var liveInstances = _devicesManager.GetSympholightInstances();

			// The local instance is left out; only other controllers are listed.
			var remoteInstances = new List<ILiveDevice>();
			for (var i = 0; i < liveInstances.Length; i++)
			{
				var liveInstance = liveInstances[i];
				if(!liveInstance.IsSelf)
				{
					remoteInstances.Add(liveInstance);
				}
			}

			// The template gets true for every request that is not a POST.
			var template = new SympholightInstancesModuleTemplate(context.Request.HttpMethod != HttpMethod.Post);
			
			for (var i = 0; i < remoteInstances.Count; i++)
			{
				// Instances without a device configuration are skipped and do not appear in the
				// list.
				if (remoteInstances[i].DeviceConfiguration != null)
				{
					var hardwareVersion = remoteInstances[i].DeviceConfiguration.GetPropertyValueOrDefault(ENet2DeviceConfigurationSympholight.HardwareBaseProperty, SympholightHardwareBase.Undefined);

					var systemStatus = remoteInstances[i].DeviceConfiguration.GetPropertyValueOrDefault(ENet2DeviceConfigurationSympholight.SystemStatusProperty, ENetSympholightSystemStatus.Failed);

					var name = remoteInstances[i].DeviceConfiguration.GetPropertyValueOrDefault(remoteInstances[i].DeviceConfiguration.NameProperty, null);
					if (string.IsNullOrEmpty(name))
					{
						name = "<Anonymous>";
					}

					// An instance that does not report a version is treated as 2.0.0, which also
					// makes its status green.
					var softwareVersion = remoteInstances[i].DeviceConfiguration.GetPropertyValueOrDefault(ENet2DeviceConfigurationSympholight.SoftwareVersionProperty, new VersionNo(2, 0, 0));
					var softwareVersionString = string.Format("{0}.{1} ({2})", softwareVersion.Major, softwareVersion.Minor, softwareVersion);

					var hardwareVersionString = GetEnumDescription(hardwareVersion);

					var ip = remoteInstances[i].DeviceConfiguration.GetPropertyValueOrDefault(ENet2DeviceConfigurationSympholight.IpAddressProperty, System.Net.IPAddress.Any).ToString();

					// Without a reported port, 8081 is shown.
					var port = remoteInstances[i].DeviceConfiguration.GetPropertyValueOrDefault(ENet2DeviceConfigurationSympholight.ConfigurationServerPortProperty, (ushort)8081).ToString();

					string temperature = null;
					var temperatureHasError = false;
					// Temperatures are read only when the status is Normal or Failed and the hardware
					// base has the temperature flag.
					if (systemStatus == ENetSympholightSystemStatus.Normal ||
						systemStatus == ENetSympholightSystemStatus.Failed)
					{
						if ((hardwareVersion & SympholightHardwareBase.UglyIsForTemperature) == SympholightHardwareBase.UglyIsForTemperature)
						{
							var coreTemperature = remoteInstances[i].DeviceConfiguration.GetPropertyValueOrDefault(ENet2DeviceConfigurationSympholight.CoreTemperatureProperty, null);
							var chassisTemperature = remoteInstances[i].DeviceConfiguration.GetPropertyValueOrDefault(ENet2DeviceConfigurationSympholight.ChassisTemperatureProperty, null);

							// Both readings must be present and in Celsius, otherwise no
							// temperature is shown.
							if (coreTemperature != null &&
								chassisTemperature != null &&
								coreTemperature.Unit == ENetUnit.Celsius &&
								chassisTemperature.Unit == ENetUnit.Celsius)
							{
								temperature = coreTemperature.GetTemperatureString(coreTemperature.Value) + " (Core), " + chassisTemperature.GetTemperatureString(chassisTemperature.Value) + " (Chassis)";
								// A range with equal minimum and maximum is not checked; otherwise
								// a value outside it marks an error.
								temperatureHasError = ((coreTemperature.MinValue != coreTemperature.MaxValue && (coreTemperature.Value < coreTemperature.MinValue || coreTemperature.Value > coreTemperature.MaxValue)) ||
													   (chassisTemperature.MinValue != chassisTemperature.MaxValue && (chassisTemperature.Value < chassisTemperature.MinValue || chassisTemperature.Value > chassisTemperature.MaxValue)));
							}
						}
					}

					var showName = remoteInstances[i].DeviceConfiguration.GetPropertyValueOrDefault(ENet2DeviceConfigurationSympholight.ShowNameProperty, null);
					if (string.IsNullOrEmpty(showName))
					{
						showName = "<empty>";
					}

					var saveDateVal = remoteInstances[i].DeviceConfiguration.GetPropertyValueOrDefault(ENet2DeviceConfigurationSympholight.ShowTimestampProperty, ShowFileManager.InvalidSaveDate);
					var saveDate = saveDateVal != ShowFileManager.InvalidSaveDate
						? saveDateVal.ToString("yyyy/MM/dd, HH:mm:ss", CultureInfo.InvariantCulture)
						: "unknown";

					var statusColor = GetStatusColor(remoteInstances[i], softwareVersion);

					template.InstanceInformation.Add(new SympholightInstancesModuleTemplate.InstanceInfo(name, softwareVersionString, hardwareVersionString, ip, port, temperature, temperatureHasError, showName, saveDate, statusColor));
				}
			}

			template.PushIndent("\t\t");
			var result = new WebUiInlineResult(Title, template.TransformText(), System.Net.HttpStatusCode.OK);
			return new[] { result };
		}

		/// <summary>
		/// Versions below 3.0.13132 and devices that are not ENet2 instances are always green; for
		/// others muted is gray, all controllers connected is green, none in the show is red,
		/// anything between is yellow.
		/// </summary>
		private string GetStatusColor(ILiveDevice liveDevice, IVersionNo version)
		{
			if (version.CompareTo(new VersionNo(3, 0, 13132)) < 0)
			{
				return "green";
			}

			var eNetDevice = liveDevice as ILiveENet2InterfaceSympholight;
			if (eNetDevice != null)
			{
				if (eNetDevice.IsMuted)
				{
					return "gray";
				}

				if (eNetDevice.ControllersInShow == eNetDevice.ConnectedControllers)
				{
					return "green";
				}

				if (eNetDevice.ControllersInShow == 0)
				{
					return "red";
				}

				return "yellow";
			}

			return "green";
		}

		/// <summary>
		/// Returns the enum's Description attribute text, or its name when there is none.
		/// </summary>
		private static string GetEnumDescription(System.Enum value)
		{
			var fi = value.GetType().GetField(value.ToString());
			if (fi == null)
			{
				return value.ToString();
			}
			var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
			return attributes.Length == 0 ? value.ToString() : attributes[0].Description;
		}
	}
}
