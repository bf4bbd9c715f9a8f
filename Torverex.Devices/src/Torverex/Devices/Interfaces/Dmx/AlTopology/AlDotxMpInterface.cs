using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Base.Threading;
using Torverex.Base.Utils;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Dmx;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Exceptions;
using Torverex.Devices.Interfaces.Dmx.Management;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Rdm.Structs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Configuration.Accessors;

namespace Torverex.Devices.Interfaces.Dmx.AlTopology
{
	/// <summary>
	/// Implementation to give us control over a ALDotxMp Interface.
	/// </summary>
	sealed class AlDotxMpInterface : DmxInterface
	{
		/// <summary>
		/// Lead time before the output time at which messages are sent.
		/// </summary>
		private const long MinRetransmissionTimestamp = 500;

		/// <summary>
		/// Interval between two consecutive timed messages.
		/// </summary>
		private const long TransmissionIntervalTimestamp = 1500;

		/// <summary>
		/// Duration of one DMX frame.
		/// </summary>
		private const long DmxFramePeriodTimestamp = 16666;

		/// <summary>
		/// Minimum time between two frames for ports that are not small ePix ports.
		/// </summary>
		private const long MinFrameIntervalTimestamp = 28571;

		/// <summary>
		/// Window in which a sync message is still valid.
		/// </summary>
		private const long SyncWindowTimestamp = 1000;

		/// <summary>
		/// Maximum number of bytes in one DMX data fragment.
		/// </summary>
		private const int MaxFragmentLength = 1337;

		/// <summary>
		/// Minimum license level for received DMX data to be forwarded.
		/// </summary>
		private const int MinDmxInputLicenseLevel = 17;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="device">Modeled node.</param>
		/// <param name="liveInterface">Live interface.</param>
		/// <param name="rdm">RDM manager to use for RDM requests.</param>
		public AlDotxMpInterface(ISystemDevice device, LiveENet2InterfaceSympl liveInterface, SympholightRdmManager rdm)
			: base(device, liveInterface, rdm)
		{
			// The check must come first because the live interface is used below for the swap
			// helper, the hardware type and event subscriptions.
			if (liveInterface == null)
			{ throw new ArgumentNullException("liveInterface"); }

			// Initialize some members.

			m_defaultDmxData = new byte[NumPorts][];
			// Each port starts with 2048 zero bytes, so a port with no mapped data always has a
			// default frame to send, even before SetDefaultDmxData is called.
			for (int i = 0; i < m_defaultDmxData.Length; ++i)
			{ m_defaultDmxData[i] = new byte[2048]; }

			m_deviceProxyHelper = new SwapHelper(liveInterface);
			m_liveInterface = liveInterface;

			// Set the unique id for this node.

			m_uniqueId = new RdmUniqueId((ushort)17722);

			// Only these hardware types can carry ePix streams. Per port, IsEpixPort must also
			// agree before a port is treated as ePix.
			m_isEpixType = liveInterface.HardwareType == SymplHardwareType.DmxEpix
				|| liveInterface.HardwareType == SymplHardwareType.DotXlq
				|| liveInterface.HardwareType == SymplHardwareType.DmxEpixPro
				|| liveInterface.HardwareType == SymplHardwareType.Bridge
				|| liveInterface.HardwareType == SymplHardwareType.AlDotSp
				|| liveInterface.HardwareType == SymplHardwareType.AlDotMp
				|| liveInterface.HardwareType == SymplHardwareType.AlDotXsSp
				|| liveInterface.HardwareType == SymplHardwareType.AlDotXsMp;

			#region Setup property modeling changes, packet received, and connection callbacks

			// Set up modeling changes.
			device.Model.AttributeChanged += Model_AttributeChanged;

			// Set up packet received.
			liveInterface.MessageReceived += Packet_Received;
			liveInterface.IsConnectedChanged += LiveInterface_IsConnectedChanged;

			// A run level change is handled as a connection change, so entering the application
			// run level re-sends images and port setup.
			m_deviceProxyHelper.RunLevelChanged += m_torverexDeviceInterfaceInvalidator_RunLevelChanged;
			#endregion

			// Initial device configuration.

			m_devInterfaceMasterBusInterfaces = device.GetInterfaces(DmxMasterBusInterface.Type);
			// Directions and receive lengths are indexed like the master bus interfaces. They must
			// exist before the initial BusInterface_AttributeChanged calls below, which write into
			// them.
			m_dmxDirections = new DmxDirection[m_devInterfaceMasterBusInterfaces.Count];
			m_dmxReceiveLengths = new int[m_devInterfaceMasterBusInterfaces.Count];

			#region Set up an initial send of alpha data etc.

			// This reads the current direction and receive length of every port. If the node is
			// already connected, it also sends the input setup at once.
			for (var i = 0; i < m_devInterfaceMasterBusInterfaces.Count; ++i)
			{ BusInterface_AttributeChanged(m_devInterfaceMasterBusInterfaces[i]); }

			#endregion

			// The level is cached before subscribing. Packet_Received compares this cached value,
			// not the service, on every message.
			m_currentLicenseLevel = m_protectionService.LicenseLevel;
			// Register on to respond to license level change events
			m_protectionService.CurrentLicenseLevelChanged += CurrentLicenseLevelChanged;
		}

		/// <summary>
		/// Frame id of the last frame whose output was skipped.
		/// </summary>
		private static uint s_lastSkippedFrameId = uint.MaxValue;

