/*
 * Holds the persistent, writable settings of a two-port DMX device as two identical groups of
 * seven, with suffix 1 and suffix 2. Each group has DMX break and MAB lengths, RDM break, MAB and
 * switch-delay timings in microseconds, and startup and offline behaviour. The constructor
 * registers all fourteen descriptors with the base configuration, and the save hook sets each
 * one's dirty flag to false after the base's own post-save step. To add a setting, declare it,
 * register it in the constructor and add it to the save hook; otherwise its dirty flag is not
 * reset here after a save.
 */
using System.ComponentModel;
using Torverex.Devices.ENet.Protocol;
using Torverex.Contracts.Internal.Devices;

namespace Torverex.Devices.ENet.Management
{
    internal sealed class ENet2DeviceConfigurationSymplDmx : ENet2DeviceConfigurationSympl
    {
        /// <summary>
        /// These descriptors are static, so every instance of this class registers the same
        /// objects, and each device's values are reached through them. Port 1's DMX break defaults
        /// to 100 us.
        /// </summary>
        public static readonly PropertyDescriptor<int> BreakLength1Property = new PropertyDescriptor<int>(
            displayName: "BreakLength1",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "DMX Break Length (us)",
            initialValue: 100);

        public static readonly PropertyDescriptor<int> MabLength1Property = new PropertyDescriptor<int>(
            displayName: "MabLength1",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "DMX MAB Length (us)",
            initialValue: 17);

        /// <summary>
        /// RDM gets its own break and MAB timings, separate from the DMX ones. Here the break
        /// defaults to 180 us rather than DMX's 100 us, so the two kinds of traffic can be tuned
        /// independently.
        /// </summary>
        public static readonly PropertyDescriptor<int> RdmBreakLength1Property = new PropertyDescriptor<int>(
            displayName: "RdmBreakLength1",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "RDM Break Length (us)",
            initialValue: 180);

        public static readonly PropertyDescriptor<int> RdmMabLength1Property = new PropertyDescriptor<int>(
            displayName: "RdmMabLength1",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "RDM MAB Length (us)",
            initialValue: 17);

        /// <summary>
        /// Defaults to 176 us and is kept per port like the other timings.
        /// </summary>
        public static readonly PropertyDescriptor<int> RdmSwitchDelay1Property = new PropertyDescriptor<int>(
            displayName: "RdmSwitchDelay1",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "RDM switch delay (us)",
            initialValue: 176);

        /// <summary>
        /// Both behaviour settings are enum-typed, so only the values of the startup and offline
        /// behaviour enums can be stored. Port 1 starts as HighImpedance and goes offline as
        /// HoldLastFrame.
        /// </summary>
        public static readonly PropertyDescriptor<SymplDmxStartupBehaviour> StartupBehavior1Property = new PropertyDescriptor<SymplDmxStartupBehaviour>(
            displayName: "StartupBehavior1",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "Startup Behavior",
            initialValue: SymplDmxStartupBehaviour.HighImpedance);

        public static readonly PropertyDescriptor<SymplDmxOfflineBehaviour> OfflineBehavior1Property = new PropertyDescriptor<SymplDmxOfflineBehaviour>(
            displayName: "OfflineBehavior1",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "Offline Behavior",
            initialValue: SymplDmxOfflineBehaviour.HoldLastFrame);

