namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Base of the DALI messages of the ECube family (layer 2 <see cref="MessageLayer2ECube.Dali"/>).
    /// </summary>
    internal abstract class ENetECubeDali : ENetECube<MessageLayer3ECubeDali>
    {
        /// <summary>
        /// State of the DALI bus that a bus reflection reports.
        /// </summary>
        public enum BusReflectionStatus : byte
        {
            Ok,
            ErrorBusVoltage,
            ErrorShort
        }

        protected ENetECubeDali(MessageLayer3ECubeDali messageLayer3)
            : base(MessageLayer2ECube.Dali, messageLayer3)
        {
        }
    }
}
