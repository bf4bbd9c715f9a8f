namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Answers a remote-control command: which command, and its result.
    /// </summary>
    public class ENetSympholightCommandResponse : ENetSympholight
    {
        /// <summary>
        /// Layer value of the command being answered.
        /// </summary>
        public MessageLayer2Sympholight CommandMessageType;
        public ENetSympholightCommandResult Status;

        public ENetSympholightCommandResponse()
            : base(MessageLayer2Sympholight.CommandResponse)
        {
        }
    }
}
