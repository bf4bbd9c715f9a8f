/*
 * Turns incoming UDP datagrams into workflow output values and events. The constructor reads the
 * listen port, address, text encoding and filter from the block's properties, and it registers the
 * block with the shared UdpClientManager only when the address parses. Property changes drop that
 * registration and register it again. NotifyUdpPacketReceived is where each datagram arrives: the
 * bytes are decoded as text and published either once with the sender details, or once per match
 * of the encoded filter. RunInternal does no work, so outputs come only from received datagrams.
 */
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Data;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
	internal sealed class UdpReceiverRuntimeBlock : RuntimeBlock, IUdpListenerCallback
	{
		private readonly UdpClientManager _udpClientManager;
		private readonly RuntimeDataPort<string> _packetDataPort;
		private readonly RuntimeDataPort<string> _senderIpAddressPort;
		private readonly RuntimeDataPort<long> _senderPortPort;
		private readonly RuntimeEventOutPort _packetReceivedPort;
		/// <summary>
		/// Null while the address property does not parse; a null address means the block holds no
		/// registration with the manager.
		/// </summary>
		private IPAddress _ipAddress;
		private int _port;
		private StringEncoding _contentEncoding;
		private string _filterString;
		private byte[] _filterStringBinary;
		private bool _isDestroyed;

		public UdpReceiverRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentifier, UdpClientManager udpClientManager, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
			: base(owner, notifyInitialized, UdpReceiverBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, null)
		{
			_udpClientManager = udpClientManager;
			_packetDataPort = GetPort(UdpReceiverBlock.PortPacket);
			_senderIpAddressPort = GetPort(UdpReceiverBlock.PortSenderIpAddress);
			_senderPortPort = GetPort(UdpReceiverBlock.PortSenderPort);
			_packetReceivedPort = (RuntimeEventOutPort)GetPort(UdpReceiverBlock.PortPacketReceived);
			// The port is clamped to 0..65535, so 70000 becomes 65535 and -5 becomes 0.
			_port = Math.Max(0, Math.Min(65535, (int)GetPropertyValue(UdpReceiverBlock.PropertyListenPort)));
			string ipAddress = GetPropertyValue(UdpReceiverBlock.PropertyIpAddress);
			// An empty or invalid address leaves the block unregistered, but the port is still
			// kept, so a later valid address can register straight away.
			if (!IPAddress.TryParse(ipAddress, out _ipAddress))
			{
				_ipAddress = null;
			}
			else
			{
				_udpClientManager.CreateUdpClient(this, _ipAddress, _port);
			}
			// The encoding must be read before the filter is converted below, because the filter
			// bytes depend on it.
			_contentEncoding = GetPropertyValue(UdpReceiverBlock.PropertyContentEncoding);
			_filterString = GetPropertyValue(UdpReceiverBlock.PropertyFilterString);
			// The filter is compared as bytes against the raw datagram, so it is encoded the same
			// way incoming data is decoded, and it is recomputed whenever either the encoding or
			// the filter changes.
			_filterStringBinary = _filterString != null ? _filterString.StringToBin(_contentEncoding) : null;
		}

		protected override void OnDestroy()
		{
			// The flag makes destruction run only once, so the base teardown and the manager
			// removal are not repeated.
			if (!_isDestroyed)
			{
				base.OnDestroy();
				_udpClientManager.RemoveUdpClient(this);
				_isDestroyed = true;
			}
		}

		protected override void OnPropertyChanged(RuntimeBlockProperty property)
		{
			if (property.Descriptor == UdpReceiverBlock.PropertyIpAddress)
			{
				// The old registration is removed first, so an invalid new address leaves the
				// block listening nowhere.
				_udpClientManager.RemoveUdpClient(this);				
				if (!IPAddress.TryParse(((StringRuntimeBlockProperty)property).Value, out _ipAddress))
				{
					_ipAddress = null;
				}
				else
				{
					_udpClientManager.CreateUdpClient(this, _ipAddress, _port);
				}
			}
			else if (property.Descriptor == UdpReceiverBlock.PropertyListenPort)
			{
				_udpClientManager.RemoveUdpClient(this);
				// The new port is stored before registering, so the new client uses it; with no
				// valid address the port is only remembered.
				_port = Math.Max(0, Math.Min(65535, (int)((Int64RuntimeBlockProperty)property).Value));
				if (_ipAddress != null)
				{
					_udpClientManager.CreateUdpClient(this, _ipAddress, _port);
				}
			}
			else if (property.Descriptor == UdpReceiverBlock.PropertyContentEncoding)
			{
				_contentEncoding = ((EnumRuntimeBlockProperty<StringEncoding>)property).Value;
				_filterStringBinary = _filterString != null ? _filterString.StringToBin(_contentEncoding) : null;
			}
			else if (property.Descriptor == UdpReceiverBlock.PropertyFilterString)
			{
				_filterString = ((StringRuntimeBlockProperty)property).Value;
				_filterStringBinary = _filterString != null ? _filterString.StringToBin(_contentEncoding) : null;
			}
		}

		protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
		{
			// Nothing runs on a schedule; a true result is returned with nothing to wait for.
			waitingForBlocks = null;			
			return true;
		}

		void IUdpListenerCallback.NotifyUdpPacketReceived(byte[] data, IPEndPoint srcAddress)
		{
			// Datagrams that arrive while the block is disabled are discarded, not queued.
			if (!Enabled)
			{
				return;
			}			

			if (data != null)
			{
				string packet;
				switch (_contentEncoding)
				{
					case StringEncoding.ASCII:
						packet = Encoding.ASCII.GetString(data);
						break;
					case StringEncoding.UTF8:
						packet = Encoding.UTF8.GetString(data);
						break;
					default:
						// Any encoding other than ASCII or UTF8 falls back to the platform's
						// default encoding.
						packet = Encoding.Default.GetString(data);
						break;
				}				

				// With no filter, each datagram publishes its text, sender address and sender
				// port. The event fires last, so listeners see all three new values.
				if (_filterStringBinary == null || _filterStringBinary.Length == 0)
				{
					_packetDataPort.SetValueFromOwner(this, packet);
					_senderIpAddressPort.SetValueFromOwner(this, srcAddress.Address.ToString());
					_senderPortPort.SetValueFromOwner(this, srcAddress.Port);
					_packetReceivedPort.FireEvent();
				}
				else
				{
					// The loop keeps going while IndexOf gives a non-negative index and leaves its
					// out flag false. Each match republishes the whole decoded packet and fires
					// the event again. The next search passes index plus the filter length, so a
					// datagram with two matches fires twice.
					int index = data.IndexOf(_filterStringBinary, out bool suc);
					if (suc) { index = -1; }
					while (index > -1)
					{
						_packetDataPort.SetValueFromOwner(this, packet);
						_packetReceivedPort.FireEvent();
						index = data.IndexOf(_filterStringBinary, out suc, index + _filterStringBinary.Length);
						if (suc) { index = -1; }
					}
				}
			}
		}
	}
}
