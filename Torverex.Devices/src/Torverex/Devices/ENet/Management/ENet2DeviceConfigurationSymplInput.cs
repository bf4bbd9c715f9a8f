/*
 * Holds the configuration of a Sympl input device as eight numbered sets of four properties each:
 * an on threshold, an off threshold, a digital slot and an event delta, all taken from
 * ENet2DeviceConfigurationSymplInputProperties. The constructor passes the device info and name
 * descriptor to the base class, then registers all 32 descriptors with it. After a save, the
 * override lets the base hook run and then clears the dirty flag on those same 32 descriptors, so
 * the constructor and the save hook must list the same properties.
 */
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.ENet.Protocol;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// The configuration object for a Sympl-based input device.
    /// </summary>
    internal sealed class ENet2DeviceConfigurationSymplInput 
        : ENet2DeviceConfigurationSympl
    {
        /// <summary>
        /// Both arguments go unchanged to ENet2DeviceConfigurationSympl, and this class adds its
        /// own properties on top of whatever the base registers. Registration runs from set 1 to
        /// set 8, and inside each set always in the order on threshold, off threshold, digital
        /// slot, event delta.
        /// </summary>
        public ENet2DeviceConfigurationSymplInput(ENetDeviceInfoECube deviceInfo, StringPropertyDescriptor nameProperty)
            : base(deviceInfo, nameProperty)
        {
            // Set 1; every set uses descriptors whose names end in the set number, so set n pairs
            // ThresholdOn n, ThresholdOff n, DigitalSlot n and EventDelta n.
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.ThresholdOn1Property);
			RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.ThresholdOff1Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.DigitalSlot1Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.EventDelta1Property);
			
		    // Sets 2 to 8 repeat the pattern of set 1; a new set would need its four descriptors
		    // registered here and cleared again in OnAfterSaveConfiguration.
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
			
		    RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.ThresholdOn8Property);
			RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.ThresholdOff8Property);
			RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.DigitalSlot8Property);
			// Set 8 is the last; 8 sets of 4 properties give the 32 registrations this constructor
			// makes.
			RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.EventDelta8Property);
        }

        /// <summary>
        /// Save hook that resets the dirty state of every property this class registered, walking
        /// them in the same order as the constructor.
        /// </summary>
        protected override void OnAfterSaveConfiguration()
        {
            // The base hook runs first, so whatever it does for the properties it owns is finished
            // before these flags are cleared.
            base.OnAfterSaveConfiguration();
			// Passing false clears the flag; each of the 32 calls names one descriptor registered
			// in the constructor, and a registered property left out here would not have its flag
			// cleared by this override.
			SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.ThresholdOn1Property, false);
			SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.ThresholdOff1Property, false);
			SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.DigitalSlot1Property, false);
			SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.EventDelta1Property, false);
				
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
				
			SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.ThresholdOn8Property, false);
			SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.ThresholdOff8Property, false);
			SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.DigitalSlot8Property, false);
			// Last of the 32 calls, matching the final registration in the constructor.
			SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.EventDelta8Property, false);
		}
    }
}
