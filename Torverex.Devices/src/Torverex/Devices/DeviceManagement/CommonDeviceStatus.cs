/*
 * Holds one snapshot of a device's reported status as plain mutable fields: identity, addresses,
 * versions, sensor readings, system time, and IPv4 and IPv6 network settings. It has no behaviour.
 * Whoever creates it fills the fields, and readers must allow for any field left at its default of
 * null, zero or false.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using Torverex.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Protocol;


namespace Torverex.Devices.DeviceManagement
{
	internal sealed class CommonDeviceStatus
	{
		internal string                              Name;
		internal IPAddress                           IPAddress;
		internal IPAddress                           SubnetMask;
		internal PhysicalAddress                     MacAddress;
		internal IVersionNo                          HardwareVersionNo;
		internal IVersionNo                          RuntimeVersionNo;
		internal SympholightHardwareBase             HardwareBase;
		internal ENetTemperature                     Temperature;
		/// <summary>
		/// Humidity shares the ENetTemperature type with Temperature.
		/// </summary>
		internal ENetTemperature                     Humidity;
		internal ENetSympholightSystemStatus         SystemStatus;
		internal Guid                                UniqueId;
		internal UInt16                              GpioValues;
		internal String                              PrimaryFirmwareVersion;
		internal DateTime                            SystemTime;
		internal Int32                               SystemTimerTicksPerSecond;
		internal bool                                RuntimeCrcError;
		internal bool                                BootloaderCrcError;
		internal Int16                               SyncronizationAge;
		internal TimeZoneInfo                        Timezone;
		internal DateTime                            PulseTime;
		/// <summary>
		/// NetworkConfigurationV4 is grouped with the DefaultGateway, PrimaryDns and SecondaryDns
		/// fields after it. The Ipv6-prefixed fields pair with NetworkConfigurationV6 in the same
		/// way.
		/// </summary>
		internal NetworkPortConfiguration            NetworkConfigurationV4;
		internal IPAddress                           DefaultGateway;
		internal IPAddress                           PrimaryDns;
		internal IPAddress                           SecondaryDns;
		internal NetworkPortConfiguration            NetworkConfigurationV6;
		internal IPAddress                           Ipv6DefaultGateway;
		internal IPAddress                           Ipv6PrimaryDns;
		internal IPAddress                           Ipv6SecondaryDns;
		internal uint                                PropertyTag;
	}
}