		/// <summary>
		/// Class specific protection service.
		/// </summary>
		private readonly IProtectionService m_protectionService = IoC.Get<IProtectionService>();

		/// <summary>
		/// Current license level.
		/// </summary>
		private LicenseLevel m_currentLicenseLevel;

		/// <summary>
		/// Our helper class that makes communication with the device resilient.
		/// </summary>
		private readonly SwapHelper m_deviceProxyHelper;

		/// <summary>
		/// Whether or not the DMX direction of the ports still has to be sent.
		/// </summary>
		private bool m_portDirectionPending;

		/// <summary>
		/// Whether or not the next frame should be saved as an offline image.
		/// </summary>
		private bool m_saveStaticPatternPending;

		/// <summary>
		/// Whether or not the next frame should be saved as a dynamic offline image.
		/// </summary>
		private bool m_saveDynamicPatternPending;

		/// <summary>
		/// True if the node is an ePix node.
		/// </summary>
		private readonly bool m_isEpixType;

		/// <summary>
		/// DMX master bus interfaces of the device.
		/// </summary>
		private readonly ReadOnlyCollection<BusInterface> m_devInterfaceMasterBusInterfaces;

		/// <summary>
		/// Current DMX direction for each port.
		/// </summary>
		private readonly DmxDirection[] m_dmxDirections;

		/// <summary>
		/// Current DMX recieve length for each port.
		/// </summary>
		private readonly int[] m_dmxReceiveLengths;

		/// <summary>
		/// Default DMX data for each port.
		/// </summary>
		private readonly byte[][] m_defaultDmxData;

		/// <summary>
		/// Whether or not each port has another image saved in flash.
		/// </summary>
		private bool[] m_hasOfflineImage1;

		/// <summary>
		/// Whether or not each port has another image saved in flash.
		/// </summary>
		private bool[] m_hasOfflineImage2;

		/// <summary>
		/// Checksums of the image currently saved to flash for each port.
		/// </summary>
		private uint[] m_imageCrc1;

		/// <summary>
		/// Checksums of the image currently saved to flash for each port.
		/// </summary>
		private uint[] m_imageCrc2;

		/// <summary>
		/// Images saved to flash for each port.
		/// </summary>
		private byte[][] m_imageData1;

		/// <summary>
		/// Images saved to flash for each port.
		/// </summary>
		private byte[][] m_imageData2;

		/// <summary>
		/// Time last frame was sent.
		/// </summary>
		private long m_lastPreArxTime;

		/// <summary>
		/// Live interface protected.
		/// </summary>
		private readonly LiveENet2InterfaceSympl m_liveInterface;

		/// <summary>
		/// Unique id.
		/// </summary>
		private readonly RdmUniqueId m_uniqueId;

		/// <summary>
		/// Unique ID of the device that the DMX interface represents.
		/// </summary>
		public override RdmUniqueId UniqueId
		{
			get { return m_uniqueId; }
		}

		/// <summary>
		/// Release resources.
		/// </summary>
		protected override void DisposeOverride()
		{
			// Handlers are removed in the reverse of how they were added, before the helper is
			// disposed, so no event reaches a disposed helper.
			m_deviceProxyHelper.RunLevelChanged -= m_torverexDeviceInterfaceInvalidator_RunLevelChanged;

			m_protectionService.CurrentLicenseLevelChanged -= CurrentLicenseLevelChanged;

			// Unhook from the live interface.
			var live_interface = LiveInterface as LiveENet2InterfaceSympl;
			if (live_interface != null)
			{
				live_interface.MessageReceived -= Packet_Received;
				live_interface.IsConnectedChanged -= LiveInterface_IsConnectedChanged;
			}

			// Unhook from the device.
			Device.Model.AttributeChanged -= Model_AttributeChanged;

			// Clean up the proxy helper.
			m_deviceProxyHelper.Dispose();
		}

		/// <summary>
		/// Sets data starting at the beginning of the buffer passed in.
		/// You may retain a reference to the buffers and modify them in place.
		/// </summary>
		/// <param name="dmxData">4096 * NumPorts buffer of DMX data to update now or to send</param>
		public override void SetDefaultDmxData(byte[][] dmxData)
		{
			// A null set is ignored and the current defaults stay.
			if (dmxData == null)
			{ return; }

			// Extra source ports are ignored, and so are null entries. Data is copied, not
			// referenced, and truncated to the 2048-byte default buffer.
			int count = Math.Min(dmxData.Length, m_defaultDmxData.Length);
			for (int i = 0; i < count; ++i)
			{
				if (dmxData[i] == null)
				{ continue; }

				Buffer.BlockCopy(
					 dmxData[i], 0,
					 m_defaultDmxData[i], 0,
					 Math.Min(dmxData[i].Length, m_defaultDmxData[i].Length)
				);
			}
		}

