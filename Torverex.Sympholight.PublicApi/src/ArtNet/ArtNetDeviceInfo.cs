using System.Collections.Generic;
using System.Net;

namespace Torverex.Sympholight.PublicApi.ArtNet
{
	/// <summary>
	/// ArtNet device information.
	/// </summary>
	public class ArtNetDeviceInfo
	{
		/// <summary>
		/// Values are read from the live device on each access, so serialization reflects its state
		/// at that moment.
		/// </summary>
		private readonly Torverex.Model.Dmx.ArtNet.ArtNetDevice _device;

		/// <summary>
		/// Initializes a new instance of the <see cref="ArtNetDeviceInfo"/> class.
		/// </summary>
		/// <param name="device">ArtNet device instance.</param>
		public ArtNetDeviceInfo(Torverex.Model.Dmx.ArtNet.ArtNetDevice device)
		{
			_device = device;
		}

		/// <summary>
		/// Gets the IP address of the device.
		/// </summary>
		public string UnicastIp => new IPAddress(_device.UnicastIp).ToString();

		/// <summary>
		/// Gets the firmware version of the device.
		/// </summary>
		public string FirmwareVersion => $"{_device.FirmwareVersion >> 8}.{(byte)(_device.FirmwareVersion)}";

		/// <summary>
		/// Gets the OEM type of the device.
		/// </summary>
		public ushort OemCode => _device.OemCode;

		/// <summary>
		/// Gets the short name of the device.
		/// </summary>
		public string ShortName => _device.ShortName;

		/// <summary>
		/// Gets the long name of the device.
		/// </summary>
		public string LongName => _device.LongName;

		/// <summary>
		/// Collection of input ports with the associated universes.
		/// </summary>
		public IReadOnlyCollection<ushort> InputPortUniverses => _device.InputPortUniverses;

		/// <summary>
		/// Collection of output ports with the associated universes.
		/// </summary>
		public IReadOnlyCollection<ushort> OutputPortUniverses => _device.OutputPortUniverses;
	}
}
