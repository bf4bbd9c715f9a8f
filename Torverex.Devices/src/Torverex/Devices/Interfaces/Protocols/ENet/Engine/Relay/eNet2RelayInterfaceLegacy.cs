/*
 * Drives up to 32 relay outputs on a legacy eNet2 device. It keeps a local copy of the relay
 * bitfield and sends the whole field in a dry-contact IO command whenever relays change. Each send
 * sits inside the assistant's PrepareSendMessage and FinalizeSendMessage pair and happens only
 * when preparation succeeds. Connection, runlevel and license changes all feed one handler, which
 * reloads relay states from the device's relay bus interface when that bus asks to be initialized
 * on load.
 */
using System;

using Torverex.Base;
using Torverex.Base.Protection;

using Torverex.Contracts.Internal.EventArgs;

using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Relay;
using Torverex.Devices.Interfaces.Relay.Topology;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine.Relay {
    internal sealed class ENet2RelayInterfaceLegacy :
        ENetRelayInterface {
        private readonly ENet2FunctionalInterfaceAssistantLegacy
            _assistant;

        /// <summary>
        /// Last relay state sent; bit i is relay i. It starts at zero and is never read back from
        /// the device.
        /// </summary>
        private uint _currentBitfield = 0;

        private readonly IProtectionService _protectionService =
            IoC.Get<IProtectionService>();

        public ENet2RelayInterfaceLegacy(
            ISystemDevice               device,
            ILiveENet2InterfaceLegacy driver)
            : base(device, driver) {
            if(driver == null)
                throw new ArgumentNullException("driver");

            // The driver must also implement IManagedENetInterfaceInternal, otherwise this cast
            // throws.
            _assistant =
                new ENet2FunctionalInterfaceAssistantLegacy(
                    (IManagedENetInterfaceInternal) driver);

            driver.IsConnectedChanged +=
                HandleManagedENetDeviceIsConnectedChanged;

            _assistant.RunlevelChanged += HandleDeviceRunlevelChanged;

            _protectionService.CurrentLicenseLevelChanged +=
                HandleProtectionServiceCurrentLicenseLevelChanged;
        }

        public override void Dispose() {
            _assistant.RunlevelChanged -= HandleDeviceRunlevelChanged;

            _protectionService.CurrentLicenseLevelChanged -=
                HandleProtectionServiceCurrentLicenseLevelChanged;

            // The connection handler is removed only when the live interface is a
            // LiveENet2InterfaceLegacy.
            var driver = LiveInterface as LiveENet2InterfaceLegacy;
            if(driver != null) {
                driver.IsConnectedChanged -=
                    HandleManagedENetDeviceIsConnectedChanged;
            }

            _assistant.Dispose();
        }

        /// <summary>
        /// Answers from the cached bitfield, so it reflects what was last sent, not a hardware
        /// read.
        /// </summary>
        public override uint GetHardwareRelayState() {
            return _currentBitfield;
        }
        public override void SetHardwareRelays(uint bitmask, uint state) {
            RemoteENet2DeviceLegacy dev;
            // If preparation fails, the cache is left unchanged and nothing is sent.
            if(_assistant.PrepareSendMessage(out dev) ==
               FunctionalInterfacePrepareSendMessageResult.Success) {
                // Only bits set in bitmask change, and each takes its value from state. Example:
                // cache 0b0011, bitmask 0b0110 and state 0b0100 clear bit 1 and set bit 2, giving
                // 0b0101.
                for(var i = 0; i < 32; i++) {
                    if((bitmask & (1 << i)) != 0) {
                        if((state & (1 << i)) != 0) {
                            _currentBitfield |= (1u << i);
                        } else {
                            _currentBitfield &= ~(1u << i);
                        }
                    }
                }

                // The command carries the full cached field, so relays outside the mask are resent
                // with their cached values.
                var cmd =
                    new CmdTerminalDrycontactIo() {
                        Device  = 0,
                        Type    = 1,
                        Key     = 0,
                        Bitfield = _currentBitfield
                    };
                
                dev.SendMessage(
                    ENet2MessageCreator.CreateENetCommandBasic(
                        ENetCommandBasicClass
                            .TerminalDrycontactIo,
                        cmd.ToByteArray()));
                
                _assistant.FinalizeSendMessage();
            }
        }

        private void HandleManagedENetDeviceIsConnectedChanged(
            object                                         sender,
            ValueChangedEventArgs<bool> e) {
            // Only a new value of true acts, and relays are restored only if the bus exists and
            // its initialize-on-load attribute is set.
            if(e.NewValue) {
                var bus =
                    Device.FindSoleInterface(RelayBusInterface.Type);
                if(bus != null &&
                   bus.GetAttributeValueOrDefault(
                       RelayBusInterface
                           .AttributeInitializeOnLoad)) {
                    UpdateRelaysFromBusInterface(bus);
                }
            }
        }
        private void HandleProtectionServiceCurrentLicenseLevelChanged(
            object                                          sender,
            ValueChangedEventArgs<LicenseLevel> e) {
            // Any change whose new level is LicenseALP50 or higher triggers the reload, even if
            // the old level was already that high.
            HandleManagedENetDeviceIsConnectedChanged(
                sender,
                new ValueChangedEventArgs<bool>(
                    e.OldValue >= LicenseLevel.LicenseALP50,
                    e.NewValue >= LicenseLevel.LicenseALP50));
        }
        private void HandleDeviceRunlevelChanged(
            object                                                   sender,
            ValueChangedEventArgs<ENetDeviceInfoButlerXtRunlevel>
                e) {
            // Likewise, any runlevel change that ends in Application triggers the reload.
            HandleManagedENetDeviceIsConnectedChanged(
                sender,
                new ValueChangedEventArgs<bool>(
                    e.OldValue == ENetDeviceInfoButlerXtRunlevel
                                      .Application,
                    e.NewValue == ENetDeviceInfoButlerXtRunlevel
                                      .Application));
        }
    }
}
