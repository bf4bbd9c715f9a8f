/*
 * Declares the settings of a SYMPL DMX configuration with two outputs. Each output gets six static
 * descriptors: break length, Mab length, frame rate, idle frame rate, startup behaviour and
 * offline behaviour, each with its own default. The constructor registers all twelve on each new
 * instance. The descriptors are shared statics, while registration ties them to that instance.
 * After a save, the override lets the base class run first, then clears the dirty flag of each of
 * the twelve properties.
 */
namespace Torverex.Devices.ENet.Management
{
    using Torverex.Contracts.Internal.Devices;
    using Torverex.Devices.ENet.Protocol;

    /// <summary>
    ///     Device configuration of a SYMPL ENet DMX-512 Device
    /// </summary>
    internal sealed class ENet2DeviceConfigurationSymplDmx : ENet2DeviceConfigurationSympl
    {
        /// <summary>
        ///     Creates a new instance of the ENet2DeviceConfigurationSymplDmx class
        /// </summary>
        /// <param name="deviceInfo">Device Information about the corresponding device</param>
        /// <param name="nameProperty">Name property descriptor</param>
        public ENet2DeviceConfigurationSymplDmx(ENetDeviceInfoECube deviceInfo, StringPropertyDescriptor nameProperty)
            : base(deviceInfo, nameProperty)
        {
            // Output 1 is registered first, then output 2. Each type argument matches its
            // descriptor's declared type: int for the four timing values, and the enum types for
            // the two behaviours.
            this.RegisterProperty<int>(BreakLength1Property);
            this.RegisterProperty<int>(MabLength1Property);
            this.RegisterProperty<int>(FrameRate1Property);
            this.RegisterProperty<int>(IdleFrameRate1Property);
            this.RegisterProperty<SymplDmxStartupBehaviour>(StartupBehavior1Property);
            this.RegisterProperty<SymplDmxOfflineBehaviour>(OfflineBehavior1Property);
            // Output 2 repeats the same six kinds of setting through separate descriptors, so each
            // output holds its own values even though both start from identical defaults.
            this.RegisterProperty<int>(BreakLength2Property);
            this.RegisterProperty<int>(MabLength2Property);
            this.RegisterProperty<int>(FrameRate2Property);
            this.RegisterProperty<int>(IdleFrameRate2Property);
            this.RegisterProperty<SymplDmxStartupBehaviour>(StartupBehavior2Property);
            this.RegisterProperty<SymplDmxOfflineBehaviour>(OfflineBehavior2Property);
        }

        /// <summary>
        /// The arguments are the name string, read-write access, a flag and the description string,
        /// followed by the initial value, here a break length of 100. The relay descriptors pass
        /// that flag slot by name as isPersistent.
        /// </summary>
        public static readonly PropertyDescriptor<int> BreakLength1Property = new PropertyDescriptor<int>(StringTable.Get(79236), PropertyAccess.ReadWrite, true, StringTable.Get(48967), 100);
        /// <summary>
        /// The Mab length defaults to 17. Its description key, 49010, is also used by output 2, so
        /// both outputs share one description text while their names differ.
        /// </summary>
        public static readonly PropertyDescriptor<int> MabLength1Property = new PropertyDescriptor<int>(StringTable.Get(79261), PropertyAccess.ReadWrite, true, StringTable.Get(49010), 17);
        /// <summary>
        /// The frame rate defaults to 60 and the idle frame rate to 15, so an unconfigured output's
        /// idle rate is a quarter of its frame rate.
        /// </summary>
        public static readonly PropertyDescriptor<int> FrameRate1Property = new PropertyDescriptor<int>(StringTable.Get(79638), PropertyAccess.ReadWrite, true, StringTable.Get(61482), 60);
        public static readonly PropertyDescriptor<int> IdleFrameRate1Property = new PropertyDescriptor<int>(StringTable.Get(79671), PropertyAccess.ReadWrite, true, StringTable.Get(61529), 15);

        /// <summary>
        ///     Gets the SYMPL-specific DMX startup behavior of the first DMX512 output
        /// </summary>
        public static readonly PropertyDescriptor<SymplDmxStartupBehaviour> StartupBehavior1Property = new PropertyDescriptor<SymplDmxStartupBehaviour>(StringTable.Get(79371), PropertyAccess.ReadWrite, true, StringTable.Get(49131), SymplDmxStartupBehaviour.HighImpedance);

