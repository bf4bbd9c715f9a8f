/*
 * Carries a received ENet2 message and its sender address to ENet2MessageReceived handlers. The
 * message is fixed at construction, while Sender can still be reassigned afterwards.
 */
using System;
using System.Net;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.ENet.Management
{
	public sealed class ENet2MessageReceivedEventArgs : EventArgs
	{
		private readonly IENet2Message _message;

		private IPAddress _sender;

		public IENet2Message Message => _message;

		public IPAddress Sender
		{
			get
			{
				return _sender;
			}
			set
			{
				_sender = value;
			}
		}

		public ENet2MessageReceivedEventArgs(IENet2Message message, IPAddress sender)
		{
			_message = message;
			Sender = sender;
		}
	}
}