		/// <summary>
		/// Sets up the device to start an update.  This goes immediately to the network.
		/// The implementation should not retain a reference to the dmxData array and
		/// might reuse it after the callback.
		/// If this returns false, then the derived class should handle refreshing the states,
		/// but not updating the DMX data.
		/// </summary>
		/// <param name="dmxData">The data to send to the device.</param>
		/// <param name="startBytes">The start bytes for each port.</param>
		/// <param name="outputTime">The time we expect this data to be delivered.</param>
		/// <param name="frameId">The frame id of the DMX data.</param>
		/// <param name="portMapping">Mapping of port indices within the DMX Interface
		/// to indicies within the dmxData param.</param>
		/// <returns>False if a packet needs to be sent now outside of the optimization.</returns>
		public override bool ScheduleUpdate(byte[][] dmxData, byte[] startBytes, long outputTime, uint frameId, int[] portMapping)
		{
			int num_ports = NumPorts;
			// A mapping of the wrong size makes the caller handle the update itself; nothing is
			// sent and no pending screenshot is consumed.
			if (portMapping.Length != num_ports)
			{ return false; }

			// Check if we're saving an offline image.  If we are, send out the screen capture event.
			if (m_saveStaticPatternPending == true)
			{
				// The flag is cleared before the event fires, so only one frame is captured per
				// request.
				m_saveStaticPatternPending = false;

				// Unmapped or null ports leave a null string and a checksum of 0 in the event
				// arguments.
				string[] portData = new string[num_ports];
				int[] portCrc = new int[num_ports];
				for (int i = 0; i < num_ports; ++i)
				{
					byte[] data = null;
					int port = portMapping[i];
					if (port >= 0 && port < dmxData.Length)
					{ data = dmxData[port]; }

					if (data != null)
					{
						portData[i] = Convert.ToBase64String(data);
						portCrc[i] = (int)Crc32.Compute(data);
					}
				}

				// Image index 0 marks the static capture; the dynamic capture below uses 1.
				TakeScreenshotReadyPending?.Invoke(this, new DmxOfflineDataPreparedEventArgs(0, portData, portCrc));
			}

			// Check if we're saving a dynamic offline image.  If we are, send out the screen capture event.
			if (m_saveDynamicPatternPending == true)
			{
				m_saveDynamicPatternPending = false;

				string[] portData = new string[num_ports];
				int[] portCrc = new int[num_ports];
				for (int i = 0; i < num_ports; ++i)
				{
					byte[] data = null;
					int port = portMapping[i];
					if (port >= 0 && port < dmxData.Length)
					{ data = dmxData[port]; }

					if (data != null)
					{
						portData[i] = Convert.ToBase64String(data);
						portCrc[i] = (int)Crc32.Compute(data);
					}
				}

				TakeScreenshotReadyPending?.Invoke(this, new DmxOfflineDataPreparedEventArgs(1, portData, portCrc));
			}

			// Don't try to do any live output if we've got nothing connected.
			EnetDeviceInterfaceState device_state = m_deviceProxyHelper.GetInterfaceState(out RemoteENet2DeviceSympl v2_device, true);
			var messages = new List<ENetDmxDataMessage>();

			// The device is only used while Connected. The finally block releases it even if
			// building or queueing a message throws.
			if (device_state == EnetDeviceInterfaceState.Connected)
			{
				try
				{
					// Every port is compared against the previous frame's send time.
					// m_lastPreArxTime changes inside the loop, but last_time does not, so one
					// sent port does not block the other ports of the same frame.
					long last_time = m_lastPreArxTime;
					ENetDmxDataMessage pending_message = null;

					for (int port = 0; port < num_ports; ++port)
					{
						// Ports with a direction other than Output are skipped. Ports beyond the
						// direction array are treated as output.
						if (m_dmxDirections.Length > port && m_dmxDirections[port] != DmxDirection.Output)
						{ continue; }

						byte[] data = null;
						int mapped_port = portMapping[port];
						if (mapped_port >= 0 && mapped_port < dmxData.Length)
						{ data = dmxData[mapped_port]; }

						if (data == null)
						{ data = m_defaultDmxData[port]; }

						// A negative mapping still sends default data. Cast to ushort, -1 becomes
						// universe 65535.
						ushort universe = (ushort)mapped_port;
						bool is_epix = m_isEpixType && IsEpixPort(port);
						int length = data.Length;

						// Large frames are only sent at a limited rate.
						if (is_epix == false || length > 1024)
						{
							// Rate limit for large or non-ePix frames. They are dropped when less
							// than 28571 ticks have passed since the last sent frame. For example,
							// frames 16666 apart send only every second frame. The skipped id also
							// makes FinalizeUpdates send no sync.
							if (outputTime - last_time < MinFrameIntervalTimestamp)
							{
								s_lastSkippedFrameId = frameId;
								continue;
							}
						}

						m_lastPreArxTime = outputTime;

						// Non-ePix ports carry at most 512 slots; longer buffers are cut.
						if (is_epix == false && data.Length > 512)
						{ length = 512; }

						// Each frame carries one header byte, or two for ePix. The start byte goes
						// into the first of them.
						int header_length = is_epix ? 2 : 1;
						byte start_byte = mapped_port >= 0 && mapped_port < startBytes.Length ? startBytes[mapped_port] : (byte)0;

						ENetDmxFrameHeader header = new ENetDmxFrameHeader();
						header.Magic = 2019840325u;
						header.StreamType = is_epix ? DmxStreamType.Epix : DmxStreamType.Dmx;
						header.FrameId = frameId;
						header.Universe = universe;
						header.PortIndex = (ushort)port;
						header.Reserved1 = 0u;
						header.Reserved2 = 0u;

						// A full DMX frame fits here: 512 + 1 = 513 < 515. An ePix frame of 1024 +
						// 2 = 1026 goes to fragmentation.
						if (length + header_length < 515)
						{
							// Small frames are packed two per message.
							if (pending_message == null)
							{
								pending_message = ENet2MessageCreator.CreateDmxData();
								pending_message.FrameCount = 1;
								pending_message.FirstHeader = header;
								pending_message.FirstHeader.Length = (ushort)(length + header_length);
								pending_message.FirstHeader.FragmentIndex = 0;
								pending_message.FirstHeader.FragmentCount = 1;
								pending_message.FirstHeader.Offset = 0u;
								pending_message.FirstData = data;
								pending_message.FirstStartByte = start_byte;
								pending_message.FirstHeaderLength = header_length;
							}
							else
							{
								// A second small frame completes the pair and flushes the message.
								// An odd one left over is added after the loop.
								pending_message.FrameCount = 2;
								pending_message.SecondHeader = header;
								pending_message.SecondHeader.Length = (ushort)(length + header_length);
								pending_message.SecondHeader.FragmentIndex = 0;
								pending_message.SecondHeader.FragmentCount = 1;
								pending_message.SecondHeader.Offset = 0u;
								pending_message.SecondData = data;
								pending_message.SecondStartByte = start_byte;
								pending_message.SecondHeaderLength = header_length;
								messages.Add(pending_message);
								pending_message = null;
							}
						}
						else
						{
							// Large frames are split into fragments.
							int remaining = length + header_length;
							byte fragment_index = 0;
							// Example: an ePix buffer of 2048 bytes gives remaining 2050. That
							// makes (2050 + 1336) / 1337 = 2 fragments, of 1337 and 713 bytes, at
							// offsets 0 and 1337.
							byte fragment_count = (byte)((remaining + MaxFragmentLength - 1) / MaxFragmentLength);
							uint offset = 0u;
							while (remaining > 0)
							{
								int fragment_length = Math.Min(remaining, MaxFragmentLength);
								ENetDmxDataMessage fragment = ENet2MessageCreator.CreateDmxData();
								fragment.FrameCount = 1;
								fragment.FirstHeader = header;
								fragment.FirstHeader.Length = (ushort)fragment_length;
								fragment.FirstHeader.FragmentIndex = fragment_index++;
								fragment.FirstHeader.FragmentCount = fragment_count;
								fragment.FirstHeader.Offset = offset;
								fragment.FirstData = data;
								fragment.FirstStartByte = start_byte;
								fragment.FirstHeaderLength = header_length;
								// Only the first fragment carries header bytes, because
								// header_length is zeroed after it. So its data starts at 0, and
								// later fragments read data at offset minus the header bytes. For
								// the ePix example, the second fragment reads from 1335.
								fragment.DataOffset = (int)offset + header_length - (is_epix ? 2 : 1);

								offset += (uint)fragment_length;
								remaining -= fragment_length;
								header_length = 0;
								messages.Add(fragment);
							}
						}
					}

					if (pending_message != null)
					{ messages.Add(pending_message); }

					// Send out the data.
					int num_messages = messages.Count;
					// Messages are spaced 1500 ticks apart, and the last is due 2000 ticks before
					// output. With 3 messages they are due at outputTime - 5000, -3500 and -2000.
					long start_time = outputTime - MinRetransmissionTimestamp - (
						TransmissionIntervalTimestamp * num_messages);

					// The second time window starts 14666 ticks before output and advances with
					// each message by the same 1500 ticks.
					long check_time = outputTime - DmxFramePeriodTimestamp +
						MinRetransmissionTimestamp +
						TransmissionIntervalTimestamp;

					for (int i = 0; i < num_messages; ++i)
					{
						v2_device.EnqueueTimedMessage(messages[i], start_time, check_time, null);

						start_time += TransmissionIntervalTimestamp;
						check_time += TransmissionIntervalTimestamp;
					}
				}
				finally
				{ m_deviceProxyHelper.ReleaseDevice(); }

				return true;
			}
			else
			{ return false; }
		}