        /// <summary>
        ///     Gets the SYMPL-specific DMX offline behavior of the first DMX512 output
        /// </summary>
        public static readonly PropertyDescriptor<SymplDmxOfflineBehaviour> OfflineBehavior1Property = new PropertyDescriptor<SymplDmxOfflineBehaviour>(StringTable.Get(79404), PropertyAccess.ReadWrite, true, StringTable.Get(49164), SymplDmxOfflineBehaviour.HoldLastFrame);

        /// <summary>
        /// Output 2 copies all of output 1's defaults (100, 17, 60, 15, HighImpedance,
        /// HoldLastFrame). Only the first StringTable key of each descriptor differs.
        /// </summary>
        public static readonly PropertyDescriptor<int> BreakLength2Property = new PropertyDescriptor<int>(StringTable.Get(79437), PropertyAccess.ReadWrite, true, StringTable.Get(48967), 100);
        public static readonly PropertyDescriptor<int> MabLength2Property = new PropertyDescriptor<int>(StringTable.Get(79462), PropertyAccess.ReadWrite, true, StringTable.Get(49010), 17);
        public static readonly PropertyDescriptor<int> FrameRate2Property = new PropertyDescriptor<int>(StringTable.Get(79700), PropertyAccess.ReadWrite, true, StringTable.Get(61482), 60);
        public static readonly PropertyDescriptor<int> IdleFrameRate2Property = new PropertyDescriptor<int>(StringTable.Get(79733), PropertyAccess.ReadWrite, true, StringTable.Get(61529), 15);

        /// <summary>
        ///     Gets the SYMPL-specific DMX startup behavior of the second DMX512 output
        /// </summary>
        public static readonly PropertyDescriptor<SymplDmxStartupBehaviour> StartupBehavior2Property = new PropertyDescriptor<SymplDmxStartupBehaviour>(StringTable.Get(79572), PropertyAccess.ReadWrite, true, StringTable.Get(49131), SymplDmxStartupBehaviour.HighImpedance);

        /// <summary>
        ///     Gets the SYMPL-specific DMX offline behavior of the second DMX512 output
        /// </summary>
        public static readonly PropertyDescriptor<SymplDmxOfflineBehaviour> OfflineBehavior2Property = new PropertyDescriptor<SymplDmxOfflineBehaviour>(StringTable.Get(79605), PropertyAccess.ReadWrite, true, StringTable.Get(49164), SymplDmxOfflineBehaviour.HoldLastFrame);

        /// <summary>
        ///     Saves the part of the configuration which is handled directly by the device configuration manager
        /// </summary>
        protected override void OnAfterSaveConfiguration()
        {
            // The base handling completes before any of this class's flags are cleared.
            base.OnAfterSaveConfiguration();
            // Flags are cleared in the same order the constructor registers the properties. A
            // property added to the constructor is not cleared here unless a matching call is
            // added.
            this.SetPropertyDirtyFlag(BreakLength1Property, dirty: false);
            this.SetPropertyDirtyFlag(MabLength1Property, dirty: false);
            this.SetPropertyDirtyFlag(FrameRate1Property, dirty: false);
            this.SetPropertyDirtyFlag(IdleFrameRate1Property, dirty: false);
            this.SetPropertyDirtyFlag(StartupBehavior1Property, dirty: false);
            this.SetPropertyDirtyFlag(OfflineBehavior1Property, dirty: false);
            // Output 2's six flags follow, so every property registered in the constructor has a
            // matching call.
            this.SetPropertyDirtyFlag(BreakLength2Property, dirty: false);
            this.SetPropertyDirtyFlag(MabLength2Property, dirty: false);
            this.SetPropertyDirtyFlag(FrameRate2Property, dirty: false);
            this.SetPropertyDirtyFlag(IdleFrameRate2Property, dirty: false);
            this.SetPropertyDirtyFlag(StartupBehavior2Property, dirty: false);
            this.SetPropertyDirtyFlag(OfflineBehavior2Property, dirty: false);
        }
    }
}
