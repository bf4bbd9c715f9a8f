#region  file documentation
// summary
//    functional assistance for an ENetFunctionalInterface
#endregion

using System;
using System.Threading;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.Enums;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine
{
    /// <summary>
    /// Shares one remote device obtained from the driver. A caller borrows it with
    /// RequestRemoteDevice and returns it with GiveBackRemoteDevice, while driver take-back
    /// requests wait until the current borrow ends. Online and Offline events from the driver claim
    /// or release the device.
    /// </summary>
    internal abstract class ENetFunctionalInterfaceAssistant : IEnetDeviceUser
    {
        #region fields

        private readonly IManagedENetInterfaceInternal _driver;
        private bool _disposed;
        /// <summary>
        /// The cached device from the driver, null when none is held. It is detached only under
        /// _remoteDeviceAccess after any borrow has ended.
        /// </summary>
        private IRemoteENetDevice _remoteDevice;
        /// <summary>
        /// True between a successful RequestRemoteDevice and the matching GiveBackRemoteDevice.
        /// </summary>
        private volatile bool _remoteDeviceInUse;
        private readonly object _remoteDeviceAccess = new object();
        /// <summary>
        /// Signalled while the device is free. It is reset on borrow and set on give back, so
        /// ClearRemoteDevice can wait without holding the monitor.
        /// </summary>
        private readonly ManualResetEvent _remoteDeviceEvent = new ManualResetEvent( true );

        #endregion

        #region construction

        /// <summary>
        /// Subscribes before claiming so driver events after construction are handled. The claim
        /// caches a device if the driver can already supply one.
        /// </summary>
        protected ENetFunctionalInterfaceAssistant( IManagedENetInterfaceInternal driver )
        {
            _driver = driver;
            _driver.OnEvent += HandleEnetEvent;
            ClaimRemoteDevice();
        }

        #endregion

        #region public interface

        /// <summary>
        /// Sets _disposed first so later requests return null. It then waits for any borrow to end
        /// and returns the device to the driver with KeepConnected off. A second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if( false == _disposed )
            {
                _disposed = true;

                // clear handling
                _driver.OnEvent -= HandleEnetEvent;

                // give back device
                var remoteENetDevice = ClearRemoteDevice( false );
                if( null != remoteENetDevice )
                {
                    remoteENetDevice.KeepConnected = false;
                    _driver.GiveBackRemoteDevice( ref remoteENetDevice );
                }

                // clear event
                _remoteDeviceEvent.Dispose();
            }
        }

        #endregion

        #region implemented interface to remote device user

        /// <summary>
        /// Always agrees. ClearRemoteDevice blocks until the current borrow ends and then hands the
        /// device back to the driver. The device argument is not compared with the held one.
        /// </summary>
        public bool RequestGiveBackDevice( IRemoteENetDevice device )
        {
            // respect alternative request no matter what
            ClearRemoteDevice( true );

            // indicate the give back was successful
            return true;
        }

        /// <summary>
        /// Handled like RequestGiveBackDevice, including the wait for the current borrow.
        /// </summary>
        public void ForceGiveBackDevice( IRemoteENetDevice device )
        {
            // respect forced request no matter what
            ClearRemoteDevice( true );
        }

        #endregion

        #region protected helper

        /// <summary>
        /// Returns the device only when it has the requested type. Otherwise any borrow just taken
        /// is released and null is returned, so only a non-null result needs a give back.
        /// </summary>
        protected TRemoteDeviceType RequestRemoteDevice<TRemoteDeviceType>() where TRemoteDeviceType : RemoteENetDevice
        {
            if( _disposed )
            {
                return null;
            }
            var remoteDevice = RequestRemoteDevice();
            if( remoteDevice is TRemoteDeviceType )
            {
                return remoteDevice as TRemoteDeviceType;
            }
            GiveBackRemoteDevice();
            return null;
        }

        /// <summary>
        /// A borrow leaves the monitor entered one extra time, so while in use this exits twice in
        /// total and releases the ownership the borrowing thread kept. It must therefore run on the
        /// borrowing thread. When nothing is borrowed, the enter and exit simply balance.
        /// </summary>
        protected void GiveBackRemoteDevice()
        {
            try
            {
                Monitor.Enter( _remoteDeviceAccess );

                if( _remoteDeviceInUse )
                {
                    _remoteDeviceInUse = false;
                    _remoteDeviceEvent.Set();
                    Monitor.Exit( _remoteDeviceAccess );
                }
            }
            finally
            {
                Monitor.Exit( _remoteDeviceAccess );
            }
        }

        #endregion

        #region private helper

        private void AttemptToStayConnected()
        {
            var remoteDevice = _remoteDevice;
            if( null != remoteDevice )
            {
                remoteDevice.KeepConnected = true;
            }
        }

        /// <summary>
        /// Hands out the cached device, or one newly requested from the driver, and marks it in
        /// use. The extra Monitor.Enter before returning keeps the monitor owned by this thread
        /// after the finally's single exit, so other threads block on entry until
        /// GiveBackRemoteDevice. Returns null when disposed or when the driver supplies no device.
        /// </summary>
        private IRemoteENetDevice RequestRemoteDevice()
        {
            if( true == _disposed )
            {
                return null;
            }

            try
            {
                Monitor.Enter( _remoteDeviceAccess );

                // if not busy yet, hand out remote device, requesting if necessary
                if( _remoteDeviceInUse == false )
                {
                    if( null != _remoteDevice )
                    {
                        _remoteDeviceInUse = true;
                        _remoteDeviceEvent.Reset();
                        Monitor.Enter( _remoteDeviceAccess );
                        return _remoteDevice;
                    }
                    IRemoteENetDevice device;
                    if( _driver.TryRequestRemoteDevice( this, out device ) )
                    {
                        _remoteDevice = device;
                        AttemptToStayConnected();
                        _remoteDeviceInUse = true;
                        _remoteDeviceEvent.Reset();
                        Monitor.Enter( _remoteDeviceAccess );
                        return _remoteDevice;
                    }
                }
                else
                {
                    // Other threads block on the monitor while the device is in use, so only the
                    // borrowing thread can reach this with a nested request.
                    throw new InvalidOperationException( "requesting remote device twice not allowed." );
                }
            }
            finally
            {
                Monitor.Exit( _remoteDeviceAccess );
            }
            return null;
        }

        /// <summary>
        /// Waits until no borrow is active and then detaches the cached device. With giveBackDevice
        /// set, the device goes back to the driver outside the lock; otherwise the caller must
        /// return it.
        /// </summary>
        private IRemoteENetDevice ClearRemoteDevice( bool giveBackDevice )
        {
            IRemoteENetDevice remoteDevice;
            try
            {
                Monitor.Enter( _remoteDeviceAccess );

                // wait to hand out remote device until it is no longer in use
                while( _remoteDeviceInUse )
                {
                    // The monitor is released during the wait so the borrower can enter
                    // GiveBackRemoteDevice and set the event.
                    Monitor.Exit( _remoteDeviceAccess );
                    _remoteDeviceEvent.WaitOne();
                    Monitor.Enter( _remoteDeviceAccess );
                }
                remoteDevice = _remoteDevice;
                _remoteDevice = null;
            }
            finally
            {
                Monitor.Exit( _remoteDeviceAccess );
            }
            if( giveBackDevice && remoteDevice != null )
            {
                _driver.GiveBackRemoteDevice( ref remoteDevice );
            }
            return remoteDevice;
        }

        /// <summary>
        /// Borrows and returns at once, only to fetch and cache a device from the driver when none
        /// is held.
        /// </summary>
        private void ClaimRemoteDevice()
        {
            var remoteDevice = RequestRemoteDevice();
            if( null != remoteDevice )
            {
                GiveBackRemoteDevice();
            }
        }

        /// <summary>
        /// Online claims the device and asks it to stay connected. Offline waits for any borrow to
        /// end and returns the device to the driver. Other event values are ignored.
        /// </summary>
        private void HandleEnetEvent( object sender, ValueEventArgs<ManagedENetDeviceEvent> args )
        {
            switch( args.Value )
            {
                case ManagedENetDeviceEvent.Online:
                    ClaimRemoteDevice();
                    AttemptToStayConnected();
                    break;
                case ManagedENetDeviceEvent.Offline:
                    ClearRemoteDevice( true );
                    break;
            }
        }

        #endregion
    }
}
