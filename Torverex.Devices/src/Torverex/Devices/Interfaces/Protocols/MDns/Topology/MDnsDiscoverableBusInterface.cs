/*
 * Defines, once in the static constructor, the "DISCOVERABLE" bus interface type, whose only
 * attribute is the string Identifier.
 */
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Configuration.Types;

namespace Torverex.Devices.Interfaces.Protocols.MDns.Topology
{
	public static class MDnsDiscoverableBusInterface
	{
		#region Public Fields

		public static readonly IBusInterfaceType Type;

		public static readonly StringAttributeDescriptor AttributeIdentifier;

		#endregion

		#region Type Constructor

		static MDnsDiscoverableBusInterface()
		{
			const string Unit = "";

			int? MaximumLength = null;

			// Identifier has no unit and no length limit, and is described as a unique id.
			AttributeIdentifier = new StringAttributeDescriptor("Identifier", AttributeDescriptions.UniqueId,
				Unit, MaximumLength);

			var AttributeDescriptors = new AttributeDescriptorBase[] {AttributeIdentifier};

			Type = new BusInterfaceType("DISCOVERABLE", AttributeDescriptors, null);
		}

		#endregion
	}
}
