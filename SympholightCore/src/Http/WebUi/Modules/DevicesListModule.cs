/*
 * Renders the web UI page that lists every device interface known to the devices manager, and lets
 * a POST trigger a reset or firmware update on one of them. Handle first resolves a POST action by
 * matching the posted deviceId against each live device's identifier string, and captures the
 * chosen action as a delegate that is handed to the result instead of being run. It then builds
 * one DeviceInfo row per interface, deriving status colour, version, temperature, IP addresses and
 * update availability from the live device configuration, whose property set depends on the device
 * type. The rows are rendered through DevicesListModuleTemplate into a single inline result.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using Torverex.Base;
using Torverex.Devices;
using Torverex.Devices.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi.Templates;

namespace SympholightCore.Http.WebUi.Modules
{
	/// <summary>
	/// Provides a list of known exchange devices.
	/// </summary>
	internal sealed class DevicesListModule : IWebUiModule
	{
		/// <summary>
		/// Queried on every request; nothing from it is kept between calls.
		/// </summary>
		private readonly IDevicesManager _devicesManager;

		public DevicesListModule(IDevicesManager devicesManager)
		{
			_devicesManager = devicesManager;

			Title = "Devices";
			Uri = "devices";
		}

		public string Title { get; }

		public string Uri { get; }

		/// <summary>
		/// Handle reads actionId and deviceId from postInput on POST requests.
		/// </summary>
		public bool RequiresSharedPostInput => true;

		public IWebUiModuleResult[] Handle(HttpContext context, MenuEntry callingMenu, string shortUri,
			bool usesAuthentication, NameValueCollection postInput)
		{
			// Only the module root is served: an empty shortUri or "/" renders the list, and any
			// deeper sub-path yields null instead of a result.
			if (!string.IsNullOrEmpty(shortUri) && !shortUri.Equals("/"))
			{
				return null;
			}

			// Both the action lookup and the row building walk this same array.
			var devices = _devicesManager.GetInterfaces();

			string returnMessage = null;
			// The action is deferred rather than called inline, so the response is built before
			// the device is reset or starts updating.
			Action toExecuteAfterRender = null;

			if (context.Request.HttpMethod == HttpMethod.Post)
			{
				// Reset or firmware update request?
				bool doReset = postInput["actionId"] == "reset";
				bool doFirmwareUpdate = postInput["actionId"] == "firmwareUpdate";
				string deviceId = postInput["deviceId"];

				// Both a recognised actionId and a non-empty deviceId are needed; any other POST
				// falls through and just renders the list with no message.
				if ((doReset || doFirmwareUpdate) && !string.IsNullOrEmpty(deviceId))
				{
					for (int i = 0; i < devices.Length; i++)
					{
						ILiveDevice liveDevice = devices[i].LiveDevice;
						var mge = liveDevice as IManagedENetInterface;

						// Skips interfaces without a live device, live devices that are not
						// IManagedENetInterface, and those whose identifier differs from the
						// posted deviceId; string.Equals here is ordinal and case-sensitive.
						if (liveDevice == null || mge == null || !deviceId.Equals(liveDevice.GetIdentifierString()))
						{
							continue;
						}

						string name = devices[i].DisplayName;
						if (string.IsNullOrEmpty(name))
						{
							name = "<Anonymous>";
						}

						if (doReset)
						{
							// The delegate captures this iteration's mge; because the loop keeps
							// going, the last matching device's action and message are the ones
							// kept.
							toExecuteAfterRender = delegate { mge.ResetDevice(); };
							returnMessage = "A reset has been triggered on device " + name + ".";
							continue;
						}

						// Reached only for doFirmwareUpdate, since a reset request continues
						// before this point.
						toExecuteAfterRender = delegate { mge.UpdateFirmware(null, false, true); };
						returnMessage = "A firmware update has been triggered on device " + name + ".";
					}
				}
			}

			var module = new DevicesListModuleTemplate(returnMessage);
			for (int i = 0; i < devices.Length; i++)
			{
				ILiveDevice liveDevice = devices[i].LiveDevice;

				// Gray when offline, red when online but unavailable, lime when available and
				// IsShowElement, green when available otherwise; the runlevel checks below can
				// still override this to red or yellow.
				string deviceStateColor = "gray";
				if (devices[i].IsOnline)
				{
					if (devices[i].IsAvailable)
					{
						deviceStateColor = devices[i].IsShowElement ? "lime" : "green";
					}
					else
					{
						deviceStateColor = "red";
					}
				}

				string name = devices[i].DisplayName;
				if (string.IsNullOrEmpty(name))
				{
					name = "<Anonymous>";
				}

				string productKindString = devices[i].DeviceType.DisplayName;

				string softwareVersionString = null;
				string temperatureString = null;
				bool isTemperatureOutOfRange = false;
				ENetTemperature temperature = null;
				IPAddress deviceIpAddress = null;
				IPAddress connectedIpAddress = null;

				// Only devices with a live device and a configuration get version, temperature and
				// address details; the others keep nulls, which show as n/a and not connected
				// below.
				if (liveDevice?.DeviceConfiguration != null)
				{
					// Each device type exposes its values through its own configuration property
					// set; types not listed leave every detail empty.
					switch (liveDevice.DeviceType)
					{
						// ENet1 supplies only a version string and the device IP; the connected
						// address stays null, so it shows as not connected.
						case LiveDeviceType.ENet1:
							softwareVersionString = liveDevice.DeviceConfiguration.GetPropertyValueOrDefault(
								ENet1DeviceConfiguration.SoftwareVersionProperty, default(string));

							deviceIpAddress = liveDevice.DeviceConfiguration.GetPropertyValueOrDefault(
								ENet1DeviceConfiguration.IpAddressProperty, default(IPAddress));
							break;

						case LiveDeviceType.ENet2Legacy:
							IVersionNo version = liveDevice.DeviceConfiguration.GetPropertyValueOrDefault(
								ENet2DeviceConfigurationLegacy.SoftwareVersionProperty, VersionNo.Empty);

							// VersionNo.Empty serves as both default and marker, so an unset
							// version leaves the version string null rather than printing an empty
							// version.
							if (!version.Equals(VersionNo.Empty))
							{
								softwareVersionString = version.ToString();
							}

							temperature = liveDevice.DeviceConfiguration.GetPropertyValueOrDefault(
								ENet2DeviceConfigurationLegacy.TemperatureProperty, default(ENetTemperature));

							deviceIpAddress = liveDevice.DeviceConfiguration.GetPropertyValueOrDefault(
								ENet2DeviceConfigurationLegacy.IpAddressProperty, default(IPAddress));

							// The default is IPAddress.Broadcast, so a missing property shows as
							// n/a rather than not connected (see the broadcast check below).
							connectedIpAddress = liveDevice.DeviceConfiguration.GetPropertyValueOrDefault(
								ENet2DeviceConfigurationLegacy.ConnectedToIpAddressProperty, IPAddress.Broadcast);

							var runlevelLegacy = liveDevice.DeviceConfiguration.GetPropertyValueOrDefault(
								ENet2DeviceConfigurationLegacy.RunlevelProperty,
								ENetDeviceInfoButlerXtRunlevel.Application);

							// A legacy device in its bootloader overrides the colour computed
							// above to red, even when it was reported offline.
							if (runlevelLegacy == ENetDeviceInfoButlerXtRunlevel.Bootloader)
							{
								deviceStateColor = "red";
							}
							
							break;

						case LiveDeviceType.ENet2Sympl:
							IVersionNo versionSympl = liveDevice.DeviceConfiguration.GetPropertyValueOrDefault(
								ENet2DeviceConfigurationSympl.SoftwareVersionProperty, VersionNo.Empty);

							if (!versionSympl.Equals(VersionNo.Empty))
							{
								softwareVersionString = versionSympl.ToString();
							}

							temperature = liveDevice.DeviceConfiguration.GetPropertyValueOrDefault(
								ENet2DeviceConfigurationSympl.TemperatureProperty, default(ENetTemperature));

							deviceIpAddress = liveDevice.DeviceConfiguration.GetPropertyValueOrDefault(
								ENet2DeviceConfigurationSympl.IpAddressProperty, default(IPAddress));

							// Unlike the legacy case the default is null, so a missing value reads
							// as not connected.
							connectedIpAddress = liveDevice.DeviceConfiguration.GetPropertyValueOrDefault(
								ENet2DeviceConfigurationSympl.ConnectedToIpAddressProperty, default(IPAddress));

							var runlevelSympl = liveDevice.DeviceConfiguration.GetPropertyValueOrDefault(
								ENet2DeviceConfigurationSympl.RunlevelProperty, ECubeRunlevel.Application);

							// Error takes precedence over Bootloader: break leaves the switch with
							// red, skipping the yellow check.
							if (runlevelSympl == ECubeRunlevel.Error)
							{
								deviceStateColor = "red";
								break;
							}

							if (runlevelSympl == ECubeRunlevel.Bootloader)
							{
								deviceStateColor = "yellow";
							}

							break;
					}
				}

				// Temperature is shown only when its unit is centigrade; any other unit or a null
				// temperature leaves the string null and the flag false.
				if (temperature?.Unit == ENetUnit.Centigrade)
				{
					temperatureString = temperature.GetTemperatureString(temperature.Value);
					// Equal min and max count as no range, so nothing is flagged; e.g. min 0, max
					// 70, value 75 is flagged, while min 0, max 0 never is.
					isTemperatureOutOfRange = temperature.MinValue != temperature.MaxValue &&
						((temperature.Value < temperature.MinValue) || (temperature.Value > temperature.MaxValue));
				}

				string deviceIpAddressString = deviceIpAddress?.ToString() ?? "n/a";

				// Three outcomes: null gives "not connected", broadcast gives "n/a", any other
				// address its text form.
				string connectedIpAddressString = connectedIpAddress != null ?
					(!Equals(connectedIpAddress, IPAddress.Broadcast) ? connectedIpAddress.ToString() : "n/a") :
					"not connected";

				var updateableDevice = liveDevice as IManagedENetInterface;
				bool forcedUpdate = false;
				// Devices that are not IManagedENetInterface always report no update and
				// forcedUpdate stays false; the second out value is discarded.
				bool isUpdateAvailable = updateableDevice != null &&
					updateableDevice.IsFirmwareUpdateAvailable(out forcedUpdate, out _);

				// Null when there is no live device; this identifier string is what a POST must
				// send back as deviceId to match in the loop above.
				string deviceId = liveDevice?.GetIdentifierString();

				module.DeviceInformation.Add(new DevicesListModuleTemplate.DeviceInfo(
					deviceStateColor, name, productKindString, softwareVersionString, temperatureString,
					isTemperatureOutOfRange, deviceIpAddressString, connectedIpAddressString, isUpdateAvailable,
					forcedUpdate, deviceId, devices[i].IsShowElement));
			}

			module.PushIndent("\t\t");

			var result = new WebUiInlineResult(Title, module.TransformText(), HttpStatusCode.OK, toExecuteAfterRender); // execute after render

			return new IWebUiModuleResult[] { result };
		}
	}
}
