using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Interfaces.AnalogIo.Topology;

/// <summary>
/// Bus interface of one analog (universal) input of a controller: the digital slot it reports
/// to, the low and high thresholds in mV that decide its digital state, and the event delta. The
/// configuration upload skips the file while every input keeps these initial values.
/// </summary>
public static class AnalogInputBusInterface
{
	/// <summary>
	/// 0 stands for no digital slot.
	/// </summary>
	public static readonly IntegerAttributeDescriptor AttributeDigitalSlot = new IntegerAttributeDescriptor("DigitalSlot", "", 0, 0, 255);

	/// <summary>
	/// mV; 4500 as AttributeDescriptions.DigitalThresholdLow recommends.
	/// </summary>
	public static readonly IntegerAttributeDescriptor AttributeThresholdLow = new IntegerAttributeDescriptor("ThresholdLow", AttributeDescriptions.DigitalThresholdLow, 4500, 0, 65535);

	/// <summary>
	/// mV; 5000 as AttributeDescriptions.DigitalThresholdHigh recommends.
	/// </summary>
	public static readonly IntegerAttributeDescriptor AttributeThresholdHigh = new IntegerAttributeDescriptor("ThresholdHigh", AttributeDescriptions.DigitalThresholdHigh, 5000, 0, 65535);

	public static readonly IntegerAttributeDescriptor AttributeEventDelta = new IntegerAttributeDescriptor("EventDelta", AttributeDescriptions.EventDelta, 0, 0, 65535);

	public static readonly IBusInterfaceType Type;

	static AnalogInputBusInterface()
	{
		// The array order is the attribute order of the bus interface type.
		AttributeDescriptorBase[] attributes = new AttributeDescriptorBase[4] { AttributeDigitalSlot, AttributeThresholdLow, AttributeThresholdHigh, AttributeEventDelta };
		Type = new BusInterfaceType("AnalogInput", attributes, null);
	}
}
