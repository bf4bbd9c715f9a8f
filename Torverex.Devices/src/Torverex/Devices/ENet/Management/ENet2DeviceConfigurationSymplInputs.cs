/*
 * Holds the configuration of eight device inputs, each described by an on threshold, an off
 * threshold, a digital slot and an event delta, on top of the shared Sympl configuration base. The
 * constructor passes the device info and send-command descriptor to the base class and then
 * registers all 32 property descriptors. After a configuration save, the override runs the base
 * hook and then clears the dirty flag of each of those 32 properties by name. The registration
 * list and the flag-clearing list therefore have to be kept in step by hand.
 */
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.ENet.Protocol;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// Provides the input configuration (thresholds, digital slots and event deltas) of eight inputs.
    /// </summary>
    /// <seealso cref="Torverex.Devices.ENet.Management.ENet2DeviceConfigurationSympl" />
    internal sealed class ENet2DeviceConfigurationSymplInputs : ENet2DeviceConfigurationSympl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ENet2DeviceConfigurationSymplInputs"/> class.
        /// </summary>
        /// <param name="currentDeviceInfo">The current device information.</param>
        /// <param name="sendCommandProperty">The send command property.</param>
        public ENet2DeviceConfigurationSymplInputs(ENetDeviceInfoECube currentDeviceInfo, StringPropertyDescriptor sendCommandProperty)
            : base(currentDeviceInfo, sendCommandProperty)
        {
            // Each input contributes four properties, registered in a fixed order: on threshold,
            // off threshold, digital slot, event delta. That block repeats for inputs 1 through 8,
            // giving 32 registrations with the base class.
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.ThresholdOn1Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.ThresholdOff1Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.DigitalSlot1Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.EventDelta1Property);
            // Input 2 follows the same four-property pattern as input 1, and so does every later
            // input.
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.ThresholdOn2Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.ThresholdOff2Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.DigitalSlot2Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.EventDelta2Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.ThresholdOn3Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.ThresholdOff3Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.DigitalSlot3Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.EventDelta3Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.ThresholdOn4Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.ThresholdOff4Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.DigitalSlot4Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.EventDelta4Property);
            // A descriptor added anywhere in this list also needs its own SetPropertyDirtyFlag
            // line in OnAfterSaveConfiguration, because that method names each property explicitly
            // rather than walking the registered set.
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.ThresholdOn5Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.ThresholdOff5Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.DigitalSlot5Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.EventDelta5Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.ThresholdOn6Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.ThresholdOff6Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.DigitalSlot6Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.EventDelta6Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.ThresholdOn7Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.ThresholdOff7Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.DigitalSlot7Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.EventDelta7Property);
            // Input 8 is the last block, so the registered set holds exactly 32 descriptors.
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.ThresholdOn8Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.ThresholdOff8Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.DigitalSlot8Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.EventDelta8Property);
        }

        /// <inheritdoc />
        protected override void OnAfterSaveConfiguration()
        {
            // The base post-save handling runs first, and the flags here are cleared only after it
            // returns. If it throws, every input flag keeps the value it had before the save.
            base.OnAfterSaveConfiguration();

            // The configuration was saved, so reset all the dirty flags.
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.ThresholdOn1Property, false);
            // Each of the 32 registered properties is cleared by name, in the same per-input order
            // as the constructor. Because there is no loop or shared list, a property that is
            // registered but not listed here would stay flagged after a save.
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.ThresholdOff1Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.DigitalSlot1Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.EventDelta1Property, false);

            // This group of four clears input 2's flags, and each group of four matches one
            // input's block in the constructor.
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.ThresholdOn2Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.ThresholdOff2Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.DigitalSlot2Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.EventDelta2Property, false);

            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.ThresholdOn3Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.ThresholdOff3Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.DigitalSlot3Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.EventDelta3Property, false);

            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.ThresholdOn4Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.ThresholdOff4Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.DigitalSlot4Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.EventDelta4Property, false);

            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.ThresholdOn5Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.ThresholdOff5Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.DigitalSlot5Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.EventDelta5Property, false);

            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.ThresholdOn6Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.ThresholdOff6Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.DigitalSlot6Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.EventDelta6Property, false);

            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.ThresholdOn7Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.ThresholdOff7Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.DigitalSlot7Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.EventDelta7Property, false);

            // Input 8 is the last group here. A ninth input would need both a registration block
            // in the constructor and a matching group of four calls here.
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.ThresholdOn8Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.ThresholdOff8Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.DigitalSlot8Property, false);
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.EventDelta8Property, false);
        }
    }
}
