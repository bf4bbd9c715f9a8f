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
    /// Gates outgoing messages for a device handled as RemoteENet2DeviceLegacy. PrepareSendMessage
    /// checks the license and run level and borrows the device from the base class, and
    /// FinalizeSendMessage returns it. Run-level changes in the device configuration are tracked
    /// and reported through RunlevelChanged.
    /// </summary>
    internal sealed class ENet2FunctionalInterfaceAssistantLegacy : ENetFunctionalInterfaceAssistant
    {
        #region fields

        /// <summary>
        /// Set on the first successful device request, so the initial run level is read and the
        /// configuration handler is subscribed only once.
        /// </summary>
        private bool _runlevelInitialized;
        /// <summary>
        /// Starts as Application so the first PrepareSendMessage is not rejected before the
        /// device's real run level is known.
        /// </summary>
        private ENetDeviceInfoButlerXtRunlevel _runlevel = ENetDeviceInfoButlerXtRunlevel.Application;
        private readonly IProtectionService _protectionService = IoC.Get<IProtectionService>();

        #endregion

        #region construction

        public ENet2FunctionalInterfaceAssistantLegacy(IManagedENetInterfaceInternal driver)
            : base(driver)
        {
        }

        #endregion

        #region public properties

        #endregion

        #region public events

        /// <summary>
        /// Raised with the old and new run level whenever tracking sees the value change.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<ENetDeviceInfoButlerXtRunlevel>> RunlevelChanged;

        #endregion

        #region internal methods

        /// <summary>
        /// On Success the device stays borrowed, and the caller must call FinalizeSendMessage. On
        /// any other result the device is null or has already been given back. For example, a
        /// license of LightLevel4 or higher, run level Application and a connected device give
        /// Success.
        /// </summary>
        internal FunctionalInterfacePrepareSendMessageResult PrepareSendMessage(out RemoteENet2DeviceLegacy device, bool ignoreProtection = false)
        {
            device = null;
            var licenseLevel = _protectionService.LicenseLevel;
            // Passing ignoreProtection skips only the license check; run level and connection are
            // still checked.
            if( !ignoreProtection && licenseLevel < LicenseLevel.LightLevel4 )
            {
                return FunctionalInterfacePrepareSendMessageResult.NoLicense;
            }

            // A non-Application run level rejects without borrowing the device, and only a
            // configuration change event can set it back.
            if( _runlevel != ENetDeviceInfoButlerXtRunlevel.Application )
            {
                return FunctionalInterfacePrepareSendMessageResult.WrongRunlevel;
            }
            device = RequestRemoteDevice<RemoteENet2DeviceLegacy>();
            // A null device means the base class is disposed, has no device or holds one of
            // another type, so initialization waits for a later call.
            if( !_runlevelInitialized && null != device )
            {
                _runlevelInitialized = true;
                // A configuration without the run-level property is treated as Application.
                _runlevel = device.DeviceConfiguration.HasProperty( ENet2DeviceConfigurationLegacy.RunlevelProperty ) ? device.DeviceConfiguration.GetPropertyValue<ENetDeviceInfoButlerXtRunlevel>( ENet2DeviceConfigurationLegacy.RunlevelProperty ) : ENetDeviceInfoButlerXtRunlevel.Application;
                device.DeviceConfiguration.Changed += HandleDeviceConfigurationChanged;
                if( _runlevel != ENetDeviceInfoButlerXtRunlevel.Application )
                {
                    if( null != RunlevelChanged )
                    {
                        // The first report uses Application, the run level assumed until then, as the old value.
                        RunlevelChanged( this, new ValueChangedEventArgs<ENetDeviceInfoButlerXtRunlevel>( ENetDeviceInfoButlerXtRunlevel.Application, _runlevel ) );
                    }
                    // The device was borrowed above, so it is returned before rejecting.
                    GiveBackRemoteDevice();
                    return FunctionalInterfacePrepareSendMessageResult.WrongRunlevel;
                }
            }
            if( null != device )
            {

                if( device.IsConnected == false )
                {
                    // Given back so a disconnected device is not left marked as in use.
                    GiveBackRemoteDevice();
                    return FunctionalInterfacePrepareSendMessageResult.NotConnected;
                }
                return FunctionalInterfacePrepareSendMessageResult.Success;
            }
            else
            {
                // Nothing was borrowed on this path, so nothing is given back.
                return FunctionalInterfacePrepareSendMessageResult.NotConnected;
            }

        }

        /// <summary>
        /// Must follow a Success from PrepareSendMessage, on the same thread, to release the
        /// borrowed device.
        /// </summary>
        internal void FinalizeSendMessage()
        {
            GiveBackRemoteDevice();
        }

        #endregion

        #region private helper

        /// <summary>
        /// Only changes of the run-level property are handled. Because the sender is cast to
        /// DeviceConfiguration, the handler must be subscribed only to a configuration.
        /// RunlevelChanged fires only when the new value differs from the stored one.
        /// </summary>
        private void HandleDeviceConfigurationChanged( object sender, ValueEventArgs<PropertyDescriptorBase> e )
        {
            if( e.Value == ENet2DeviceConfigurationLegacy.RunlevelProperty )
            {
                var oldRunlevel = _runlevel;
                _runlevel = ( (DeviceConfiguration)sender ).GetPropertyValue<ENetDeviceInfoButlerXtRunlevel>( ENet2DeviceConfigurationLegacy.RunlevelProperty );
                if( oldRunlevel != _runlevel )
                {
                    if( null != RunlevelChanged )
                    {
                        RunlevelChanged( this, new ValueChangedEventArgs<ENetDeviceInfoButlerXtRunlevel>( oldRunlevel, _runlevel ) );
                    }
                }
            }
        }

        #endregion
    }
}
