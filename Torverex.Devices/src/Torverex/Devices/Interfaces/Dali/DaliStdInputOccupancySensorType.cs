using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Configuration.Types;

namespace Torverex.Devices.Interfaces.Dali
{
  /// <devdoc>
  /// <para>DaliStdInput Occupancy Sensor type.</para>
  /// </devdoc>
  public class DaliStdInputOccupancySensorType
  {
    /// <devdoc>
    /// <para>Device Type.</para>
    /// </devdoc>
    public static readonly ISystemDeviceType DeviceType;
    /// <devdoc>
    /// <para>Device Type Manufacturer.</para>
    /// </devdoc>
    public static readonly string Manufacturer;
    /// <devdoc>
    /// <para>Device Type Name.</para>
    /// </devdoc>
    public static readonly string Name;
    /// <devdoc>
    /// <para>Device Type Name.</para>
    /// </devdoc>
    public static readonly string SuggestedName;
    /// <devdoc>
    /// <para>Device Type Identifier.</para>
    /// </devdoc>
    public static readonly string Identifier;

    /// <devdoc>
    /// <para>Identifier for attribute identifying hold timer.</para>
    /// </devdoc>
    public static string IdentifierHoldTimer;
    /// <devdoc>
    /// <para>Identifier for attribute identifying whether state reports are pushed or polled</para>
    /// </devdoc>
    public static string IdentifierReportTimer;
    /// <devdoc>
    /// <para>Identifier for attribute identifying the deadtime</para>
    /// </devdoc>
    public static string IdentifierDeadtimeTimer;
    /// <devdoc>
    /// <para>Identifier for attribute identifying whether to send occupied report</para>
    /// </devdoc>
    public static string IdentifierEnableOccupiedEvent;
    /// <devdoc>
    /// <para>Identifier for attribute identifying whether to send vacant report</para>
    /// </devdoc>
    public static string IdentifierEnableVacantEvent;
    /// <devdoc>
    /// <para>Identifier for attribute identifying whether to send repeat report</para>
    /// </devdoc>
    public static string IdentifierEnableRepeatEvent;
    /// <devdoc>
    /// <para>Identifier for attribute identifying whether to send movement report</para>
    /// </devdoc>
    public static string IdentifierEnableMovementEvent;
    /// <devdoc>
    /// <para>Identifier for attribute identifying whether to send no movement report</para>
    /// </devdoc>
    public static string IdentifierEnableNoMovementEvent;

    /// <devdoc>
    /// <para>Name for attribute identifying hold timer.</para>
    /// </devdoc>
    public static string NameHoldTimer;
    /// <devdoc>
    /// <para>Name for attribute identifying whether state reports are pushed or polled</para>
    /// </devdoc>
    public static string NameReportTimer;
    /// <devdoc>
    /// <para>Name for attribute identifying the deadtime</para>
    /// </devdoc>
    public static string NameDeadtimeTimer;
    /// <devdoc>
    /// <para>Name for attribute identifying whether to send occupied report</para>
    /// </devdoc>
    public static string NameEnableOccupiedEvent;
    /// <devdoc>
    /// <para>Name for attribute identifying whether to send vacant report</para>
    /// </devdoc>
    public static string NameEnableVacantEvent;
    /// <devdoc>
    /// <para>Name for attribute identifying whether to send repeat report</para>
    /// </devdoc>
    public static string NameEnableRepeatEvent;
    /// <devdoc>
    /// <para>Name for attribute identifying whether to send movement report</para>
    /// </devdoc>
    public static string NameEnableMovementEvent;
    /// <devdoc>
    /// <para>Name for attribute identifying whether to send no movement report</para>
    /// </devdoc>
    public static string NameEnableNoMovementEvent;

    /// <devdoc>
    /// <para>Description for attribute identifying hold timer.</para>
    /// </devdoc>
    public static string DescriptionHoldTimer;
    /// <devdoc>
    /// <para>Description for attribute identifying whether state reports are pushed or polled</para>
    /// </devdoc>
    public static string DescriptionReportTimer;
    /// <devdoc>
    /// <para>Description for attribute identifying the deadtime</para>
    /// </devdoc>
    public static string DescriptionDeadtimeTimer;
    /// <devdoc>
    /// <para>Description for attribute identifying whether to send occupied report</para>
    /// </devdoc>
    public static string DescriptionEnableOccupiedEvent;
    /// <devdoc>
    /// <para>Description for attribute identifying whether to send vacant report</para>
    /// </devdoc>
    public static string DescriptionEnableVacantEvent;
    /// <devdoc>
    /// <para>Description for attribute identifying whether to send repeat report</para>
    /// </devdoc>
    public static string DescriptionEnableRepeatEvent;
    /// <devdoc>
    /// <para>Description for attribute identifying whether to send movement report</para>
    /// </devdoc>
    public static string DescriptionEnableMovementEvent;
    /// <devdoc>
    /// <para>Description for attribute identifying whether to send no movement report</para>
    /// </devdoc>
    public static string DescriptionEnableNoMovementEvent;


