namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Answer of a device to a connect request: the sender addresses and whether the device takes
    /// the connection (<see cref="ENetConnectionReplyState.Ok"/>) or why not.
    /// </summary>
    internal class ENetConnectionReply : ENetConnection
    {
        public ENetConnectionReplyState State;

        public ENetConnectionReply()
        {
            MessageLayer2 = MessageLayer2Connection.Reply;
        }
    }
}
