/*
 * Plain data holder for a local device's identity, network settings, versions, temperatures,
 * status, show and clock settings. It has no behaviour; callers fill and read the fields directly.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using Torverex.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Protocol;
namespace Torverex.Devices.DeviceManagement
{
	internal class LocalDeviceConfigurationObject
	{
		internal string DeviceNameUnicode;
		internal IPAddress IpAddress;
		internal IPAddress SubnetMask;
		internal PhysicalAddress MacAddress;
		internal IVersionNo VersionSoftware, VersionHardware;
		internal SympholightHardwareBase HardwareBase;
		internal ENetTemperature CoreTemperature;
		internal ENetTemperature ChassisTemperature;
		internal ENetSympholightSystemStatus SystemStatus;
		internal Guid InstanceId;
		internal ushort WebserverPort;
		internal string ShowName;
		internal DateTime ShowTimestamp;
		internal int EngineFps;
		/// <summary>
		/// The only field with an explicit initializer; false is also its default value.
		/// </summary>
		internal bool AutoRestoreShow = false;
		internal bool AutomaticNodeReplacementMode;
		internal short MaximumLogFileAge;
		internal TimeZoneInfo TimeZoneInfo;
		internal DateTime DateTime;
		/// <summary>
		/// Each of the two network ports has its own configuration, IP address, subnet mask and
		/// gateway, kept apart from IpAddress and SubnetMask above.
		/// </summary>
		internal NetworkPortConfiguration NetworkPort1Configuration;
		internal IPAddress NetworkPort1IpAddress;
		internal IPAddress NetworkPort1SubnetMask;
		internal IPAddress NetworkPort1Gateway;
		internal NetworkPortConfiguration NetworkPort2Configuration;
		internal IPAddress NetworkPort2IpAddress;
		internal IPAddress NetworkPort2SubnetMask;
		internal IPAddress NetworkPort2Gateway;
		internal uint PerformanceIndex;
	}
}