		/// <summary>
		/// Allows the driver to piece together pending updates by reading the
		/// modeling layer.
		/// </summary>
		/// <param name="attribute">The attribute that changed.</param>
		public override void UpdateFromBusInterface(AttributeAccessorBase attribute)
		{
			// Attributes of interfaces that are not this device's master buses are ignored.
			int index = m_devInterfaceMasterBusInterfaces.IndexOf(attribute.Owner as BusInterface);
			if (index == -1)
			{ return; }

			if (attribute.Descriptor == DmxMasterBusInterface.AttributeDirection)
			{
				m_dmxDirections[index] = ((AttributeAccessor<DmxDirection>)attribute).Value;
				m_portDirectionPending = true;
			}
			else if (attribute.Descriptor == DmxMasterBusInterface.AttributeReceiveLength)
			{
				m_dmxReceiveLengths[index] = ((AttributeAccessor<int>)attribute).Value;
				m_portDirectionPending = true;
			}

			// The device is released only when the state check returned Connected. If not
			// connected, the pending flag stays set, and a later change or license change sends
			// the setup.
			if (m_portDirectionPending == true && m_deviceProxyHelper.GetInterfaceState(out RemoteENet2DeviceSympl v2_device, false) == EnetDeviceInterfaceState.Connected)
			{
				if (m_dmxDirections[index] == DmxDirection.Input)
				{
					// The node is given the receive length plus one, the same plus one used to
					// clamp received data in Packet_Received.
					var msg = ENet2MessageCreator.CreateDmxInputSetup((ushort)index, (uint)(m_dmxReceiveLengths[index] + 1), 5u);
					v2_device.QueueMessage(msg, null);
					v2_device.QueueMessage(ENet2MessageCreator.CreateDmxInputEnable((ushort)index, true), null);
				}
				else
				{
					v2_device.QueueMessage(ENet2MessageCreator.CreateDmxInputEnable((ushort)index, false), null);
				}

				m_portDirectionPending = false;

				m_deviceProxyHelper.ReleaseDevice();
			}
		}

