using Torverex.Devices.ENet.Protocol;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// The event messages (layer 1 <see cref="MessageLayer1ENet.Event"/>) that drive the EBus
    /// terminals of the legacy ENet devices: LED states of the timeslots and device commands.
    /// </summary>
    public static partial class ENet2MessageCreator
    {
        #region Legacy Events

        /// <summary>
        /// The entries array is stored as given; unused entries keep Valid 0.
        /// </summary>
        internal static ENetEventTerminal CreateENetEventTerminal(ENetEventTerminalEntry[] entries)
        {
            return new ENetEventTerminal
            {
                Entries = entries
            };
        }

        internal static ENetEventDevice CreateENetEventDevice(ENetEventDeviceClass eventClass, ushort channel, uint value)
        {
            return new ENetEventDevice
            {
                Class = eventClass,
                Channel = channel,
                Value = value
            };
        }

        #endregion
    }
}
