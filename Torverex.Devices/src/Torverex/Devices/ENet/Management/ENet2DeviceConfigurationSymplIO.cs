/*
 * Attaches eight numbered groups of settings to the Sympl configuration, each group holding an on
 * threshold, an off threshold, a digital slot and an event delta. The class declares no
 * descriptors of its own and reuses the static ones held by
 * ENet2DeviceConfigurationSymplInputProperties, so every instance registers the same shared
 * descriptor objects. The constructor registers the 32 descriptors after the base constructor has
 * run. OnAfterSaveConfiguration clears the dirty flag of exactly the same 32 after the base
 * post-save step.
 */
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.ENet;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// Configuration object for Symplight.
    /// </summary>
    internal sealed class ENet2DeviceConfigurationSymplIO : ENet2DeviceConfigurationSympl
    {
        #region Constructor

        /// <summary>
        /// Creates a Symplight configuration object.
        /// </summary>
        /// <param name="info">Device information.</param>
        /// <param name="deviceTypeName">Name of the device type.</param>
        public ENet2DeviceConfigurationSymplIO(ENetDeviceInfoECube info, StringPropertyDescriptor deviceTypeName)
            : base(info, deviceTypeName)
        {
            // Group 1 comes first, and every group keeps the fixed order ThresholdOn,
            // ThresholdOff, DigitalSlot, EventDelta, which keeps this list line for line parallel
            // with the dirty-flag list in OnAfterSaveConfiguration.
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.ThresholdOn1Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.ThresholdOff1Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.DigitalSlot1Property);
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.EventDelta1Property);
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
            // Groups 5 to 8 continue the same pattern; the numeric suffix in each descriptor name
            // is the group number, running from 1 to 8 with no gaps.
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
            // This is the last registration. A ninth group would need four new registrations here
            // and four matching dirty-flag clears below; otherwise its settings would be
            // registered but never cleared by this method after a save.
            RegisterProperty(ENet2DeviceConfigurationSymplInputProperties.EventDelta8Property);
        }


        #endregion

        /// <summary>
        /// Internal processing for the post save configuration call.
        /// </summary>
        protected override void OnAfterSaveConfiguration()
        {
            // The base post-save processing runs before any flag is cleared, so the base class's
            // flags are handled first and the 32 group settings afterwards.
            base.OnAfterSaveConfiguration();
            // The clears walk the groups in the same order as the constructor's registrations and
            // pass false every time, so all 32 settings end with the flag off, whichever of them
            // were edited.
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
            // This is the last of the 32 clears; the method has no branch or early exit, so every
            // flag in the list is reset on each call.
            SetPropertyDirtyFlag(ENet2DeviceConfigurationSymplInputProperties.EventDelta8Property, false);
        }
    }
}