		/// <summary>
		/// Sends a finalize update.
		/// </summary>
		/// <param name="outputTime">Time of this output.</param>
		/// <param name="frameId">The current frame id.</param>
		public override void FinalizeUpdates(long outputTime, uint frameId)
		{
			// No need to finalize if the frame was skipped
			if (s_lastSkippedFrameId == frameId)
			{ return; }

			// The sync is sent once per frame id for the whole discovery device. The id is
			// recorded only when enqueueing succeeds, so a failed enqueue is retried on the next
			// call for that frame.
			if (m_deviceProxyHelper.GetInterfaceState(out RemoteENet2DeviceSympl v2_device, true) == EnetDeviceInterfaceState.Connected)
			{
				if (v2_device.DiscoveryDevice.LastSyncedDmxFrameSympl != frameId)
				{
					var sync_msg = ENet2MessageCreator.CreateDmxSync(frameId, frameId + 1);

					if (v2_device.EnqueueTimedMessage(sync_msg,
						outputTime - MinRetransmissionTimestamp,
						outputTime - MinRetransmissionTimestamp - SyncWindowTimestamp,
						ENetPort.GlobalBroadcast))
					{ v2_device.DiscoveryDevice.LastSyncedDmxFrameSympl = frameId; }
				}

				m_deviceProxyHelper.ReleaseDevice();
			}
		}

		/// <summary>
		/// Take a screenshot.
		/// </summary>
		/// <param name="index">Which screenshot type to take.</param>
		public override void TakeScreenshot(int index)
		{
			// Indices other than 0 and 1 are ignored.
			switch (index)
			{
				case 0:
				{ m_saveStaticPatternPending = true; break; }
				case 1:
				{ m_saveDynamicPatternPending = true; break; }
			}
		}

		private void CurrentLicenseLevelChanged(object sender, ValueChangedEventArgs<LicenseLevel> args)
		{
			m_currentLicenseLevel = m_protectionService.LicenseLevel;

			// Setup is re-sent for all ports only if a change is still pending from a time without
			// connection.
			if (m_portDirectionPending == true && m_deviceProxyHelper.GetInterfaceState(out RemoteENet2DeviceSympl v2_device, false) == EnetDeviceInterfaceState.Connected)
			{
				for (int index = 0; index < m_dmxDirections.Length; ++index)
				{
					if (m_dmxDirections[index] == DmxDirection.Input)
					{
						v2_device.QueueMessage(ENet2MessageCreator.CreateDmxInputSetup((ushort)index, (uint)(m_dmxReceiveLengths[index] + 1), 5u), null);
						v2_device.QueueMessage(ENet2MessageCreator.CreateDmxInputEnable((ushort)index, true), null);
					}
					else
					{
						v2_device.QueueMessage(ENet2MessageCreator.CreateDmxInputEnable((ushort)index, false), null);
					}
				}

				m_deviceProxyHelper.ReleaseDevice();

				m_portDirectionPending = false;
			}
		}

		#region Event handling

		/// <summary>
		/// A device model attribute changed.
		/// </summary>
		/// <param name="sender">EventHandler sender.</param>
		/// <param name="args">Event arguments.</param>
		private void Model_AttributeChanged(object sender, AttributeEventArgs args)
		{
			bool should_update_alpha;
			// Supported node types keep the image hashes on the device itself. Other types keep
			// them on each master bus interface.
			if (SymplProNodeTypes.IsSupportedType(Device.Type))
			{
				should_update_alpha = args.Attribute.Owner == Device &&
					(args.Attribute.Descriptor == SymplProNodeTypes.AttributeOfflineImageHash1 ||
					args.Attribute.Descriptor == SymplProNodeTypes.AttributeOfflineImageHash2);
			}
			else
			{
				should_update_alpha = args.Attribute.Owner.Type == DmxMasterBusInterface.Type &&
					(args.Attribute.Descriptor == DmxMasterBusInterface.AttributeOfflineImageHash1 ||
					args.Attribute.Descriptor == DmxMasterBusInterface.AttributeOfflineImageHash2);
			}

			if (should_update_alpha)
			{ UpdateSavedOfflineImageStates(); }
		}

