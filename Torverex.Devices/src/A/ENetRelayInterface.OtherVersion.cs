namespace A
{
    /// <summary>
    /// Inherits the <c>RelaysBusInterface</c> to use a <see cref="Torverex.Devices.ENet.Management.RemoteENetDevice"/>
    /// as back-end for communication.
    /// </summary>
    internal sealed class GPY : A.DAY
    {
        private readonly EY   license = Torverex.Base.IoC.Get<EY>();
        private readonly HPY  remoteDevice;
        private          uint relayState;

        public GPY(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice device, Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.ILiveENet2InterfaceLegacy liveInterface) : base(device, liveInterface)
        {
            if(liveInterface == null)
            {
                throw new System.ArgumentNullException(LFD.K(58040)/*Argument {0} must not be null.*/);
            }

            remoteDevice                      = new HPY((YPY) liveInterface);
            liveInterface.IsConnectedChanged += OnIsConnectedChanged;
            remoteDevice.MY                  += OnRunlevelChanged;
            license.M                        += OnLicenseLevelChanged;
            return;
        } // End of constructor.

        /// <summary>
        /// Releases the remote object and the interface.
        /// </summary>
        public override void Dispose()
        {
            remoteDevice.MY -= OnRunlevelChanged;
            license.M       -= OnLicenseLevelChanged;

            A.MPY enetLiveInterface = LiveInterface as A.MPY;
            if(enetLiveInterface != null)
            {
                enetLiveInterface.IsConnectedChanged -= OnIsConnectedChanged;
            }

            ((QPY)remoteDevice).MY();
            return;
        } // End of method Dispose.

        #region RelaysBusInterface overrides
        /// <summary>
        /// Retrieves the last set hardware relays state.
        /// </summary>
        public override uint GetHardwareRelayState()
        {
            return relayState;
        } // End of method GetHardwareRelayState.

        /// <summary>
        /// Sets the state for each hardware relay set in <paramref name="bitmask"/> to the values in <paramref name="state"/>.
        /// </summary>
        public override void SetHardwareRelays(uint bitmask, uint state)
        {
            Torverex.Devices.ENet.Management.RemoteENet2DeviceLegacy remote;
            if(remoteDevice.MY(out remote, false) == 0)
            {
                for(int i = 0; i < 32; i++)
                {
                    if((bitmask & (1u << i)) != 0)
                    {
                        if((state & (1u << i)) != 0)
                        {
                            relayState |= 1u << i;
                        }
                        else
                        {
                            relayState &= ~(1u << i);
                        }
                    }
                } // End foreach relay state
                SWY message = new SWY { aqd = 0, D = 1, aqe = 0, aqf = relayState };

                remote.SendMessage(Torverex.Devices.ENet.Management.ENet2MessageCreator.K(QWY.E, message.K()), null);
                remoteDevice.MY();
            } // If we have an open remote connection
        } // End of method SetHardwareRelays.
        #endregion

        private void OnIsConnectedChanged(object sender, Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<bool> e)
        {
            if(!e.NewValue)
            {
                return;
            }

            Torverex.Devices.Contracts.Internal.Configuration.IBusInterface busInterface = this.Device.FindSoleInterface(Torverex.Devices.Interfaces.Relay.Topology.RelayBusInterface.Type);
            if(busInterface == null || !busInterface.GetAttributeValueOrDefault(Torverex.Devices.Interfaces.Relay.Topology.RelayBusInterface.AttributeInitializeOnLoad))
            {
                return;
            }

            L(busInterface);
            return;
        } // End of event handling method.

        private void OnLicenseLevelChanged(object sender, Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<Torverex.Base.Protection.LicenseLevel> e)
        {
            OnIsConnectedChanged(sender, new Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<bool>(e.OldValue >= Torverex.Base.Protection.LicenseLevel.Service, e.NewValue >= Torverex.Base.Protection.LicenseLevel.Service));
        } // End of method OnLicenseLevelChanged.

        private void OnRunlevelChanged(object sender, Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<Torverex.Devices.ENet.Protocol.ENetDeviceInfoButlerXtRunlevel> e)
        {
            OnIsConnectedChanged(sender, new Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<bool>(e.OldValue == Torverex.Devices.ENet.Protocol.ENetDeviceInfoButlerXtRunlevel.Application, e.NewValue == Torverex.Devices.ENet.Protocol.ENetDeviceInfoButlerXtRunlevel.Application));
        } // End of method OnRunlevelChanged.
    } // End of class GPY.
}
