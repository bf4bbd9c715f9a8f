using A;
using Torverex.Modbus;
using Torverex.Modbus.Configs;

namespace Torverex.Modbus
{
	using System;
	using System.Net;
	
	/// <summary>
	/// Device reached over TCP. Requests leave as the plain PDU, without bus address and CRC, and
	/// answers come back as the plain PDU (ModbusTcpConnection adds and removes the MBAP header).
	/// </summary>
	internal sealed class ModbusTcpDevice : ModbusDeviceBase, Torverex.Modbus.Devices.ITcpModbusDevice
	{
		/// <summary>
		/// The IP address of the modbus device.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] 
		private readonly IPAddress ipAddress;

		/// <summary>
		/// The port number of this modbus device
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] 
		private readonly UInt32 portNo;

		/// <summary>
		/// Initializes a new instance of the <see cref="ModbusTcpDevice" /> class.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="config">The configuration.</param>
		/// <param name="ipAddress">The IP address.</param>
		/// <param name="port">The port.</param>
		public ModbusTcpDevice(Guid id, IDeviceConfig config, IPAddress ipAddress, UInt32 port)
			: base(id, config, ModbusProtocolType.ModbusTcp, XUD.K(200))
		{
			// The address and port are kept as given and are not validated.
			this.ipAddress = ipAddress;
			portNo = port;
		}

		/// <summary>
		/// Gets the ip address.
		/// </summary>
		/// <value>The ip address.</value>
		public IPAddress IpAddress => ipAddress;

		/// <summary>
		/// Gets the port no.
		/// </summary>
		/// <value>The port no.</value>
		public UInt32 PortNo => portNo;

		/// <summary>
		/// Sends the request PDU unchanged.
		/// </summary>
		/// <param name="data">The data.</param>
		protected override void HandleOutgoingData(Byte[] data)
		{
			SendDataFrame(data);
		}

		/// <summary>
		/// Processes the response PDU.
		/// </summary>
		/// <param name="resp">The resp.</param>
		protected override void HandleIncomingData(Byte[] resp)
		{
			HandleResponse(resp);
		}
	}
}
