using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.ENet;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// Configuration object for Symplight.
    /// </summary>
    internal sealed class ENet2DeviceConfigurationFX : ENet2DeviceConfigurationSympl
    {
        #region Properties

        /// <summary>
        /// Channel 1 value when device is offline.
        /// </summary>
        public static readonly PropertyDescriptor<int> Dmx1WhenOfflineProperty = new PropertyDescriptor<int>("Offline Behaviour Dmx1", PropertyAccess.AllAccess, true, "In case the device is unexpectedly offline, represents the intensity of channel 1 (range 0-100).", 100);

        /// <summary>
        /// Channel 1 value when device is booting.
        /// </summary>
        public static readonly PropertyDescriptor<int> Dmx1OnStartupProperty = new PropertyDescriptor<int>("Booting Behaviour Dmx1", PropertyAccess.AllAccess, true, "On device boot, represents the intensity of channel 1 (range 0-100).", 17);

        /// <summary>
        /// Channel 2 value when device is offline.
        /// </summary>
        public static readonly PropertyDescriptor<int> Dmx2WhenOfflineProperty = new PropertyDescriptor<int>("Offline Behaviour Dmx2", PropertyAccess.AllAccess, true, "In case the device is unexpectedly offline, represents the intensity of channel 2 (range 0-100).", 180);

        /// <summary>
        /// Channel 2 value when device is booting.
        /// </summary>
        public static readonly PropertyDescriptor<int> Dmx2OnStartupProperty = new PropertyDescriptor<int>("Booting Behaviour Dmx2", PropertyAccess.AllAccess, true, "On device boot, represents the intensity of channel 2 (range 0-100).", 17);

        /// <summary>
        /// Channel 3 value when device is offline.
        /// </summary>
        public static readonly PropertyDescriptor<int> Dmx3WhenOfflineProperty = new PropertyDescriptor<int>("Offline Behaviour Dmx3", PropertyAccess.AllAccess, true, "In case the device is unexpectedly offline, represents the intensity of channel 3 (range 0-100).", 176);

        /// <summary>
        /// Channel 3 value when device is booting.
        /// </summary>
        public static readonly PropertyDescriptor<int> Dmx3OnStartupProperty = new PropertyDescriptor<int>("Booting Behaviour Dmx3", PropertyAccess.AllAccess, true, "On device boot, represents the intensity of channel 3 (range 0-100).", 60);

        /// <summary>
        /// Channel 4 value when device is offline.
        /// </summary>
        public static readonly PropertyDescriptor<int> Dmx4WhenOfflineProperty = new PropertyDescriptor<int>("Offline Behaviour Dmx4", PropertyAccess.AllAccess, true, "In case the device is unexpectedly offline, represents the intensity of channel 4 (range 0-100).", 15);

        /// <summary>
        /// Behaviour when device is booting.
        /// </summary>
        public static readonly PropertyDescriptor<SymplDmxStartupBehaviour> dali1StartupBehaviourProperty = new PropertyDescriptor<SymplDmxStartupBehaviour>("Dali Startup Behaviour", PropertyAccess.AllAccess, true, "", SymplDmxStartupBehaviour.HighImpedance);

        /// <summary>
        /// Behaviour when device is offline.
        /// </summary>
        public static readonly PropertyDescriptor<SymplDmxOfflineBehaviour> dali1OfflineBehaviourProperty = new PropertyDescriptor<SymplDmxOfflineBehaviour>("Dali Offline Behaviour", PropertyAccess.AllAccess, true, "", SymplDmxOfflineBehaviour.HoldLastFrame);

        /// <summary>
        /// Second line channel 1 value when device is offline.
        /// </summary>
        public static readonly PropertyDescriptor<int> SecondDmx1WhenOfflineProperty = new PropertyDescriptor<int>("Second Offline Behaviour Dmx1", PropertyAccess.AllAccess, true, "In case the device is unexpectedly offline, represents the intensity of channel 1 (range 0-100).", 100);

        /// <summary>
        /// Second line channel 1 value when device is booting.
        /// </summary>
        public static readonly PropertyDescriptor<int> SecondDmx1OnStartupProperty = new PropertyDescriptor<int>("Second Booting Behaviour Dmx1", PropertyAccess.AllAccess, true, "On device boot, represents the intensity of channel 1 (range 0-100).", 17);

        /// <summary>
        /// Second line channel 2 value when device is offline.
        /// </summary>
        public static readonly PropertyDescriptor<int> SecondDmx2WhenOfflineProperty = new PropertyDescriptor<int>("Second Offline Behaviour Dmx2", PropertyAccess.AllAccess, true, "In case the device is unexpectedly offline, represents the intensity of channel 2 (range 0-100).", 180);

        /// <summary>
        /// Second line channel 2 value when device is booting.
        /// </summary>
        public static readonly PropertyDescriptor<int> SecondDmx2OnStartupProperty = new PropertyDescriptor<int>("Second Booting Behaviour Dmx2", PropertyAccess.AllAccess, true, "On device boot, represents the intensity of channel 2 (range 0-100).", 17);

        /// <summary>
        /// Second line channel 3 value when device is offline.
        /// </summary>
        public static readonly PropertyDescriptor<int> SecondDmx3WhenOfflineProperty = new PropertyDescriptor<int>("Second Offline Behaviour Dmx3", PropertyAccess.AllAccess, true, "In case the device is unexpectedly offline, represents the intensity of channel 3 (range 0-100).", 176);

        /// <summary>
        /// Second line channel 3 value when device is booting.
        /// </summary>
        public static readonly PropertyDescriptor<int> SecondDmx3OnStartupProperty = new PropertyDescriptor<int>("Second Booting Behaviour Dmx3", PropertyAccess.AllAccess, true, "On device boot, represents the intensity of channel 3 (range 0-100).", 60);

        /// <summary>
        /// Second line channel 4 value when device is offline.
        /// </summary>
        public static readonly PropertyDescriptor<int> SecondDmx4WhenOfflineProperty = new PropertyDescriptor<int>("Second Offline Behaviour Dmx4", PropertyAccess.AllAccess, true, "In case the device is unexpectedly offline, represents the intensity of channel 4 (range 0-100).", 15);

        /// <summary>
        /// Behaviour when device is booting.
        /// </summary>
        public static readonly PropertyDescriptor<SymplDmxStartupBehaviour> dali2StartupBehaviourProperty = new PropertyDescriptor<SymplDmxStartupBehaviour>("Second Dali Startup Behaviour", PropertyAccess.AllAccess, true, "", SymplDmxStartupBehaviour.HighImpedance);

        /// <summary>
        /// Behaviour when device is offline.
        /// </summary>
        public static readonly PropertyDescriptor<SymplDmxOfflineBehaviour> dali2OfflineBehaviourProperty = new PropertyDescriptor<SymplDmxOfflineBehaviour>("Second Dali Offline Behaviour", PropertyAccess.AllAccess, true, "", SymplDmxOfflineBehaviour.HoldLastFrame);

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a Symplight configuration object.
        /// </summary>
        /// <param name="info">Device information.</param>
        /// <param name="deviceTypeName">Name of the device type.</param>
        public ENet2DeviceConfigurationFX(ENetDeviceInfoECube info, StringPropertyDescriptor deviceTypeName)
            : base(info, deviceTypeName)
        {
            // Registers the first line's four channel levels, then its DALI startup and offline
            // behaviours, then the same set for the second line; the base configuration is built
            // before this body runs, so these are added after whatever the base registers.
            RegisterProperty(Dmx1WhenOfflineProperty);
            // Startup levels are registered for channels 1 to 3 only; channel 4 on either line has
            // an offline level but no booting level in this class.
            RegisterProperty(Dmx1OnStartupProperty);
            RegisterProperty(Dmx2WhenOfflineProperty);
            RegisterProperty(Dmx2OnStartupProperty);
            RegisterProperty(Dmx3WhenOfflineProperty);
            RegisterProperty(Dmx3OnStartupProperty);
            RegisterProperty(Dmx4WhenOfflineProperty);
            // The two DALI behaviour descriptors of each line carry an empty description text,
            // unlike the channel level descriptors.
            RegisterProperty(dali1StartupBehaviourProperty);
            RegisterProperty(dali1OfflineBehaviourProperty);
            // The second line uses its own descriptors whose display names begin with "Second", so
            // both lines can be registered side by side on one object without sharing a name.
            RegisterProperty(SecondDmx1WhenOfflineProperty);
            RegisterProperty(SecondDmx1OnStartupProperty);
            RegisterProperty(SecondDmx2WhenOfflineProperty);
            RegisterProperty(SecondDmx2OnStartupProperty);
            RegisterProperty(SecondDmx3WhenOfflineProperty);
            RegisterProperty(SecondDmx3OnStartupProperty);
            RegisterProperty(SecondDmx4WhenOfflineProperty);
            // Registering a descriptor here is what makes it part of this configuration; a
            // descriptor declared above but left out of this list would not be offered for this
            // device model.
            RegisterProperty(dali2StartupBehaviourProperty);
            RegisterProperty(dali2OfflineBehaviourProperty);
        }


        #endregion

        /// <summary>
        /// Internal processing for the post save configuration call.
        /// </summary>
        protected override void OnAfterSaveConfiguration()
        {
            // The base call runs first, so the base class clears its own properties before this
            // class clears the ones it added.
            base.OnAfterSaveConfiguration();
            // This list has to match the registration list in the constructor one for one; a
            // property registered there but left out here would stay marked as changed after a
            // successful save.
            SetPropertyDirtyFlag(Dmx1WhenOfflineProperty, false);
            SetPropertyDirtyFlag(Dmx1OnStartupProperty, false);
            SetPropertyDirtyFlag(Dmx2WhenOfflineProperty, false);
            SetPropertyDirtyFlag(Dmx2OnStartupProperty, false);
            SetPropertyDirtyFlag(Dmx3WhenOfflineProperty, false);
            SetPropertyDirtyFlag(Dmx3OnStartupProperty, false);
            SetPropertyDirtyFlag(Dmx4WhenOfflineProperty, false);
            // The enum-typed DALI behaviours are cleared the same way as the integer channel
            // levels.
            SetPropertyDirtyFlag(dali1StartupBehaviourProperty, false);
            SetPropertyDirtyFlag(dali1OfflineBehaviourProperty, false);
            // The second line's properties are separate descriptors and need their own calls;
            // clearing the first line's flags does not touch them.
            SetPropertyDirtyFlag(SecondDmx1WhenOfflineProperty, false);
            SetPropertyDirtyFlag(SecondDmx1OnStartupProperty, false);
            SetPropertyDirtyFlag(SecondDmx2WhenOfflineProperty, false);
            SetPropertyDirtyFlag(SecondDmx2OnStartupProperty, false);
            SetPropertyDirtyFlag(SecondDmx3WhenOfflineProperty, false);
            SetPropertyDirtyFlag(SecondDmx3OnStartupProperty, false);
            SetPropertyDirtyFlag(SecondDmx4WhenOfflineProperty, false);
            SetPropertyDirtyFlag(dali2StartupBehaviourProperty, false);
            // This is the last property registered in the constructor, so once it is cleared no
            // property added by this class still counts as changed.
            SetPropertyDirtyFlag(dali2OfflineBehaviourProperty, false);

        }
    }
}