		/// <summary>
		/// Packet received event handling.
		/// </summary>
		/// <param name="sender">EventHandler sender.</param>
		/// <param name="args">Event arguments.</param>
		private void Packet_Received(object sender, ENet2MessageReceivedEventArgs args)
		{
			IENet2Message message = args.Message;
			// Image messages are handled regardless of license level. Only DMX input forwarding
			// below is license-gated.
			if (message is ImageInformationExecuteMessage execute)
			{ HandleImageInformationExecute(execute); }

			if (message is ImageInformationMessage information)
			{ HandleImageInformation(information); }
			if ((int)m_currentLicenseLevel < MinDmxInputLicenseLevel)
			{ return; }

			// Payloads of one byte or less, and port indices outside the configured ports, are
			// dropped. The forwarded length never exceeds the receive length plus one or the
			// received data.
			if (message is RawDmxMessage raw_dmx_message && raw_dmx_message.RawDmxData != null && raw_dmx_message.RawDmxData.Length > 1 && raw_dmx_message.PortIndex < m_dmxReceiveLengths.Length)
			{
				OnDmxDataReceived(
					new DmxDataReceivedEventArgs(
						raw_dmx_message.PortIndex,
						raw_dmx_message.RawDmxData,
						Math.Min(m_dmxReceiveLengths[raw_dmx_message.PortIndex] + 1, raw_dmx_message.RawDmxData.Length)
					)
				);
			}
		}

		/// <summary>
		/// Takes an ImageInformationExecuteMessage and performs whatever ties up to it.
		/// </summary>
		/// <param name="message">The relevant ImageInformationExecuteMessage.</param>
		private void HandleImageInformationExecute(ImageInformationExecuteMessage message)
		{
			OnTakeScreenshotComplete(
				new DmxOfflineDataReceivedEventArgs(
					message.PortIndex,
					message.ImageIndex,
					message.Checksum,
					message.ImageData
				)
			);
		}

		/// <summary>
		/// Takes an ImageInformationMessage and uploads the stored image if the node's image differs.
		/// </summary>
		/// <param name="message">The relevant ImageInformationMessage.</param>
		private void HandleImageInformation(ImageInformationMessage message)
		{
			// Supported node types take one combined file for all ports; others take one file per
			// port and image.
			if (SymplProNodeTypes.IsSupportedType(Device.Type))
			{
				UploadCombinedOfflineImage(message);
				return;
			}

			UploadPortOfflineImage(message);
		}

		/// <summary>
		/// Uploads one image file holding all ports if it differs from the node's image.
		/// </summary>
		/// <param name="message">The image information reported by the node.</param>
		private void UploadCombinedOfflineImage(ImageInformationMessage message)
		{
			bool has_image = false;
			byte[][] images = null;
			uint crc = 0u;

			switch (message.ImageIndex)
			{
				case 0:
				{
					// The port index only has to be in range; the combined image always covers
					// every port.
					if (m_hasOfflineImage1 != null && m_imageCrc1 != null && m_imageData1 != null && m_hasOfflineImage1.Length > message.PortIndex)
					{
						images = m_imageData1;
						for (int i = 0; i < m_hasOfflineImage1.Length; ++i)
						{
							has_image |= m_hasOfflineImage1[i];
							// Order-dependent mix of the per-port checksums, which must match the
							// node's report. Example with checksums 5 and 7: 0 * 397 ^ 5 = 5, then
							// 5 * 397 ^ 7 = 1985 ^ 7 = 1990.
							crc = crc * 397u ^ m_imageCrc1[i];
						}
					}
					break;
				}
				case 1:
				{
					if (m_hasOfflineImage2 != null && m_imageCrc2 != null && m_imageData2 != null && m_hasOfflineImage2.Length > message.PortIndex)
					{
						images = m_imageData2;
						for (int i = 0; i < m_hasOfflineImage2.Length; ++i)
						{
							has_image |= m_hasOfflineImage2[i];
							crc = crc * 397u ^ m_imageCrc2[i];
						}
					}
					break;
				}
				default:
				{ return; }
			}

			// No upload when presence and checksum already match the node.
			if (has_image == (message.State == OfflineImageState.Present) && crc == message.Crc)
			{ return; }

			// Reached when the stored arrays are missing or the port index is out of range. The
			// node differs, but there is nothing to upload.
			if (images == null)
			{ return; }

			// The capacity is only an initial size; the stream grows as needed.
			using (MemoryStream stream = new MemoryStream(images.Length * 4096))
			{
				OfflineImageFileHeader file_header = new OfflineImageFileHeader();
				file_header.Magic = 1179665992u;
				// Convert.ToByte throws an OverflowException for more than 255 ports.
				file_header.PortCount = Convert.ToByte(images.Length);
				file_header.Crc = crc;
				file_header.Version = 1;

				byte[] buffer = new byte[Marshal.SizeOf(typeof(OfflineImageFileHeader))];
				// The buffer is pinned only while the struct is marshalled into it.
				GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
				Marshal.StructureToPtr(file_header, handle.AddrOfPinnedObject(), false);
				handle.Free();
				stream.Write(buffer, 0, buffer.Length);

				for (byte port = 0; port < file_header.PortCount; ++port)
				{
					// A port without stored data is written with a zero-length port header.
					byte[] data = images[port] ?? new byte[0];
					bool is_epix = m_isEpixType && IsEpixPort(port);

					OfflineImagePortHeader port_header = new OfflineImagePortHeader();
					port_header.Magic = 1179665989u;
					// Convert.ToUInt16 throws an OverflowException for images over 65535 bytes.
					port_header.Length = Convert.ToUInt16(data.Length);
					port_header.PortIndex = port;
					port_header.StreamType = is_epix ? DmxStreamType.Epix : DmxStreamType.Dmx;

					buffer = new byte[Marshal.SizeOf(typeof(OfflineImagePortHeader))];
					handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
					Marshal.StructureToPtr(port_header, handle.AddrOfPinnedObject(), false);
					handle.Free();
					stream.Write(buffer, 0, buffer.Length);
					stream.Write(data, 0, data.Length);
				}

				m_liveInterface.EnqueueFileUpload(
					null,
					string.Format("", message.ImageIndex + 1),
					string.Format("", message.ImageIndex + 1),
					ENetRunlevel.Application,
					false,
					stream.ToArray(),
					true);
			}
		}

