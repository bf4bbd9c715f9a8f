using Torverex.Devices.ENet.Protocol;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// The basic commands (layer 1 <see cref="MessageLayer1ENet.Command"/>) of the legacy ENet v2
    /// devices.
    /// </summary>
    public static partial class ENet2MessageCreator
    {
        #region Legacy Commands

        /// <summary>
        /// A basic command of the given class with its data (none when null).
        /// </summary>
        internal static ENetCommandBasic CreateENetCommandBasic(ENetCommandBasicClass commandClass, byte[] data = null)
        {
            return new ENetCommandBasic
            {
                CommandClass = commandClass,
                Data = data
            };
        }

        #endregion
    }
}
