#region  file documentation
// summary
//    functional assistance for an ENetFunctionalInterface holding a ENet2Device via RemoteENet2Device 
#endregion

using System;
using Torverex.Base;
using Torverex.Base.Devices;
using Torverex.Base.Protection;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine
{
    /// <summary>
    /// Applies the same send gate as ENet2FunctionalInterfaceAssistantLegacy, but for
    /// RemoteENet2DeviceSympl and ECubeRunlevel values.
    /// </summary>
    internal sealed class ENet2FunctionalInterfaceAssistantSympl : ENetFunctionalInterfaceAssistant
    {
        #region fields

        /// <summary>
        /// Ensures the initial run-level read and the configuration subscription happen on the
        /// first successful request only.
        /// </summary>
        private bool _runlevelInitialized;
        /// <summary>
        /// Application until the device reports otherwise, so early sends are not blocked.
        /// </summary>
        private ECubeRunlevel _runlevel = ECubeRunlevel.Application;
        private readonly IProtectionService _protectionService = IoC.Get<IProtectionService>();

        #endregion

        #region construction

        public ENet2FunctionalInterfaceAssistantSympl(IManagedENetInterfaceInternal driver)
            : base(driver)
        {
        }

        #endregion

        #region public properties

        #endregion

        #region public events

        /// <summary>
        /// Carries the old and new run level. The first report after a non-Application startup
        /// value uses Block as the old value.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<ECubeRunlevel>> RunlevelChanged;

        #endregion

        #region internal methods

        /// <summary>
        /// Success leaves the device borrowed until FinalizeSendMessage. Every other result leaves
        /// nothing borrowed, and the device may be null.
        /// </summary>
        internal FunctionalInterfacePrepareSendMessageResult PrepareSendMessage(out RemoteENet2DeviceSympl device, bool ignoreProtection = false)
        {
            device = null;
            var licenseLevel = _protectionService.LicenseLevel;
            // ignoreProtection bypasses only the license threshold of LightLevel4.
            if( !ignoreProtection && licenseLevel < LicenseLevel.LightLevel4 )
            {
                return FunctionalInterfacePrepareSendMessageResult.NoLicense;
            }

            // Rejected before borrowing, so a blocked run level costs no device access.
            if( _runlevel != ECubeRunlevel.Application )
            {
                return FunctionalInterfacePrepareSendMessageResult.WrongRunlevel;
            }
            device = RequestRemoteDevice<RemoteENet2DeviceSympl>();
            if( !_runlevelInitialized && null != device )
            {
                _runlevelInitialized = true;
                // The run-level property is read without the presence check the legacy variant
                // uses.
                _runlevel = device.DeviceConfiguration.GetPropertyValue<ECubeRunlevel>( ENet2DeviceConfigurationSympl.RunlevelProperty );
                device.DeviceConfiguration.Changed += HandleDeviceConfigurationChanged;
                if( _runlevel != ECubeRunlevel.Application )
                {
                    if( null != RunlevelChanged )
                    {
                        RunlevelChanged( this, new ValueChangedEventArgs<ECubeRunlevel>( ECubeRunlevel.Block, _runlevel ) );
                    }
                    // Returned because the device was borrowed just above.
                    GiveBackRemoteDevice();
                    return FunctionalInterfacePrepareSendMessageResult.WrongRunlevel;
                }
            }
            if( null != device )
            {
                if( device.IsConnected == false )
                {
                    // Released so a disconnected device does not stay marked in use.
                    GiveBackRemoteDevice();
                    return FunctionalInterfacePrepareSendMessageResult.NotConnected;
                }
                return FunctionalInterfacePrepareSendMessageResult.Success;
            }
            else
            {
                // The device is null here, either because none was available or because its type
                // did not match.
                return FunctionalInterfacePrepareSendMessageResult.NotConnected;
            }
        }

        /// <summary>
        /// Releases the borrow taken by a successful PrepareSendMessage, and must run on the same
        /// thread.
        /// </summary>
        internal void FinalizeSendMessage()
        {
            GiveBackRemoteDevice();
        }

        #endregion

        #region private helper

        /// <summary>
        /// Updates the stored run level when the run-level property changes, and raises
        /// RunlevelChanged only when the value actually differs.
        /// </summary>
        private void HandleDeviceConfigurationChanged( object sender, ValueEventArgs<PropertyDescriptorBase> e )
        {
            if( e.Value == ENet2DeviceConfigurationSympl.RunlevelProperty )
            {
                var oldRunlevel = _runlevel;
                _runlevel = ( (DeviceConfiguration)sender ).GetPropertyValue<ECubeRunlevel>( ENet2DeviceConfigurationSympl.RunlevelProperty );
                if( oldRunlevel != _runlevel )
                {
                    if( null != RunlevelChanged )
                    {
                        RunlevelChanged( this, new ValueChangedEventArgs<ECubeRunlevel>( oldRunlevel, _runlevel ) );
                    }
                }
            }
        }

        #endregion
    }
}
