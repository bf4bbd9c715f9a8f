using Torverex.Devices.ENet.Protocol;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// The ECube commands (layer 2 <see cref="MessageLayer2ECube.Command"/>) that
    /// <see cref="RemoteENet2DeviceSympl"/> sends over a connected session.
    /// </summary>
    public static partial class ENet2MessageCreator
    {
        #region Sympl Commands

        /// <summary>
        /// Restarts the controller.
        /// </summary>
        internal static ENetMessageCommandModeReset RemoteReset()
        {
            return new ENetMessageCommandModeReset();
        }

        /// <summary>
        /// Brings the controller to run level Application. No message of this version carries
        /// the StartApp command, so the controller is restarted, which starts its application.
        /// </summary>
        internal static ENetMessageCommandModeReset ChangeRunlevelApp()
        {
            return new ENetMessageCommandModeReset();
        }

        /// <summary>
        /// Brings the controller to run level Bootloader: it restarts into its loader (firmware
        /// update mode).
        /// </summary>
        internal static ENetMessageCommandModeDfuReset ChangeRunlevelIdle()
        {
            return new ENetMessageCommandModeDfuReset();
        }

        #endregion
    }
}
