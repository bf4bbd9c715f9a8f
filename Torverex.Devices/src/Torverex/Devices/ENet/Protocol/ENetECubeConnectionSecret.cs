namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Acknowledge of an ECube controller to the establish step, after which the session is
    /// connected; the fields of <see cref="ENetECubeConnectionAnswer"/> with the secret state.
    /// </summary>
    public class ENetECubeConnectionSecret : ENetECubeConnectionAnswer
    {
        public ENetECubeConnectionSecret()
        {
            State = StateSecret;
        }
    }
}
