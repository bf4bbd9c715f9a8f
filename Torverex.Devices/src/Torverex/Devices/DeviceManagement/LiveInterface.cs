/*
 * Adds mute state to typed live devices. It also adds a way to tear down everything on the far
 * side of this device's bus connections.
 */
using Torverex.Devices.Contracts.Internal.DeviceManagement;
namespace Torverex.Devices.DeviceManagement
{
    public abstract class LiveInterface<T> : LiveDevice<T>,
                                               ILiveInterface
    {
        private bool mIsMuted;

        public bool IsMuted
        {
            get
            {
                return mIsMuted;
            }
            set
            {
                // OnIsMutedChanged runs before the field is updated, so an override that reads
                // IsMuted still sees the old value and receives the new one as its argument.
                if (value != mIsMuted)
                {
                    OnIsMutedChanged(value);
                }
                mIsMuted = value;
            }
        }

        
        void ILiveInterface.DisconnectEndpoints()
        {
            // For each connected bus interface, every other role on the same bus is emptied, and
            // the devices owning those interfaces are removed from the owner. Interfaces that
            // share this device's own role stay.
            for(int index = 0; index < BusInterfaces.Count; index++)
            {
                var iface = BusInterfaces[ index ];

                if(iface.BusConnection != null)
                {
                    var roles = iface.BusConnection.Bus.Roles;

                    for(int roleIdx = 0; roleIdx < roles.Count; roleIdx++)
                    {
                        var role = roles[ roleIdx ];

                        if (role != iface.BusConnection)
                        {
                            // Copies the member set first, because Disconnect removes from it
                            // during the loop.
                            foreach(var roleIface in new System.Collections.Generic.List<ILiveBusInterface>(role.Devices))
                            {
                                role.Disconnect( roleIface );
                                Owner.RemoveLiveDevice( roleIface.Device );
                            }
                        }
                    }
                }
            }
        }

        protected virtual void OnIsMutedChanged( bool muted )
        {
        }


        protected LiveInterface( IDevicesManager owner, LiveDeviceType type ) : base( owner, type )
        {
            // The initial state is taken from the owner without calling OnIsMutedChanged.
            mIsMuted = owner.IsMuted;
        }
    }
}
