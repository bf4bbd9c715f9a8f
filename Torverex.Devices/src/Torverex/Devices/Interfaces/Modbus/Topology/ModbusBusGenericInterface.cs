/*
 * Declares the generic "Modbus" bus interface type and its four attributes. The static constructor
 * builds Type from them. Both Modbus device interfaces read the config id and Active flag through
 * these descriptors.
 */
using Torverex.Devices.Configuration.Types;
using System;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Interfaces.Modbus.Topology;

public static class ModbusBusGenericInterface
{
	public static readonly IBusInterfaceType Type;

	public static readonly GuidAttributeDescriptor AttributeInstanceId = new GuidAttributeDescriptor("InstanceId", "", Guid.Empty);

	public static readonly GuidAttributeDescriptor AttributeConfigId = new GuidAttributeDescriptor("ConfigId", "", Guid.Empty);

	/// <summary>
	/// Defaults to true. A device whose generic interface holds this default is opened when its
	/// ModbusSerialInterface is constructed.
	/// </summary>
	public static readonly BoolAttributeDescriptor AttributeActive = new BoolAttributeDescriptor("Active", AttributeDescriptions.MbIsActive, true);

	public static readonly StringAttributeDescriptor AttributeValuesSetup = new StringAttributeDescriptor("ValuesSetup", AttributeDescriptions.MBValuesSetup, string.Empty);

	/// <summary>
	/// C# runs the static field initializers before this body, so all four descriptors are already
	/// set when the array is built.
	/// </summary>
	static ModbusBusGenericInterface()
	{
		AttributeDescriptorBase[] attributes = new AttributeDescriptorBase[4] { AttributeInstanceId, AttributeConfigId, AttributeActive, AttributeValuesSetup };
		Type = new BusInterfaceType("Modbus", attributes, null);
	}
}