		/// <summary>
		/// Uploads the image of a single port if it differs from the node's image.
		/// </summary>
		/// <param name="message">The image information reported by the node.</param>
		private void UploadPortOfflineImage(ImageInformationMessage message)
		{
			bool has_image = false;
			byte[] image;
			uint crc = 0u;

			switch (message.ImageIndex)
			{
				case 0:
				{
					// Without stored state, the image is empty and the checksum 0, which is then
					// compared against the node's report.
					if (m_hasOfflineImage1 != null && m_imageCrc1 != null && m_imageData1 != null && m_hasOfflineImage1.Length > message.PortIndex)
					{
						has_image = m_hasOfflineImage1[message.PortIndex];
						image = m_imageData1[message.PortIndex];
						crc = m_imageCrc1[message.PortIndex];
					}
					else
					{ image = new byte[0]; }
					break;
				}
				case 1:
				{
					if (m_hasOfflineImage2 != null && m_imageCrc2 != null && m_imageData2 != null && m_hasOfflineImage2.Length > message.PortIndex)
					{
						has_image = m_hasOfflineImage2[message.PortIndex];
						image = m_imageData2[message.PortIndex];
						crc = m_imageCrc2[message.PortIndex];
					}
					else
					{ image = new byte[0]; }
					break;
				}
				default:
				{ return; }
			}

			if (has_image == (message.State == OfflineImageState.Present) && crc == message.Crc)
			{ return; }

			if (image == null)
			{ return; }

			bool is_epix = m_isEpixType && IsEpixPort(message.PortIndex);
			int header_length = is_epix ? 2 : 1;

			OfflineImageHeader header = new OfflineImageHeader();
			header.Magic = 1179665992u;
			header.Crc = crc;
			header.Reserved = 0;
			header.HeaderSize = 20;
			// A missing image is sent with stream type Off, so the node drops its copy.
			header.StreamType = has_image ? (is_epix ? DmxStreamType.Epix : DmxStreamType.Dmx) : DmxStreamType.Off;
			header.Flags = 0;
			// The data length includes the header bytes, which stay zero in the buffer between the
			// struct and the image.
			header.DataLength = (uint)(image.Length + header_length);

			byte[] buffer = new byte[Marshal.SizeOf(typeof(OfflineImageHeader)) + header_length + image.Length];
			GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			Marshal.StructureToPtr(header, handle.AddrOfPinnedObject(), false);
			handle.Free();
			// The image is placed at the end of the buffer, right after the header gap.
			Buffer.BlockCopy(image, 0, buffer, buffer.Length - image.Length, image.Length);

			m_liveInterface.EnqueueFileUpload(
				null,
				string.Format("", message.PortIndex + 1, message.ImageIndex + 1),
				string.Format("", message.PortIndex + 1, message.ImageIndex + 1),
				ENetRunlevel.Application,
				false,
				buffer,
				true);
		}

		/// <summary>
		/// Called when we get confirmation from the modeling layer about
		/// images we've saved to flash.
		/// </summary>
		private void UpdateSavedOfflineImageStates()
		{
			var bus_interfaces = Device.GetInterfaces(DmxMasterBusInterface.Type);
			int num_ports = bus_interfaces.Count;

			// The arrays are replaced, not cleared. Readers check them for null and length because
			// these may differ from the live port count.
			m_hasOfflineImage1 = new bool[num_ports];
			m_hasOfflineImage2 = new bool[num_ports];

			m_imageCrc1 = new uint[num_ports];
			m_imageCrc2 = new uint[num_ports];

			m_imageData1 = new byte[num_ports][];
			m_imageData2 = new byte[num_ports][];

			// Store the state of the connected device.
			for (var i = 0; i < bus_interfaces.Count; ++i)
			{
				BusInterface bus = bus_interfaces[i];

				string image1 = null;
				string image2 = null;
				// Ports without the presence attribute keep false, 0 and null for both images.
				if (bus.GetAttribute<bool>(DmxMasterBusInterface.AttributeHasOfflineImage1) != null)
				{
					m_hasOfflineImage1[i] = bus.GetAttributeValue<bool>(DmxMasterBusInterface.AttributeHasOfflineImage1);
					m_hasOfflineImage2[i] = bus.GetAttributeValue<bool>(DmxMasterBusInterface.AttributeHasOfflineImage2);

					// Hashes are stored as int attributes and reinterpreted as uint for comparison
					// with the node's checksums.
					m_imageCrc1[i] = (uint)bus.GetAttributeValue<int>(DmxMasterBusInterface.AttributeOfflineImageHash1);
					m_imageCrc2[i] = (uint)bus.GetAttributeValue<int>(DmxMasterBusInterface.AttributeOfflineImageHash2);

					image1 = bus.GetAttributeValue<string>(DmxMasterBusInterface.AttributeOfflineImageData1);
					image2 = bus.GetAttributeValue<string>(DmxMasterBusInterface.AttributeOfflineImageData2);
				}

				if (string.IsNullOrEmpty(image1) == false)
				{ m_imageData1[i] = Convert.FromBase64String(image1); }

				if (string.IsNullOrEmpty(image2) == false)
				{ m_imageData2[i] = Convert.FromBase64String(image2); }
			}

			// If the interface is connected, retrieve all images for all ports.
			if (m_deviceProxyHelper.GetInterfaceState(out RemoteENet2DeviceSympl v2_device, false) == EnetDeviceInterfaceState.Connected)
			{
				if (SymplProNodeTypes.IsSupportedType(Device.Type))
				{
					// The replies arrive as ImageInformationMessage, and HandleImageInformation
					// compares them and uploads where needed.
					if (m_hasOfflineImage1.Any(exists => exists))
					{ v2_device.QueueMessage(ENet2MessageCreator.CreateImageRequest(0, 0), null); }

					if (m_hasOfflineImage2.Any(exists => exists))
					{ v2_device.QueueMessage(ENet2MessageCreator.CreateImageRequest(0, 1), null); }
				}
				else
				{
					for (int i = 0; i < bus_interfaces.Count; ++i)
					{
						if (bus_interfaces[i].GetAttribute<bool>(DmxMasterBusInterface.AttributeHasOfflineImage1) != null)
						{
							if (m_hasOfflineImage1[i] == true)
							{ v2_device.QueueMessage(ENet2MessageCreator.CreateImageRequest((ushort)i, 0), null); }

							if (m_hasOfflineImage2[i] == true)
							{ v2_device.QueueMessage(ENet2MessageCreator.CreateImageRequest((ushort)i, 1), null); }
						}
					}
				}

				m_deviceProxyHelper.ReleaseDevice();
			}
		}

