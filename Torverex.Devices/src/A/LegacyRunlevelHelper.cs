using Torverex.Contracts.Internal.EventArgs;
namespace A
{
    using System;
    using Torverex.Base;
    using Torverex.Base.Devices;
    using Torverex.Base.Protection;
    using Torverex.Base.Utils;
    using Torverex.Contracts.Internal.Common;
    using Torverex.Contracts.Internal.Devices;
    using Torverex.Devices.ENet.Management;
    using Torverex.Devices.ENet.Protocol;

    /// <summary>
    /// Tracks whether the device is in the bootloader or app level
    /// </summary>
    sealed class LegacyRunlevelHelper : LiveDeviceHelper
    {
        /// <summary>
        /// Flag indicating the runlevel property handler has been hooked
        /// </summary>
        bool runlevelHooked;

        /// <summary>
        /// Cached Bootloader value
        /// </summary>
        ENetDeviceInfoButlerXtRunlevel H = ENetDeviceInfoButlerXtRunlevel.Application;

        /// <summary>
        /// Protection Service
        /// </summary>
        readonly Torverex.Base.Protection.IProtectionService protectionService = Torverex.Base.IoC.Get<Torverex.Base.Protection.IProtectionService>();

        /// <summary>
        /// Add listener for runlevel property value changed event.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<ENetDeviceInfoButlerXtRunlevel>> RunlevelChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="helper">helper instance to use</param>
        public LegacyRunlevelHelper(EZA helper)
            : base(helper)
        {
        }

        /// <summary>
        /// Gets the state of the live Butler/XT device
        /// </summary>
        /// <param name="device">device instance to use</param>
        /// <param name="user">flag indicating whether the license check is skipped</param>
        /// <returns>state of the live device</returns>
        internal EWA GetDeviceState(out RemoteENet2DeviceLegacy device, bool user = false)
        {
            // The out parameter is null on every path that does not come through GetLiveDevice, so
            // callers must test the state and not the device.
            device = null;

            // Check for required license for Sympholight
            Torverex.Base.Protection.LicenseLevel licenseLevel = protectionService.LicenseLevel;
            // When user is true the licence check is skipped and the remaining checks still apply.
            if (!user)
            if (licenseLevel < LicenseLevel.Sympholight2)
            {
                return EWA.K;
            }

            #region Handle initial state query

            // Once a non-Application runlevel is cached, the device is no longer queried here.
            // Only HandleRunlevelChange can bring this back to Application.
            if (H == ENetDeviceInfoButlerXtRunlevel.Application)
            {

                // A non-null result means this thread now holds the helper's processing lock.
                // Every path below either ends it with UpdateWaitConnected or returns EWA.H, in
                // which case the caller must call Release.
                device = GetLiveDevice<RemoteENet2DeviceLegacy>();

                // The property subscription is made only once, on the first device seen. After
                // that, runlevel changes arrive through HandleRunlevelChange.
                if (!runlevelHooked && device != null)
                {
                    runlevelHooked = true;
                    // A device whose configuration lacks the runlevel property is treated as
                    // running the application.
                    H = device.DeviceConfiguration.HasProperty(ENet2DeviceConfigurationLegacy.RunlevelProperty) ? device.DeviceConfiguration.GetPropertyValue<ENetDeviceInfoButlerXtRunlevel>(ENet2DeviceConfigurationLegacy.RunlevelProperty) : ENetDeviceInfoButlerXtRunlevel.Application;

                    device.DeviceConfiguration.Changed += HandleRunlevelChange;

                    var bootloader = H != ENetDeviceInfoButlerXtRunlevel.Application;
                    if (bootloader)
                    {
                        if (RunlevelChanged != null)
                        {
                            // The initial runlevel is reported as a change from value 1 to the
                            // cached value, so listeners see a transition even on the first query.
                            RunlevelChanged(this, new ValueChangedEventArgs<ENetDeviceInfoButlerXtRunlevel>((ENetDeviceInfoButlerXtRunlevel)1, H));
                        }
                        // Processing is ended before returning, because the caller gets no usable
                        // device in the bootloader case.
                        UpdateWaitConnected();
                        return EWA.I;
                    }
                }

                if (device != null)
                {
                    if (device.IsConnected)
                    {
                        // Processing stays held here, and the caller must call Release when done
                        // with the device.
                        return EWA.H; //The device is connected and not in the bootloader
                    }

                    // Ensure that we signal waiters that the device is offline
                    UpdateWaitConnected();
                    // The same state is returned whether the device is offline or not found at
                    // all.
                    return EWA.E;
                }

                // Not found
                return EWA.E;
            }

            // In bootloader
            else
            {
                // Cached bootloader state: no device is acquired and no lock is held, so the
                // caller must not call Release.
                return EWA.I;
            }

            #endregion
        }

        /// <summary>
        /// Must be called after use to restore availability of the helper
        /// </summary>
        internal void Release()
        {
            // Ends processing and wakes threads waiting in the base helper. Calling it when
            // nothing is being processed has no effect on the state.
            UpdateWaitConnected();
        }

        /// <summary>
        /// Handles runlevel value changes from the device
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">event parameters</param>
        void HandleRunlevelChange(object sender, ValueEventArgs<PropertyDescriptorBase> e)
        {
            // The Changed event fires for every configuration property, so all others are ignored.
            if (e.Value == ENet2DeviceConfigurationLegacy.RunlevelProperty)
            {
                ENetDeviceInfoButlerXtRunlevel oldValue = H;
                H = ((DeviceConfiguration)sender).GetPropertyValue<ENetDeviceInfoButlerXtRunlevel>(ENet2DeviceConfigurationLegacy.RunlevelProperty);

                // The event is raised only on a real transition, so repeated notifications with
                // the same value stay silent.
                if (oldValue != H)
                {
                    if (RunlevelChanged != null)
                    {
                        RunlevelChanged(this, new ValueChangedEventArgs<ENetDeviceInfoButlerXtRunlevel>(oldValue, H));
                    }
                }
            }
        }
    }
}
