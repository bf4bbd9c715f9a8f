/*
 * Describes the bus-interface type for network video streams. It has a single IP-address attribute
 * whose default, IPAddress.None, matches the placeholder the IP attribute specification treats as
 * empty. The constructor registers that descriptor with a type made by the supplied factory.
 */
using System;
using System.Net;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.VideoInput.Contracts.DeviceManagement;

namespace Torverex.VideoInput.DeviceManagement
{
	public class VideoSourceNetworkStreamBusInterface : IVideoSourceNetworkStreamBusInterface
	{
		/// <summary>
		/// Initialized before the constructor body runs, so AttributeIp is already set when it is
		/// passed to the factory.
		/// </summary>
		private readonly IIpAddressAttributeDescriptor _attributeIp = new IpAddressAttributeDescriptor("IpAddressAttribute", Resources.SystemModelAttributeDescripton_VideoNetworkStream_Ip, IPAddress.None);
		private readonly IBusInterfaceType _type;
		public VideoSourceNetworkStreamBusInterface(IBusInterfaceTypeFactory busInterfaceTypeFactory)
		{
			if (busInterfaceTypeFactory == null)
				throw new ArgumentNullException("busInterfaceTypeFactory");
			_type = busInterfaceTypeFactory.Create("VideoNetworkStreamBusInterfaceType", new IIpAddressAttributeDescriptor[] { AttributeIp }, null);
		}
		public IIpAddressAttributeDescriptor AttributeIp { get { return _attributeIp; } }
		public IBusInterfaceType Type { get { return _type; } }
	}
}
