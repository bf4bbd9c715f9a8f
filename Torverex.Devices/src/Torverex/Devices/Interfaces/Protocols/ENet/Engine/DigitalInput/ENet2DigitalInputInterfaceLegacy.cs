/*
 * Turns device events from a legacy ENet2 driver into digital input changes. The constructor
 * subscribes to the driver's ENet2 messages, and the handler forwards only ENetEventDevice
 * messages on one fixed channel as DigitalInputChangedEventArgs built from the event's class and
 * value. Dispose removes the subscription when the live interface is still a legacy driver, then
 * disposes the assistant created in the constructor.
 */
using System;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine.DigitalInput
{
    internal sealed class ENet2DigitalInputInterfaceLegacy : ENetDigitalInputInterface
    {
        #region Fields

        /// <summary>
        /// Only events on this channel are treated as input changes.
        /// </summary>
        private const ushort InputChannel = 129;

        private readonly ENet2FunctionalInterfaceAssistantLegacy _assistant;

        #endregion

        #region Constructor

        public ENet2DigitalInputInterfaceLegacy(ISystemDevice device, LiveENet2InterfaceLegacy driver)
            : base(device, driver)
        {
            if (driver == null)
            {
                throw new ArgumentNullException("driver");
            }

            _assistant = new ENet2FunctionalInterfaceAssistantLegacy(driver);

            driver.ENet2MessageReceived += HandleManagedENetDeviceMessageReceived;
        }

        #endregion

        #region Public methods

        public override void Dispose()
        {
            var driver = LiveInterface as LiveENet2InterfaceLegacy;
            if (driver != null)
            {
                driver.ENet2MessageReceived -= HandleManagedENetDeviceMessageReceived;
            }

            _assistant.Dispose();
        }

        #endregion

        #region Private methods

        private void HandleManagedENetDeviceMessageReceived(object sender, ENet2MessageReceivedEventArgs e)
        {
            // Messages of any other type become null here and match no case, so they are ignored
            // along with events on other channels.
            var eventDevice = e.Message as ENetEventDevice;
            switch (eventDevice?.Channel)
            {
                case InputChannel:
                {
                    OnInputChanged(new DigitalInputChangedEventArgs((int)eventDevice.Class, (int)eventDevice.Value));
                    break;
                }
            }
        }

        #endregion
    }
}