		/// <summary>
		/// A bus interface's attribute changed.
		/// </summary>
		/// <param name="bus">Changed bus interface instance.</param>
		private void BusInterface_AttributeChanged(BusInterface bus)
		{
			// Only master bus interfaces known at construction are handled.
			int index = m_devInterfaceMasterBusInterfaces.IndexOf(bus);
			if (index == -1)
			{ return; }

			var directionAttribute = bus.GetAttribute<DmxDirection>(DmxMasterBusInterface.AttributeDirection);
			if (directionAttribute != null)
			{
				m_dmxDirections[index] = directionAttribute.Value;
				m_portDirectionPending = true;
			}

			var lengthAttribute = bus.GetAttribute<int>(DmxMasterBusInterface.AttributeReceiveLength);
			if (lengthAttribute != null)
			{
				m_dmxReceiveLengths[index] = lengthAttribute.Value;
				m_portDirectionPending = true;
			}

			if (m_portDirectionPending == true && m_deviceProxyHelper.GetInterfaceState(out RemoteENet2DeviceSympl v2_device, false) == EnetDeviceInterfaceState.Connected)
			{
				if (m_dmxDirections[index] == DmxDirection.Input)
				{
					v2_device.QueueMessage(ENet2MessageCreator.CreateDmxInputSetup((ushort)index, (uint)(m_dmxReceiveLengths[index] + 1), 5u), null);
					v2_device.QueueMessage(ENet2MessageCreator.CreateDmxInputEnable((ushort)index, true), null);
				}
				else
				{
					v2_device.QueueMessage(ENet2MessageCreator.CreateDmxInputEnable((ushort)index, false), null);
				}

				m_portDirectionPending = false;

				m_deviceProxyHelper.ReleaseDevice();
			}
		}

		/// <summary>
		/// Queues a delayed packet on the device.
		/// </summary>
		/// <param name="device">The device to send the packet to.</param>
		/// <param name="packet">The packet that we should be sending.</param>
		private static void QueueMessageDelayed(RemoteENet2DeviceSympl device, DelayedPacket packet)
		{
			var message = ENet2MessageCreator.CreatePacket(packet.PacketId, (ushort)packet.DestinationPort, packet.Data);
			device.QueueMessage(message, null);
		}

		/// <summary>
		/// Connection state changes.
		/// </summary>
		/// <param name="sender">EventHandler sender.</param>
		/// <param name="args">Event arguments.</param>
		private void LiveInterface_IsConnectedChanged(object sender, ValueChangedEventArgs<bool> args)
		{
			if (args.NewValue == true)
			{
				// Images are refreshed first, then every port's direction setup is re-sent on
				// reconnect.
				UpdateSavedOfflineImageStates();
				foreach (BusInterface bus in m_devInterfaceMasterBusInterfaces)
				{ BusInterface_AttributeChanged(bus); }
			}
		}

		/// <summary>
		/// Treats a change into or out of the application run level as a connection change.
		/// </summary>
		/// <param name="sender">EventHandler sender.</param>
		/// <param name="args">Event arguments.</param>
		private void m_torverexDeviceInterfaceInvalidator_RunLevelChanged(object sender, ValueChangedEventArgs<ECubeRunlevel> args)
		{
			// Only a change into the application run level triggers the resync, because only a new
			// value of true does anything.
			LiveInterface_IsConnectedChanged(
				 sender,
				 new ValueChangedEventArgs<bool>(
					  args.OldValue == ECubeRunlevel.Application,
					  args.NewValue == ECubeRunlevel.Application
				 )
			);
		}
		#endregion
	}
}
