using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// A sensor reading of an ECube controller: <see cref="Value"/> scaled by <see cref="Prefix"/> in <see cref="Unit"/>.
    /// </summary>
    public sealed class ENetECubeSensorData : ENetECube<MessageLayer3ECubeSensor>
    {
        public ECubeSensorType SensorType;
        public ECubeSensorUnit Unit;
        public ECubeSensorPrefix Prefix;
        public int Value;

        public ENetECubeSensorData()
            : base(MessageLayer2ECube.Sensor, MessageLayer3ECubeSensor.Data)
        {
        }
    }
}
