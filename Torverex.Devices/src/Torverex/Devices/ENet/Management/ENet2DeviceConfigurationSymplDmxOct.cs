/*
 * Settings model with two groups of seven writable DMX port settings, labelled 01-04 and 05-08 in
 * their display names. The constructor registers all fourteen after the base constructor has
 * filled the base values, and the save hook clears their dirty flags after the base ones. The two
 * groups share the same attribute descriptions and default values. They differ only in their
 * descriptor objects and display names, so a value stored under one group's descriptor is separate
 * from the other group's.
 */
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// Every descriptor below is ReadWrite, so CanWrite lets each one be written once an adapter is
    /// attached.
    /// </summary>
    internal sealed class ENet2DeviceConfigurationSymplDmxOct : ENet2DeviceConfigurationSympl
    {
        #region Properties

        public static readonly PropertyDescriptor<int> Port01NumberOfChannelsProperty =
            new PropertyDescriptor<int>("Number of DMX channels 01-04", PropertyAccess.ReadWrite, true,
                AttributeDescriptions.DmxNumberOfChannels, 100);

        public static readonly PropertyDescriptor<int> Port01StartAddressProperty =
            new PropertyDescriptor<int>("DMX start address 01-04", PropertyAccess.ReadWrite, true,
                AttributeDescriptions.DmxStartAddress, 17);

        public static readonly PropertyDescriptor<int> Port01FallBackValueProperty =
            new PropertyDescriptor<int>("Fade to value on fault 01-04", PropertyAccess.ReadWrite, true,
                AttributeDescriptions.DmxFallBackValue, 180);

        public static readonly PropertyDescriptor<int> Port01DelayTimeProperty =
            new PropertyDescriptor<int>("Delay time to fault 01-04", PropertyAccess.ReadWrite, true,
                AttributeDescriptions.DmxDelayTime, 17);

        public static readonly PropertyDescriptor<int> Port01FadeTimeProperty =
            new PropertyDescriptor<int>("Fade time on fault 01-04", PropertyAccess.ReadWrite, true,
                AttributeDescriptions.DmxFadeTime, 176);

        /// <summary>
        /// Enum-typed setting, so the property holds SymplDmxStartupBehaviour values rather than
        /// ints like the settings above.
        /// </summary>
        public static readonly PropertyDescriptor<SymplDmxStartupBehaviour> Port01StartupBehaviourProperty =
            new PropertyDescriptor<SymplDmxStartupBehaviour>("Start mode at power on 01-04", PropertyAccess.ReadWrite, true,
            AttributeDescriptions.DmxStartupBehaviour, SymplDmxStartupBehaviour.HighImpedance);

        /// <summary>
        /// Enum-typed like the start mode above, and both groups use the same default offline
        /// behaviour.
        /// </summary>
        public static readonly PropertyDescriptor<SymplDmxOfflineBehaviour> Port01OfflineBehaviourProperty =
            new PropertyDescriptor<SymplDmxOfflineBehaviour>("Disconnected mode 01-04", PropertyAccess.ReadWrite, true,
            AttributeDescriptions.DmxOfflineBehaviour, SymplDmxOfflineBehaviour.HoldLastFrame);

        /// <summary>
        /// Uses the same attribute description and default as Port01NumberOfChannelsProperty; only
        /// the display name and the descriptor object differ.
        /// </summary>
        public static readonly PropertyDescriptor<int> Port02NumberOfChannelsProperty =
            new PropertyDescriptor<int>("Number of DMX channels 05-08", PropertyAccess.ReadWrite, true,
                AttributeDescriptions.DmxNumberOfChannels, 100);

        public static readonly PropertyDescriptor<int> Port02StartAddressProperty =
            new PropertyDescriptor<int>("DMX start address 05-08", PropertyAccess.ReadWrite, true,
                AttributeDescriptions.DmxStartAddress, 17);

        public static readonly PropertyDescriptor<int> Port02FallBackValueProperty =
            new PropertyDescriptor<int>("Fade to value on fault 05-08", PropertyAccess.ReadWrite, true,
                AttributeDescriptions.DmxFallBackValue, 180);

        public static readonly PropertyDescriptor<int> Port02DelayTimeProperty =
            new PropertyDescriptor<int>("Delay time to fault 05-08", PropertyAccess.ReadWrite, true,
                AttributeDescriptions.DmxDelayTime, 17);

        public static readonly PropertyDescriptor<int> Port02FadeTimeProperty =
            new PropertyDescriptor<int>("Fade time on fault 05-08", PropertyAccess.ReadWrite, true,
                AttributeDescriptions.DmxFadeTime, 176);

        public static readonly PropertyDescriptor<SymplDmxStartupBehaviour> Port02StartupBehaviourProperty =
            new PropertyDescriptor<SymplDmxStartupBehaviour>("Start mode at power on 05-08", PropertyAccess.ReadWrite, true,
            AttributeDescriptions.DmxStartupBehaviour, SymplDmxStartupBehaviour.HighImpedance);

        public static readonly PropertyDescriptor<SymplDmxOfflineBehaviour> Port02OfflineBehaviourProperty =
            new PropertyDescriptor<SymplDmxOfflineBehaviour>("Disconnected mode 05-08", PropertyAccess.ReadWrite, true,
            AttributeDescriptions.DmxOfflineBehaviour, SymplDmxOfflineBehaviour.HoldLastFrame);

        #endregion

        #region Construction and Disposing

        /// <summary>
        /// Activator.CreateInstance with an argument list binds only to public constructors. This
        /// one must therefore stay public with exactly these two parameters, even though the class
        /// is internal.
        /// </summary>
        public ENet2DeviceConfigurationSymplDmxOct(ENetDeviceInfoECube deviceInfo, StringPropertyDescriptor nameProperty)
            : base(deviceInfo, nameProperty)
        {
            // Access properties
            RegisterProperty(Port01NumberOfChannelsProperty);
            // Initialize ran inside the base constructor before any of these were registered, and
            // it sets none of them.
            RegisterProperty(Port01StartAddressProperty);
            RegisterProperty(Port01FallBackValueProperty);
            RegisterProperty(Port01DelayTimeProperty);
            RegisterProperty(Port01FadeTimeProperty);
            RegisterProperty(Port01StartupBehaviourProperty);
            RegisterProperty(Port01OfflineBehaviourProperty);
            // Port02 starts here, in the same order as Port01. Any descriptor added to this list
            // needs a matching entry in OnAfterSaveConfiguration.
            RegisterProperty(Port02NumberOfChannelsProperty);
            RegisterProperty(Port02StartAddressProperty);
            RegisterProperty(Port02FallBackValueProperty);
            RegisterProperty(Port02DelayTimeProperty);
            RegisterProperty(Port02FadeTimeProperty);
            RegisterProperty(Port02StartupBehaviourProperty);
            RegisterProperty(Port02OfflineBehaviourProperty);
        }

        /// <summary>
        /// StartSaveConfiguration calls this only when an adapter is attached, right after the
        /// adapter call returns.
        /// </summary>
        protected override void OnAfterSaveConfiguration()
        {
            // Base flags are cleared first, then all fourteen port flags, since the base clears
            // none of the port descriptors.
            base.OnAfterSaveConfiguration();
            SetPropertyDirtyFlag(Port01NumberOfChannelsProperty, false);
            SetPropertyDirtyFlag(Port01StartAddressProperty, false);
            SetPropertyDirtyFlag(Port01FallBackValueProperty, false);
            SetPropertyDirtyFlag(Port01DelayTimeProperty, false);
            SetPropertyDirtyFlag(Port01FadeTimeProperty, false);
            SetPropertyDirtyFlag(Port01StartupBehaviourProperty, false);
            SetPropertyDirtyFlag(Port01OfflineBehaviourProperty, false);
            // The second group mirrors the seven Port01 lines above.
            SetPropertyDirtyFlag(Port02NumberOfChannelsProperty, false);
            SetPropertyDirtyFlag(Port02StartAddressProperty, false);
            SetPropertyDirtyFlag(Port02FallBackValueProperty, false);
            SetPropertyDirtyFlag(Port02DelayTimeProperty, false);
            SetPropertyDirtyFlag(Port02FadeTimeProperty, false);
            SetPropertyDirtyFlag(Port02StartupBehaviourProperty, false);
            // This is the last Port02 flag; after it, every ReadWrite property this class adds is
            // clean again.
            SetPropertyDirtyFlag(Port02OfflineBehaviourProperty, false);
        }

        #endregion
    }
}
