/*
 * Sends DMX data to a multi-port remote device over an ENet1 command socket, scheduling one frame
 * per port at staggered times. A 512-byte default buffer per port, filled by SetDefaultDmxData,
 * stands in when a port's mapped data is missing. ScheduleUpdate throttles by outputTime, maps
 * output ports to input rows and gives the socket reference back on every path after taking it.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Interfaces.Topology;

namespace Torverex.Devices
{
	internal sealed class RemoteDeviceENetworkV2Sympl : RemoteDeviceENetwork1
	{
		private static long s_DmxPacketsSent;
		private static long s_DmxNotChanged;
		private static long s_DmxBusy;
		private static long s_DmxBacklog;
		private static long s_DmxExcess;
		private static long s_ActuallySent;

		/// <summary>
		/// One 512-byte default buffer per port, sized from NumPorts at construction.
		/// </summary>
		private readonly byte[][] m_DmxData;
		private readonly TimeoutReference<RemoteENet1Device> m_CommandSocketReference;
		private long m_LastSent;
		private readonly RdmUniqueId m_UniqueId;
		
		public RemoteDeviceENetworkV2Sympl(ISystemDevice device, ILiveDeviceENetwork1 liveDevice, SympholightRdmManager rdmManager)
			: base(device, liveDevice, rdmManager)
		{
			m_CommandSocketReference = new TimeoutReference<RemoteENet1Device>(liveDevice);

			m_UniqueId = new RdmUniqueId((ushort)17722);

			m_DmxData = new byte[NumPorts][];

			for (int i = 0; i < m_DmxData.Length; ++i)
			{
				m_DmxData[i] = new byte[512];
			}
		}

		protected override void OnDispose()
		{
			m_CommandSocketReference.Dispose();
		}
		
		public override RdmUniqueId UniqueId
		{
			get { return m_UniqueId; }
		}

		public override void SetDefaultDmxData(byte[][] dmxData)
		{
			if (dmxData == null)
			{
				return;
			}
			
			// Copies only the overlap: extra source rows or bytes are ignored, and a null or short
			// row leaves the rest of that buffer unchanged.
			for (int i = 0, lim = Math.Min(dmxData.Length, m_DmxData.Length); i < lim; ++i)
			{
				if (dmxData[i] != null)
				{
					Buffer.BlockCopy(dmxData[i], 0, m_DmxData[i], 0, Math.Min(dmxData[i].Length, m_DmxData[i].Length));
				}
			}
		}

		public override bool ScheduleUpdate(byte[][] dmxData, byte[] startBytes, long outputTime, uint frameId, int[] portMapping)
		{
			// An update less than 28571 after the last accepted one is dropped but still reported
			// as success.
			if (outputTime - m_LastSent < 28571)
			{
				return true;
			}

			// Recorded before the mapping and connection checks, so a failed call still counts for
			// throttling.
			m_LastSent = outputTime;

			int length = NumPorts;

			// portMapping needs one entry per port; entry i names the dmxData row for port i.
			if (portMapping.Length != (int)length)
			{
				return false;
			}

			RemoteENet1Device remote = m_CommandSocketReference.Value;

			if (remote != null)
			{
				try
				{
					if (remote.IsConnected)
					{
						// Example with 4 ports: the first frame is at outputTime - 15500 and each
						// next one 3500 later, so the last is at outputTime - 5000.
						long time = outputTime - 4500 - 500 - 3500 * (length - 1);

						for (int i = 0; i < length; ++i)
						{
							byte[] levels = null;
							int mapped = portMapping[i];

							if (mapped >= 0 && mapped < dmxData.Length)
							{
								levels = dmxData[mapped];
							}
							
							if (levels == null)
							{
								levels = m_DmxData[i];
							}

							// An out-of-range mapping gets start byte 0.
							byte startByte = mapped >= 0 && mapped < startBytes.Length
								? startBytes[mapped]
								: (byte)0;

							// frameId is cut to its low byte: 0x1234 becomes 0x34.
							remote.ScheduleDmx(i, startByte, levels, time - 1000, time, unchecked((byte)(frameId)));
							time += 3500;
						}
						
						return true;
					}
				}
				finally
				{
					// Runs on every path once a non-null remote was obtained, including when it is
					// not connected.
					m_CommandSocketReference.Return();
				}
			}

			// Reached when there is no remote or it is not connected.
			return false;
		}

		public override void ApplyProperties(EKeyValuePropertyBag properties)
		{
		}

		public override void UpdateFromBusInterface(IAttributeAccessorBase attribute)
		{
		}
	}
}