        // Second port's versions of the above.
        public static readonly PropertyDescriptor<int> BreakLength2Property = new PropertyDescriptor<int>(
            displayName: "BreakLength2",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "DMX Break Length (us)",
            initialValue: 100);
        /// <summary>
        /// Port 2 repeats port 1's defaults: break 100, MAB 17, RDM break 180, RDM MAB 17 and
        /// switch delay 176. Because they are separate descriptors, changing one port's default or
        /// value does not touch the other.
        /// </summary>
        public static readonly PropertyDescriptor<int> MabLength2Property = new PropertyDescriptor<int>(
            displayName: "MabLength2",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "DMX MAB Length (us)",
            initialValue: 17);
        /// <summary>
        /// Port 2's RDM break, 180 us by default like port 1.
        /// </summary>
        public static readonly PropertyDescriptor<int> RdmBreakLength2Property = new PropertyDescriptor<int>(
            displayName: "RdmBreakLength2",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "RDM Break Length (us)",
            initialValue: 180);
        public static readonly PropertyDescriptor<int> RdmMabLength2Property = new PropertyDescriptor<int>(
            displayName: "RdmMabLength2",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "RDM MAB Length (us)",
            initialValue: 17);
        /// <summary>
        /// Port 2's RDM switch delay, 176 us by default.
        /// </summary>
        public static readonly PropertyDescriptor<int> RdmSwitchDelay2Property = new PropertyDescriptor<int>(
            displayName: "RdmSwitchDelay2",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "RDM switch delay (us)",
            initialValue: 176);
        /// <summary>
        /// Port 2's startup behaviour, HighImpedance by default.
        /// </summary>
        public static readonly PropertyDescriptor<SymplDmxStartupBehaviour> StartupBehavior2Property = new PropertyDescriptor<SymplDmxStartupBehaviour>(
            displayName: "StartupBehavior2",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "Startup Behavior",
            initialValue: SymplDmxStartupBehaviour.HighImpedance);
        /// <summary>
        /// Port 2's offline behaviour, HoldLastFrame by default.
        /// </summary>
        public static readonly PropertyDescriptor<SymplDmxOfflineBehaviour> OfflineBehavior2Property = new PropertyDescriptor<SymplDmxOfflineBehaviour>(
            displayName: "OfflineBehavior2",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "Offline Behavior",
            initialValue: SymplDmxOfflineBehaviour.HoldLastFrame);

        /// <summary>
        /// The base constructor runs before this body, so the base's own properties exist before
        /// the fourteen port settings are added.
        /// </summary>
        public ENet2DeviceConfigurationSymplDmx(ENetDeviceInfoECube deviceInfo, StringPropertyDescriptor nameProperty) : base(deviceInfo, nameProperty)
        {
            // Registered port 1 first, then port 2, each in the same order as the declarations.
            // Keeping this list matched with the save hook below keeps every setting's dirty flag
            // handled.
            base.RegisterProperty(BreakLength1Property);
            base.RegisterProperty(MabLength1Property);
            base.RegisterProperty(RdmBreakLength1Property);
            base.RegisterProperty(RdmMabLength1Property);
            base.RegisterProperty(RdmSwitchDelay1Property);
            base.RegisterProperty(StartupBehavior1Property);
            base.RegisterProperty(OfflineBehavior1Property);
            base.RegisterProperty(BreakLength2Property);
            base.RegisterProperty(MabLength2Property);
            base.RegisterProperty(RdmBreakLength2Property);
            base.RegisterProperty(RdmMabLength2Property);
            base.RegisterProperty(RdmSwitchDelay2Property);
            base.RegisterProperty(StartupBehavior2Property);
            base.RegisterProperty(OfflineBehavior2Property);
        }

        /// <summary>
        /// Runs after a configuration save and sets the dirty flag to false for each of the
        /// fourteen port settings.
        /// </summary>
        protected override void OnAfterSaveConfiguration()
        {
            // The base's post-save handling runs first, and only then are this class's own flags
            // set to false.
            base.OnAfterSaveConfiguration();

            base.SetPropertyDirtyFlag(BreakLength1Property, false);
            base.SetPropertyDirtyFlag(MabLength1Property, false);
            base.SetPropertyDirtyFlag(RdmBreakLength1Property, false);
            base.SetPropertyDirtyFlag(RdmMabLength1Property, false);
            base.SetPropertyDirtyFlag(RdmSwitchDelay1Property, false);
            base.SetPropertyDirtyFlag(StartupBehavior1Property, false);
            base.SetPropertyDirtyFlag(OfflineBehavior1Property, false);
            base.SetPropertyDirtyFlag(BreakLength2Property, false);
            base.SetPropertyDirtyFlag(MabLength2Property, false);
            base.SetPropertyDirtyFlag(RdmBreakLength2Property, false);
            base.SetPropertyDirtyFlag(RdmMabLength2Property, false);
            base.SetPropertyDirtyFlag(RdmSwitchDelay2Property, false);
            base.SetPropertyDirtyFlag(StartupBehavior2Property, false);
            base.SetPropertyDirtyFlag(OfflineBehavior2Property, false);
        }
    }
}