    /// <devdoc>
    /// <para>Descriptor for attribute identfying the event filter mask.</para>
    /// </devdoc>
    public static readonly UintAttributeDescriptor AttributeEventFilter;
    /// <devdoc>
    /// <para>Descriptor for attribute identifying the deadtime.</para>
    /// </devdoc>
    public static readonly DoubleAttributeDescriptor AttributeDeadtimeTimer;
    /// <devdoc>
    /// <para>Descriptor for attribute identifying hold timer.</para>
    /// </devdoc>
    public static readonly DoubleAttributeDescriptor AttributeHoldTimer;
    /// <devdoc>
    /// <para>Descriptor for attribute identifying whether state reports are pushed or polled</para>
    /// </devdoc>
    public static readonly DoubleAttributeDescriptor AttributeReportTimer;
    /// <devdoc>
    /// <para>Descriptor for attribute identifying whether to send occupied report</para>
    /// </devdoc>
    public static readonly BoolAttributeDescriptor AttributeEnableOccupiedEvent;
    /// <devdoc>
    /// <para>Descriptor for attribute identifying whether to send vacant report</para>
    /// </devdoc>
    public static readonly BoolAttributeDescriptor AttributeEnableVacantEvent;
    /// <devdoc>
    /// <para>Descriptor for attribute identifying whether to send repeat report</para>
    /// </devdoc>
    public static readonly BoolAttributeDescriptor AttributeEnableRepeatEvent;
    /// <devdoc>
    /// <para>Descriptor for attribute identifying whether to send movement report</para>
    /// </devdoc>
    public static readonly BoolAttributeDescriptor AttributeEnableMovementEvent;
    /// <devdoc>
    /// <para>Descriptor for attribute identifying whether to send no movement report</para>
    /// </devdoc>
    public static readonly BoolAttributeDescriptor AttributeEnableNoMovementEvent;

    /// <summary>
    /// Builds the occupancy-sensor type from one shared filter descriptor and eight local
    /// descriptors, then registers it.
    /// </summary>
    static DaliStdInputOccupancySensorType()
    {
      // Manufacturer
      Manufacturer = "INOVONICS";
      // Name
      Name = "DALI Input OccupancySensor";
      // The suggested name is "Pir".
      SuggestedName = "Pir";
      // Identifier
      Identifier = "CFD65E63-9137-4045-91DF-C3F5C26A3C5B";

      // Same instance as DaliStdInputBaseInstanceType.AttributeEventFilter: all 24 bits set by
      // default, within 0..16777215.
      AttributeEventFilter = DaliStdInputBaseInstanceType.AttributeEventFilter;

      // Same identifier, default and range as the deadtime in the absolute and light sensor types.
      AttributeDeadtimeTimer
        = new DoubleAttributeDescriptor("32AAABF3-1C72-4556-9E2F-571C28F0DAF2",
                                        DescriptionDeadtimeTimer,
                                        1.5,
                                        0,
                                        12.75);

      // The hold timer defaults to 90 within 1..2550, so its upper bound is ten times the report
      // timer's bound of 255.
      AttributeHoldTimer =
        new DoubleAttributeDescriptor("B3FC97D9-90F8-49C3-A9BF-FF8C8E13B4AE",
                                        DescriptionHoldTimer,
                                        90.0,
                                        1,
                                        2550);

      // The report timer defaults to 20 here, against 30 in the absolute and light sensor types,
      // which use the same identifier.
      AttributeReportTimer =
        new DoubleAttributeDescriptor("67D2AE31-D416-48BE-AF23-D5A6543D5541",
                                        DescriptionReportTimer,
                                        20,
                                        1,
                                        255);

      // Event flags: occupied and movement events default to on, and vacant, repeat and
      // no-movement events default to off.
      AttributeEnableOccupiedEvent =
        new BoolAttributeDescriptor("4BE7B28A-69F3-4EAE-B208-4C38DB792C8A",
                                      DescriptionEnableOccupiedEvent,
                                      true);

      AttributeEnableVacantEvent =
        new BoolAttributeDescriptor("0319E658-BB2D-4F85-9215-4F3D179A9EC0",
                                      DescriptionEnableVacantEvent,
                                      false);

      AttributeEnableRepeatEvent =
        new BoolAttributeDescriptor("17CBBE86-ABD0-4109-B6CF-D3CA2AF814FB",
                                      DescriptionEnableRepeatEvent,
                                      false);

      AttributeEnableMovementEvent =
        new BoolAttributeDescriptor("233714B0-473C-47E4-86D7-F8CBB2A4CFD1",
                                      DescriptionEnableMovementEvent,
                                      true);

      AttributeEnableNoMovementEvent =
        new BoolAttributeDescriptor("3880684E-3E63-4797-A98A-8B3B363C1B63",
                                      DescriptionEnableNoMovementEvent,
                                      false);

      // Timers come first, then the five event flags, with the shared event filter last.
      var attributes =
        new System.Collections.Generic.List<AttributeDescriptorBase>() {
                AttributeHoldTimer,
                AttributeReportTimer,
                AttributeDeadtimeTimer,
                AttributeEnableOccupiedEvent,
                AttributeEnableVacantEvent,
                AttributeEnableRepeatEvent,
                AttributeEnableMovementEvent,
                AttributeEnableNoMovementEvent,
                AttributeEventFilter
              };

      // Reads the list built just above, so every descriptor must already be assigned at this
      // point.
      DeviceType =
        new SystemDeviceType(Manufacturer, null, Name, null,
                             Identifier, false, attributes, null, 0,
                             SuggestedName);

      // Associate function sets
      var fs = new SystemDeviceTypeFunctionSetConfiguration<ISystemDeviceType>(DeviceType, DaliStdInputDeviceFunctionDescriptor.Type);
      // Adds the occupancy type once to the shared DALI type collection.
      DaliTypes.TypeCollection.Add(DeviceType);

    }
  }
}
