using System.Net.NetworkInformation;

namespace StreamingAcnBridge
{
	/// <summary>
	/// Holds the name and MAC address of the network adapter a Streaming ACN port runs on, with
	/// the timestamp of the last sync message sent on it.
	/// </summary>
	internal sealed class DeviceInfo
	{
		public readonly PhysicalAddress MacAddress;
		public readonly string Name;
		public long LastSyncTimestamp;

		public DeviceInfo(string name, PhysicalAddress macAddress)
		{
			Name = name;
			MacAddress = macAddress;
		}
	}
}
