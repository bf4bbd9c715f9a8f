/*
 * Sends the text from an initiating string data port as one UDP datagram to a configured address
 * and port. The destination endpoint is rebuilt whenever the address or port changes, and it is
 * null while the address is invalid. When the sender port is 0 or more, the block registers with
 * the shared UdpClientManager on any local address at that port and sends through the returned
 * target. Otherwise it sends through its own UdpClient. A successful run fires the packet-sent
 * event only when every byte was sent.
 */
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Data;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
	internal sealed class UdpSenderRuntimeBlock : RuntimeBlock, IUdpListenerCallback
	{
		private readonly UdpClientManager _udpClientManager;
		private readonly RuntimeEventOutPort _packetSentPort;
		/// <summary>
		/// Used only when no sender port is configured; it is disposed in OnDestroy.
		/// </summary>
		private readonly UdpClient _udpClient = new UdpClient();
		private IUdpSendTarget _udpSendTarget;
		private StringEncoding _contentEncoding;
		private IPAddress _ipAddress;
		private int _port;
		/// <summary>
		/// -1 means no fixed source port, so sends go through _udpClient.
		/// </summary>
		private int _senderPort = -1;
		private IPEndPoint _endPoint;
		private bool _isDestroyed;

		public UdpSenderRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentifier, UdpClientManager udpClientManager, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
			: base(owner, notifyInitialized, UdpSenderBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, null)
		{
			_udpClientManager = udpClientManager;
			_packetSentPort = (RuntimeEventOutPort)GetPort(UdpSenderBlock.PortPacketSent);
			_contentEncoding = GetPropertyValue(UdpSenderBlock.PropertyContentEncoding);
			_port = Math.Max(0, Math.Min(65535, (int)GetPropertyValue(UdpSenderBlock.PropertyPort)));
			if (!IPAddress.TryParse(GetPropertyValue(UdpSenderBlock.PropertyIpAddress), out _ipAddress))
			{
				_ipAddress = null;
			}
			_endPoint = _ipAddress != null ? new IPEndPoint(_ipAddress, _port) : null;
			// The value is clamped to -1..65535, so -7 becomes -1 (no registration); 0 still
			// registers.
			_senderPort = Math.Max(-1, Math.Min(65535, (int)GetPropertyValue(UdpSenderBlock.PropertySenderPort)));
			if (_senderPort >= 0)
			{
				_udpSendTarget = _udpClientManager.CreateUdpClient(this, IPAddress.Any, _senderPort);
			}
		}

		/// <summary>
		/// Incoming datagrams on the sender's port are ignored.
		/// </summary>
		public void NotifyUdpPacketReceived(byte[] data, IPEndPoint srcAddress)
		{
			// not used
		}

		protected override void OnDestroy()
		{
			if (!_isDestroyed)
			{
				base.OnDestroy();
				_udpClientManager.RemoveUdpClient(this);
				// The target is cleared with the registration so no send can use a client the
				// manager has already removed.
				_udpSendTarget = null;
				_udpClient.Dispose();
				_isDestroyed = true;
			}
		}

		protected override void OnPropertyChanged(RuntimeBlockProperty property)
		{
			if (property.Descriptor == UdpSenderBlock.PropertyIpAddress)
			{
				if (!IPAddress.TryParse(((StringRuntimeBlockProperty)property).Value, out _ipAddress))
				{
					_ipAddress = null;
				}
				// The endpoint is rebuilt with the current port, so the address and port can
				// change in either order.
				_endPoint = _ipAddress != null ? new IPEndPoint(_ipAddress, _port) : null;
			}
			else if (property.Descriptor == UdpSenderBlock.PropertyPort) 
			{
				_port = Math.Max(0, Math.Min(65535, (int)((Int64RuntimeBlockProperty)property).Value));
				_endPoint = _ipAddress != null ? new IPEndPoint(_ipAddress, _port) : null;
			}
			else if (property.Descriptor == UdpSenderBlock.PropertyContentEncoding)
			{
				_contentEncoding = ((EnumRuntimeBlockProperty<StringEncoding>)property).Value;
			}
			else if (property.Descriptor == UdpSenderBlock.PropertySenderPort)
			{
				// The old registration is removed before the new port is applied; a value of -1
				// leaves the block on its own UdpClient.
				_udpClientManager.RemoveUdpClient(this);
				_udpSendTarget = null;

				_senderPort = Math.Max(-1, Math.Min(65535, (int)((Int64RuntimeBlockProperty)property).Value));
				if (_senderPort >= 0)
				{
					_udpSendTarget = _udpClientManager.CreateUdpClient(this, IPAddress.Any, _senderPort);
				}
			}
		}

		protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
		{
			waitingForBlocks = null;

			// The field is read once, so the null check and the send use the same endpoint even if
			// a property change replaces it meanwhile.
			IPEndPoint endPoint = _endPoint;
			if (_isDestroyed || endPoint == null) 
			{ 
				return false; 
			}			

			bool success = true;
			try
			{
				// Only a string data port triggers a send; any other initiator returns true
				// without sending or firing the event.
				if (initiator is RuntimeDataPort<string> stringDataPort)
				{
					success = false;
					// A null value is sent as an empty string.
					string packet = stringDataPort.CurrentValue ?? string.Empty;
					byte[] data = packet.StringToBin(_contentEncoding);

					if (data != null)
					{
						IUdpSendTarget sendTarget = _udpSendTarget;
						if (sendTarget != null)
						{
							int sendBytes = sendTarget.SendTo(data, data.Length, endPoint);
							// A short send counts as failure, and no event fires.
							success = sendBytes == data.Length;
						}
						else
						{
							int sendBytes = _udpClient.Send(data, data.Length, endPoint);
							success = sendBytes == data.Length;
						}
					}

					if (success)
					{
						_packetSentPort.FireEvent();
					}
				}
			}
			catch (Exception)
			{
				// Any send error, such as a socket exception, yields false instead of propagating.
				success = false;
			}

			return success;
		}
	}
}
