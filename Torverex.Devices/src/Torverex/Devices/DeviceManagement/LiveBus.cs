/*
 * Builds the live counterpart of a bus type, creating one LiveBusRole per role the type declares,
 * once, in the constructor. Roles are then found either by descriptor reference or by descriptor
 * name. Both lookups are linear scans that return the first match or null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;


namespace Torverex.Devices.DeviceManagement
{
    internal sealed class LiveBus : ILiveBus
    {
        readonly List<ILiveBusRole> mRoles = new List<ILiveBusRole>();
        /// <summary>
        /// Read-only view over mRoles. It reflects the list itself, so the roles added by Populate
        /// are visible through it.
        /// </summary>
        readonly ReadOnlyCollection<ILiveBusRole> mRolesWrapper;
        readonly IBusType mType;
        readonly IDevicesManager mDevicesManager;

        public ReadOnlyCollection<ILiveBusRole> Roles
        {
            get
            {
                return mRolesWrapper;
            }
        }

        public IBusType Type
        {
            get
            {
                return mType;
            }
        }

        public IDevicesManager Owner
        {
            get
            {
                return mDevicesManager;
            }
        }

        internal LiveBus( IDevicesManager devicesManager, IBusType busType )
        {
            mDevicesManager = devicesManager;
            mType           = busType;
            // mType must be set before Populate, which reads the roles from Type.
            mRolesWrapper   = mRoles.AsReadOnly();

            Populate();
        }

        /// <summary>
        /// Compares descriptors by reference, so an equal but distinct descriptor object is not
        /// found.
        /// </summary>
        public ILiveBusRole GetRole( IBusRoleDescriptor descriptor )
        {
            for( int index = 0; index < mRoles.Count; index++ )
            {
                ILiveBusRole role = mRoles[index];
                if( role.Descriptor == descriptor )
                    return role;
            }
            return null;
        }

        /// <summary>
        /// String equality here is ordinal and case-sensitive. With duplicate names, the first role
        /// in list order wins.
        /// </summary>
        public ILiveBusRole FindRole( String name )
        {
            for( int index = 0; index < mRoles.Count; index++ )
            {
                ILiveBusRole role = mRoles[index];
                if( role.Descriptor.Name == name )
                    return role;
            }

            return null;
        }

        void Populate()
        {
            // Nothing else in this class adds to mRoles, so the role list is fixed after
            // construction.
            foreach( var role in Type.Roles )
            {
                var lbr = new LiveBusRole( this, role );

                mRoles.Add( lbr );
            }
        }
    }
}
