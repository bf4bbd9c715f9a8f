/*
 * Represents a role on a live bus and the set of bus interfaces connected to it. Connect and
 * Disconnect update both the role's set and the interface's mBusConnection field, so the two
 * agree. LiveBusInterface.BusConnection's setter routes through them.
 */
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using System;
using System.Collections.Generic;

namespace Torverex.Devices.DeviceManagement
{
    internal sealed class LiveBusRole : ILiveBusRole
    {
        readonly ILiveBus mBus;
        readonly IBusRoleDescriptor mDescriptor;
        readonly HashSet<ILiveBusInterface> mDevices = new HashSet<ILiveBusInterface>();

        public ILiveBus Bus
        {
            get
            {
                return mBus;
            }
        }

        public IBusRoleDescriptor Descriptor
        {
            get
            {
                return mDescriptor;
            }
        }

        public IEnumerable<ILiveBusInterface> Devices
        {
            get
            {
                return mDevices;
            }
        }

        public LiveBusRole( ILiveBus bus, IBusRoleDescriptor descriptor )
        {
            mBus = bus;
            mDescriptor = descriptor;
        }

        /// <summary>
        /// A role counts as connected as soon as it holds one interface.
        /// </summary>
        public bool IsConnected()
        {
            return mDevices.Count > 0;
        }

        public void Connect( ILiveBusInterface busInterface )
        {
            // Only interfaces whose type is the descriptor's InterfaceType are accepted; others
            // throw ArgumentException. Connecting again to this role changes nothing. The
            // interface is not detached from an earlier role here; the BusConnection setter does
            // that before calling. The cast requires the concrete LiveBusInterface.
            if( busInterface.Type == Descriptor.InterfaceType )
            {
                if( busInterface.BusConnection != this )
                {
                    mDevices.Add( busInterface );
                    ( (LiveBusInterface)busInterface ).mBusConnection = this;
                }
            }
            else
                throw new ArgumentException( "Adding incompatible interface" );

        }

        public void Disconnect( ILiveBusInterface busInterface )
        {
            // An interface connected to another role, or to none, is left untouched.
            if( busInterface.BusConnection == this )
            {
                mDevices.Remove( busInterface );
                ( (LiveBusInterface)busInterface ).mBusConnection = null;
            }
        }
    }
}
