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
    sealed class SymplRunlevelHelper : LiveDeviceHelper
    {
        /// <summary>
        /// Flag indicating the runlevel property handler has been hooked
        /// </summary>
        bool runlevelHooked;

        /// <summary>
        /// Cached Bootloader value
        /// </summary>
        ECubeRunlevel H = ECubeRunlevel.Application;

        /// <summary>
        /// Protection Service
        /// </summary>
        readonly IProtectionService protectionService = IoC.Get<IProtectionService>();

        /// <summary>
        /// Add listener for runlevel property value changed event.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<ECubeRunlevel>> RunlevelChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="helper">helper instance to use</param>
        public SymplRunlevelHelper(EZA helper)
            : base(helper)
        {
        }

        /// <summary>
        /// Gets the state of the live E-CUBE device
        /// </summary>
        /// <param name="device">device instance to use</param>
        /// <param name="user">flag indicating whether the license check is skipped</param>
        /// <returns>state of the live device</returns>
        internal EWA GetDeviceState(out RemoteENet2DeviceSympl device, bool user = false)
        {
            // The out parameter is null on every path that does not come through GetLiveDevice.
            device = null;

            // Check for required license for Sympholight
            Torverex.Base.Protection.LicenseLevel licenseLevel = protectionService.LicenseLevel;
            // When user is true the licence check is skipped and the remaining checks still apply.
            if (!user ) 
            if (licenseLevel < LicenseLevel.Sympholight2)
            {
                return EWA.K;
            }

            #region Handle initial state query

            // Once a non-Application runlevel is cached, the device is not queried again until
            // HandleRunlevelChange reports Application.
            if (H == ECubeRunlevel.Application)
            {
                // A non-null result leaves this thread holding the processing lock. It is released
                // below, or by the caller's Release after EWA.H.
                device = GetLiveDevice<RemoteENet2DeviceSympl>();

                // The property subscription is made only once, for the first device seen.
                if (!runlevelHooked && device != null)
                {
                    runlevelHooked = true;
                    // Unlike the legacy helper, this reads the property without first checking
                    // that it exists.
                    H = device.DeviceConfiguration.GetPropertyValue<ECubeRunlevel>(ENet2DeviceConfigurationSympl.RunlevelProperty);

                    device.DeviceConfiguration.Changed += HandleRunlevelChange;

                    var bootloader = H != ECubeRunlevel.Application;
                    if (bootloader)
                    {
                        if (RunlevelChanged != null)
                        {
                            // The first query reports the transition from Created, so listeners
                            // such as the serial interface see a move into bootloader.
                            RunlevelChanged(this, new ValueChangedEventArgs<ECubeRunlevel>(ECubeRunlevel.Created, H));
                        }
                        // Processing is ended because no usable device is handed back in the
                        // bootloader case.
                        UpdateWaitConnected();
                        return EWA.I;
                    }
                }

                if (device != null)
                {
                    if (device.IsConnected)
                    {
                        // The caller must call Release after using the device, or other threads
                        // stay blocked.
                        return EWA.H; //The device is connected and not in the bootloader
                    }

                    // Ensure that we signal waiters that the device is offline
                    UpdateWaitConnected();
                    // The same state is returned for an offline device and for no device.
                    return EWA.E;
                }

                // Not found
                return EWA.E;
            }

            // In bootloader
            else
            {
                // Cached bootloader state: nothing was acquired, so the caller must not call
                // Release.
                return EWA.I;
            }

            #endregion
        }

        /// <summary>
        /// Must be called after use to restore availability of the helper
        /// </summary>
        internal void Release()
        {
            // Ends the processing begun by GetDeviceState when it returned EWA.H.
            UpdateWaitConnected();
        }

        /// <summary>
        /// Handles runlevel value changes from the device
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">event parameters</param>
        void HandleRunlevelChange(object sender, ValueEventArgs<PropertyDescriptorBase> e)
        {
            // Only runlevel changes matter here; Changed fires for every configuration property.
            if (e.Value == ENet2DeviceConfigurationSympl.RunlevelProperty)
            {
                ECubeRunlevel oldValue = H;
                H = ((DeviceConfiguration)sender).GetPropertyValue<ECubeRunlevel>(ENet2DeviceConfigurationSympl.RunlevelProperty);

                // Listeners are notified only on an actual change of value.
                if (oldValue != H)
                {
                    if (RunlevelChanged != null)
                    {
                        RunlevelChanged(this, new ValueChangedEventArgs<ECubeRunlevel>(oldValue, H));
                    }
                }
            }
        }
    }
}
