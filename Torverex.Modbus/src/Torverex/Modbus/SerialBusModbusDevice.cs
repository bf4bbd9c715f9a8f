using Torverex.Modbus;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices;

namespace Torverex.Modbus
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Device reached over a serial bus with RTU framing. BusId is the byte expected as the first
	/// byte of each reply.
	/// </summary>
	internal sealed class SerialBusModbusDevice : ModbusDeviceBase, ISerialModbusDevice
	{
		/// <summary>
		/// The GUID of the bus group to which this device is allocated
		/// </summary>
		private Guid serialBusId;

		public EventHandler<ValueChangedEventArgs<Guid>> SerialBusIdChanged;

		/// <summary>
		/// The bus identifier of this modbus device.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] 
		private Byte busId;
		
		public SerialBusModbusDevice(Guid id, IDeviceConfig deviceConfig, Byte busId, String address) : base(id, deviceConfig, ModbusProtocolType.ModbusRtu, address)
		{
			BusId = busId;
			serialBusId = Guid.Empty;
		}

		protected override void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				SerialBusGroup = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// The 1-byte hexadecimal bus address of this modbus device.
		/// </summary>
		public Byte BusId
		{
			get => busId;
			set => busId = value;
		}

		public Guid SerialBusId
		{
			get => serialBusId;
			set
			{
				if (serialBusId == value)
				{
					return;
				}

				Guid oldValue = serialBusId;
				serialBusId = value;
				// The event carries both ids so that the groups can detach the device from the old
				// bus.
				SerialBusIdChanged?.Invoke(this, new ValueChangedEventArgs<Guid>(oldValue, serialBusId));
			}
		}

		public SerialBusGroup SerialBusGroup { get; set; }

		protected override void HandleIncomingData(Byte[] resp)
		{
			HandleResponse(ExtractData(resp));
		}

		/// <summary>
		/// Frames the request for the bus: the bus address goes first and the CRC last, e.g. PDU
		/// [03 00 10 00 02] with BusId 5 becomes [05 03 00 10 00 02 CRC CRC].
		/// </summary>
		protected override void HandleOutgoingData(Byte[] data)
		{
			List<Byte> query = new List<Byte>(data);
			query.Insert(0, BusId);
			SendDataFrame(AppendCrc(query.ToArray()));
		}

		private static Byte[] AppendCrc(Byte[] query)
		{
			// Queries shorter than 2 bytes yield an empty array rather than a framed message.
			if (query == null || query.Length < 2)
			{
				return new Byte[0];
			}

			UInt16 crc = Crc16.Compute(query, -1);

			// The checksum is appended high byte first, after the query bytes.
			List<Byte> l = new List<Byte>(query)
			{ (Byte)((crc >> 8) & 0xFF), (Byte)(crc& 0xFF) };
			return l.ToArray();
		}

		/// <summary>
		/// Extract the data portion from the response by parsing it.
		/// </summary>
		private Byte[] ExtractData(Byte[] response)
		{
			// A reply is rejected if it has fewer than 4 bytes, comes from another bus address or
			// fails the checksum. Each case yields an empty array.
			if (response == null || response.Length < 4)
			{
				return new Byte[0];
			}

			if (response[0] != BusId)
			{
				return new Byte[0];
			}

			if (!Crc16.Check(response))
			{
				return new Byte[0];
			}
			
			return Crc16.ExtractData(response);
		}
	}
}
