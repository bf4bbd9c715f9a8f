namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Acknowledge of an ECube controller to a connection step: the device id it gives the
    /// session, the challenge from which the master derives the connect secret, the
    /// <see cref="State"/> of the handshake (<see cref="StateAnswer"/> for the connect request,
    /// <see cref="StateSecret"/> for the establish step) and the controller's run level.
    /// </summary>
    public class ENetECubeConnectionAnswer : ENetECubeConnection
    {
        /// <summary>
        /// State of the acknowledge to the connect request.
        /// </summary>
        public const uint StateAnswer = 0;

        /// <summary>
        /// State of the acknowledge to the establish step.
        /// </summary>
        public const uint StateSecret = 1;

        public uint State;
        public uint DeviceId;
        public uint SecretAnswer;
        public ECubeRunlevel Runlevel;

        public ENetECubeConnectionAnswer()
            : base(MessageLayer3ECubeConnect.Acknowledge)
        {
        }

        /// <summary>
        /// Both acknowledges share their layer values; the state tells them apart.
        /// </summary>
        protected internal override ENet2Message Refine(byte[] messageBuffer, int validDataSize)
        {
            if (GetType() == typeof(ENetECubeConnectionAnswer) && State == StateSecret)
            {
                return Decode(typeof(ENetECubeConnectionSecret), messageBuffer, validDataSize);
            }

            return this;
        }
    }
}
