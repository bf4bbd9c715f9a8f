/*
 * Defines the DALI observer block type together with helpers that create its design-time
 * properties. The static constructor builds string output ports for source, event category and
 * event type, plus a status-changed event. It also builds enum, device and GUID-pair property
 * descriptors. Only the event-type and block-target descriptors are registered with the block
 * type. The sub-type, device, layout and group descriptors are exposed as statics, which callers
 * turn into design-time properties through the two helper methods.
 */
using System;
using System.Collections.Generic;
using Torverex.Base.Data;
using Torverex.Devices.Interfaces.Dali;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Dali.Model
{
  internal static class DaliObserverBlock
  {
    /// <summary>
    /// Passed as the category argument so the property descriptors are grouped under these two
    /// headings.
    /// </summary>
    private const string EventConfigurationCategory = "Event Configuration ";
    private const string DeviceConfigurationCategory = "Device Configuration ";

    public static readonly IBlockType Type;

    public static readonly StringPortDescriptor Source;
    public static readonly StringPortDescriptor EventCategory;
    public static readonly StringPortDescriptor EventSource;
    public static readonly EventOutPortDescriptor StatusChanged;

    public static readonly EnumBlockPropertyDescriptor<DaliDeviceStateEventArgs.DeviceStateType> PropertyDeviceState;
    public static readonly EnumBlockPropertyDescriptor<DaliDeviceInfoStateEventArgs.DeviceStateConnectionType> PropertyConnectionStates;
    public static readonly EnumBlockPropertyDescriptor<DaliDeviceWarningStateEventArgs.DeviceStateWarningType> PropertyWarningStates;
    public static readonly EnumBlockPropertyDescriptor<DaliDeviceErrorStateEventArgs.DeviceStateErrorType> PropertyErrorStates;
    public static readonly EnumBlockPropertyDescriptor<DaliObserverBlockTarget> PropertyTargetOfBlock;
    public static readonly SerializableBlockPropertyDescriptor<DaliDevice> PropertyDaliDevice;
    public static readonly GuidDescriptionPairBlockPropertyDescriptor PropertyLayout;
    public static readonly GuidDescriptionPairBlockPropertyDescriptor PropertyDaliGroup;

    static DaliObserverBlock()
    {
      Source = new StringPortDescriptor("Source", "Source", PortDirection.Out, AllowedPortModes.Active);

      EventCategory = new StringPortDescriptor("EventCategory", "Event Category", PortDirection.Out, AllowedPortModes.Active);

      EventSource = new StringPortDescriptor("EventSource", "Event Type", PortDirection.Out, AllowedPortModes.Active);

      StatusChanged = new EventOutPortDescriptor("StatusChanged", "Status Changed");

      // The id is "EventType", but its label reads "Event Category". The default is the enum's
      // zero value, as with the three sub-type descriptors below.
      PropertyDeviceState = new EnumBlockPropertyDescriptor<DaliDeviceStateEventArgs.DeviceStateType>("EventType", "Event Category", default(DaliDeviceStateEventArgs.DeviceStateType), WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The event type to which this block should react to.", EventConfigurationCategory);

      PropertyConnectionStates = new EnumBlockPropertyDescriptor<DaliDeviceInfoStateEventArgs.DeviceStateConnectionType>("ConnectionEventSubType", "Connection Type", default(DaliDeviceInfoStateEventArgs.DeviceStateConnectionType), WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The connection type to which this block should react to.", EventConfigurationCategory);

      PropertyWarningStates = new EnumBlockPropertyDescriptor<DaliDeviceWarningStateEventArgs.DeviceStateWarningType>("WarningEventSubType", "Warning Type", default(DaliDeviceWarningStateEventArgs.DeviceStateWarningType), WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The warning type to which this block should react to.", EventConfigurationCategory);

      PropertyErrorStates = new EnumBlockPropertyDescriptor<DaliDeviceErrorStateEventArgs.DeviceStateErrorType>("ErrorEventSubType", "Error Type", default(DaliDeviceErrorStateEventArgs.DeviceStateErrorType), WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The error type to which this block should react to.", EventConfigurationCategory);

      // Unlike the other enum properties, this one has an explicit default, so by default a block
      // observes all DALI devices.
      PropertyTargetOfBlock = new EnumBlockPropertyDescriptor<DaliObserverBlockTarget>("TargetOfBlock", "Block Target", DaliObserverBlockTarget.AllDaliDevices, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The target of the block, which contains the DALI devices that will be observed.", DeviceConfigurationCategory);

      // A single default DaliDevice instance, labelled "<not set>", is created here once for this
      // descriptor.
      PropertyDaliDevice = new SerializableBlockPropertyDescriptor<DaliDevice>("Device", "DALI Device", new DaliDevice(Guid.Empty, "<not set>"), WorkflowPropertyAccess.DesignTimeRuntimeReadable, "Select the device which should be observed.", DeviceConfigurationCategory);

      // Layout and group start with a null default. They are filled from a values list via
      // CreateGuidDescriptionPairProperty.
      PropertyLayout = new GuidDescriptionPairBlockPropertyDescriptor("Layout", "Layout", null, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The layout to be handled.", DeviceConfigurationCategory);

      PropertyDaliGroup = new GuidDescriptionPairBlockPropertyDescriptor("Group", "DALI Group", null, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The DALI group to be monitored.", DeviceConfigurationCategory);


      // The Enable and IsEnabled ports come from DeactivatableBlock, so this block can be switched
      // on and off at run time.
      var ports = new IPortDescriptor[]
      {
        DeactivatableBlock.Enable,
        DeactivatableBlock.IsEnabled,
        Source,
        EventCategory,
        EventSource,
        StatusChanged
      };

      // Only two descriptors are part of the type. The others are not listed here and reach a
      // block only through the create helpers.
      IList<BlockPropertyDescriptor> properties = new BlockPropertyDescriptor[]
      {
        PropertyDeviceState,
        PropertyTargetOfBlock
      };

      // Uses the BlockType overload without interchangeable inputs.
      Type = new BlockType("DaliObserver", "DALI Observer", false, ports, properties);
    }

    /// <summary>
    /// Creates the design-time device property from PropertyDaliDevice and locks free-text editing
    /// while still allowing the value to be unset.
    /// </summary>
    internal static IDesignTimeBlockProperty<DaliDevice> CreateSingleBallastProperty(IDesignTimeBlock owner, IList<DaliDevice> values = null)
    {
      // If the created instance is not an IDesignTimeBlockProperty<DaliDevice>, the method throws
      // ArgumentNullException rather than returning null.
      if (!(PropertyDaliDevice.CreateDesignTimeInstance(owner) is IDesignTimeBlockProperty<DaliDevice> property))
        throw new ArgumentNullException(nameof(property));

      property.CanEditText = false;
      property.CanUnsetValue = true;

      if (values != null)
      {
        ((DesignTimeBlockProperty<DaliDevice>)property).SetAvailableValues(values);
        // A list [A, B] preselects A, and an empty list sets the value to null. A null list leaves
        // both the choices and the value as the descriptor created them.
        property.Value = values.Count > 0 ? values[0] : null;
      }

      return property;
    }

    /// <summary>
    /// Does the same as the device helper, but takes the descriptor as an argument, so one method
    /// serves both PropertyLayout and PropertyDaliGroup.
    /// </summary>
    internal static ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> CreateGuidDescriptionPairProperty(GuidDescriptionPairBlockPropertyDescriptor descriptor, IDesignTimeBlock owner, IList<GuidDescriptionPair> values = null)
    {
      if (!(descriptor.CreateDesignTimeInstance(owner) is ValueDescriptionPairDesignTimeBlockProperty<GuidDescriptionPair> property))
        throw new ArgumentNullException(nameof(property));

      property.CanEditText = false;
      property.CanUnsetValue = true;

      if (values != null)
      {
        property.SetAvailableValues(values);
        // As above, a non-empty list preselects its first entry and an empty list clears the
        // value.
        if (values.Count > 0)
          property.Value = values[0];
        else
          property.Value = null;
      }
      return property;
    }
  }
}
