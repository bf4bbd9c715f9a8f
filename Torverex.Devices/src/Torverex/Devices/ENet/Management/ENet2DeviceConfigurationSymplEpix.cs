/*
 * Defines a two-port configuration as a set of static setting descriptors that the base
 * configuration class stores values for. The constructor passes each descriptor to
 * RegisterProperty, and OnAfterSaveConfiguration passes the same descriptors to
 * SetPropertyDirtyFlag with false once base save handling is done. The descriptors are shared by
 * every instance, while the values and changed flags go through the base calls for each instance.
 * Both methods walk the settings in one fixed order, port 1 then port 2, so each list can be
 * checked against the declarations by eye.
 */
using System.ComponentModel;
using Torverex.Devices.ENet.Protocol;
using Torverex.Contracts.Internal.Devices;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// The same two-port DMX and RDM settings as the plain DMX configuration, plus separate e:pix
    /// break and MAB timings per port. These descriptors are separate static instances even where
    /// names such as "BreakLength1" match the DMX class, so editing a default here does not change
    /// it there.
    /// </summary>
    internal sealed class ENet2DeviceConfigurationSymplEpix : ENet2DeviceConfigurationSympl
    {
        /// <summary>
        /// Microsecond timings. Per-port defaults are break 100 and MAB 17 for DMX, 180 and 17 for
        /// RDM, and 176 for the switch delay.
        /// </summary>
        public static readonly PropertyDescriptor<int> BreakLength1Property = new PropertyDescriptor<int>(
            displayName: "BreakLength1",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "DMX Break Length (us)",
            initialValue: 100);
        /// <summary>
        /// The displayName argument holds the setting's identifier-style name, while description
        /// holds the readable label with its unit. Port 2's twin has the same description, so only
        /// the name string tells the two ports apart.
        /// </summary>
        public static readonly PropertyDescriptor<int> MabLength1Property = new PropertyDescriptor<int>(
            displayName: "MabLength1",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "DMX MAB Length (us)",
            initialValue: 17);
        /// <summary>
        /// RDM break is its own registered setting, so changing the DMX break on this port leaves
        /// this value untouched, and the reverse.
        /// </summary>
        public static readonly PropertyDescriptor<int> RdmBreakLength1Property = new PropertyDescriptor<int>(
            displayName: "RdmBreakLength1",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "RDM Break Length (us)",
            initialValue: 180);
        /// <summary>
        /// This starts at the same 17 as the DMX MAB but is stored and saved separately, so the two
        /// can drift apart once either is edited.
        /// </summary>
        public static readonly PropertyDescriptor<int> RdmMabLength1Property = new PropertyDescriptor<int>(
            displayName: "RdmMabLength1",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "RDM MAB Length (us)",
            initialValue: 17);
        /// <summary>
        /// Like the other timings, this takes its unit from the description text, microseconds, and
        /// is a plain int with no range set here.
        /// </summary>
        public static readonly PropertyDescriptor<int> RdmSwitchDelay1Property = new PropertyDescriptor<int>(
            displayName: "RdmSwitchDelay1",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "RDM switch delay (us)",
            initialValue: 176);
        /// <summary>
        /// The e:pix defaults are shorter than the DMX ones: break 60 against 100, MAB 15 against
        /// 17.
        /// </summary>
        public static readonly PropertyDescriptor<int> EpixBreakLength1Property = new PropertyDescriptor<int>(
            displayName: "EpixBreakLength1",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "e:pix Break Length (us)",
            initialValue: 60);
        /// <summary>
        /// Pairs with the e:pix break above to give port 1 a third timing set beside DMX and RDM.
        /// </summary>
        public static readonly PropertyDescriptor<int> EpixMabLength1Property = new PropertyDescriptor<int>(
            displayName: "EpixMabLength1",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "e:pix MAB Length (us)",
            initialValue: 15);
        /// <summary>
        /// There is one start-up and one offline behaviour per port, not one per timing mode.
        /// </summary>
        public static readonly PropertyDescriptor<SymplDmxStartupBehaviour> StartupBehavior1Property = new PropertyDescriptor<SymplDmxStartupBehaviour>(
            displayName: "StartupBehavior1",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "Startup Behavior",
            initialValue: SymplDmxStartupBehaviour.HighImpedance);
        /// <summary>
        /// Start-up defaults to HighImpedance and offline defaults to HoldLastFrame, the same
        /// values used for port 2 below.
        /// </summary>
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
        /// Port 2 DMX MAB, default 17, separate from port 1's MabLength1 even though both share one
        /// description.
        /// </summary>
        public static readonly PropertyDescriptor<int> MabLength2Property = new PropertyDescriptor<int>(
            displayName: "MabLength2",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "DMX MAB Length (us)",
            initialValue: 17);
        /// <summary>
        /// Port 2 RDM break, default 180, the same as port 1 but changed on its own.
        /// </summary>
        public static readonly PropertyDescriptor<int> RdmBreakLength2Property = new PropertyDescriptor<int>(
            displayName: "RdmBreakLength2",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "RDM Break Length (us)",
            initialValue: 180);
        /// <summary>
        /// Port 2 RDM MAB, default 17.
        /// </summary>
        public static readonly PropertyDescriptor<int> RdmMabLength2Property = new PropertyDescriptor<int>(
            displayName: "RdmMabLength2",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "RDM MAB Length (us)",
            initialValue: 17);
        /// <summary>
        /// Port 2 switch delay, default 176 microseconds like port 1.
        /// </summary>
        public static readonly PropertyDescriptor<int> RdmSwitchDelay2Property = new PropertyDescriptor<int>(
            displayName: "RdmSwitchDelay2",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "RDM switch delay (us)",
            initialValue: 176);
        /// <summary>
        /// Port 2 e:pix timings, with the same 60 and 15 defaults as port 1.
        /// </summary>
        public static readonly PropertyDescriptor<int> EpixBreakLength2Property = new PropertyDescriptor<int>(
            displayName: "EpixBreakLength2",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "e:pix Break Length (us)",
            initialValue: 60);
        /// <summary>
        /// Port 2 e:pix MAB, default 15, registered and cleared right after its break twin.
        /// </summary>
        public static readonly PropertyDescriptor<int> EpixMabLength2Property = new PropertyDescriptor<int>(
            displayName: "EpixMabLength2",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "e:pix MAB Length (us)",
            initialValue: 15);
        /// <summary>
        /// Port 2 start-up behaviour, default HighImpedance, one value for all of this port's
        /// timing modes.
        /// </summary>
        public static readonly PropertyDescriptor<SymplDmxStartupBehaviour> StartupBehavior2Property = new PropertyDescriptor<SymplDmxStartupBehaviour>(
            displayName: "StartupBehavior2",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "Startup Behavior",
            initialValue: SymplDmxStartupBehaviour.HighImpedance);
        /// <summary>
        /// Port 2 offline behaviour, default HoldLastFrame; this is the last descriptor, and both
        /// lists below end with it.
        /// </summary>
        public static readonly PropertyDescriptor<SymplDmxOfflineBehaviour> OfflineBehavior2Property = new PropertyDescriptor<SymplDmxOfflineBehaviour>(
            displayName: "OfflineBehavior2",
            propertyAccess: PropertyAccess.ReadWrite,
            isPersistent: true,
            description: "Offline Behavior",
            initialValue: SymplDmxOfflineBehaviour.HoldLastFrame);

        /// <summary>
        /// Registers all eighteen descriptors, nine per port, in declaration order.
        /// OnAfterSaveConfiguration clears the same eighteen, so keep both lists in step when
        /// adding or removing a setting.
        /// </summary>
        public ENet2DeviceConfigurationSymplEpix(ENetDeviceInfoECube deviceInfo, StringPropertyDescriptor nameProperty) : base(deviceInfo, nameProperty)
        {
            // The base constructor has already run by the time this body starts, so these
            // registrations follow whatever the base class registered for itself.
            base.RegisterProperty(BreakLength1Property);
            base.RegisterProperty(MabLength1Property);
            base.RegisterProperty(RdmBreakLength1Property);
            base.RegisterProperty(RdmMabLength1Property);
            base.RegisterProperty(RdmSwitchDelay1Property);
            // The e:pix pair sits between the RDM switch delay and the behaviours, matching where
            // the fields are declared.
            base.RegisterProperty(EpixBreakLength1Property);
            base.RegisterProperty(EpixMabLength1Property);
            base.RegisterProperty(StartupBehavior1Property);
            base.RegisterProperty(OfflineBehavior1Property);
            // Port 2 starts here, in the same order of nine settings as port 1 above.
            base.RegisterProperty(BreakLength2Property);
            base.RegisterProperty(MabLength2Property);
            base.RegisterProperty(RdmBreakLength2Property);
            base.RegisterProperty(RdmMabLength2Property);
            base.RegisterProperty(RdmSwitchDelay2Property);
            // Port 2's e:pix pair, placed to mirror port 1's.
            base.RegisterProperty(EpixBreakLength2Property);
            base.RegisterProperty(EpixMabLength2Property);
            base.RegisterProperty(StartupBehavior2Property);
            // Final registration; the flag-clearing list ends with the same descriptor.
            base.RegisterProperty(OfflineBehavior2Property);
        }

        /// <summary>
        /// Base save handling runs first, then each setting declared here has its changed flag
        /// reset. A saved setting missing from this list would still read as changed after saving.
        /// </summary>
        protected override void OnAfterSaveConfiguration()
        {
            // Calling the base first means the base class's own settings are cleared before these,
            // so the flags end up reset whatever order the base uses.
            base.OnAfterSaveConfiguration();

            // Passing false clears the changed flag for the given descriptor only; the stored
            // value is not touched by this call.
            base.SetPropertyDirtyFlag(BreakLength1Property, false);
            base.SetPropertyDirtyFlag(MabLength1Property, false);
            base.SetPropertyDirtyFlag(RdmBreakLength1Property, false);
            base.SetPropertyDirtyFlag(RdmMabLength1Property, false);
            base.SetPropertyDirtyFlag(RdmSwitchDelay1Property, false);
            // The e:pix entries are the two per port that the plain DMX configuration's list does
            // not have.
            base.SetPropertyDirtyFlag(EpixBreakLength1Property, false);
            base.SetPropertyDirtyFlag(EpixMabLength1Property, false);
            base.SetPropertyDirtyFlag(StartupBehavior1Property, false);
            base.SetPropertyDirtyFlag(OfflineBehavior1Property, false);
            // Port 2 flags, in the same order the constructor registered them.
            base.SetPropertyDirtyFlag(BreakLength2Property, false);
            base.SetPropertyDirtyFlag(MabLength2Property, false);
            base.SetPropertyDirtyFlag(RdmBreakLength2Property, false);
            base.SetPropertyDirtyFlag(RdmMabLength2Property, false);
            base.SetPropertyDirtyFlag(RdmSwitchDelay2Property, false);
            // Port 2's e:pix pair, matching the constructor's two registrations for it.
            base.SetPropertyDirtyFlag(EpixBreakLength2Property, false);
            base.SetPropertyDirtyFlag(EpixMabLength2Property, false);
            base.SetPropertyDirtyFlag(StartupBehavior2Property, false);
            // Last entry; the count here, eighteen, should equal the number of RegisterProperty
            // calls above.
            base.SetPropertyDirtyFlag(OfflineBehavior2Property, false);
        }
    }
}
