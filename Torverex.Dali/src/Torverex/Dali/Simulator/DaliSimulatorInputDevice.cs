namespace Torverex.Dali.Simulator
{
    using System;
    using Torverex.Dali.Engine;

    using static Torverex.Dali.DaliMethods;

    /// <summary>
    /// A simulated single-channel input device (OSM protocol): motion detector, light sensor or
    /// push button, with the sensor value it reports.
    /// </summary>
    internal sealed class DaliSimulatorInputDevice : DaliDevice
    {
        #region Enums

        /// <summary>
        /// The sensor value each kind of simulated input starts with.
        /// </summary>
        public enum SimulatorSensorValue : byte
        {
            ButtonSwitch = 0,
            MotionDetector = 1,
            LightSensor = 100
        }

        #endregion

        #region Constructors

        public DaliSimulatorInputDevice(byte shortAddress, uint randomAddress, Guid lineId, DaliDeviceState state, bool isCollisionDetected,
            bool isSimulatorDevice, DaliDeviceType deviceType)
            : base(DaliProtocolType.SyrovioInput, shortAddress, randomAddress, lineId, state, isCollisionDetected, isSimulatorDevice, deviceType)
        {
            SensorValue = new ByteTypedDaliInstanceProperty(Properties, DaliDevicePropertyIds.PropIdInpInstanceValueData,
                DaliInstanceProperty.DaliInstancePropertyValueSource.Default, DaliMethodIds.None, DaliMethodIds.None, 0, 0, 255,
                DaliInstanceProperty.DaliInstancePropertyValueReportingFrequencyType.OnChange, 0, false);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The value the input reports.
        /// </summary>
        public ByteTypedDaliInstanceProperty SensorValue { get; }

        /// <summary>
        /// Plug-and-play type the input reports (1 push button, 2 motion detector, 3 light sensor).
        /// </summary>
        public byte PlugAndPlayType
        {
            get
            {
                switch (DeviceType)
                {
                    case DaliDeviceType.OsmButtonSwitchInput:
                        return 1;
                    case DaliDeviceType.OsmMotionDetectorInput:
                        return 2;
                    case DaliDeviceType.OsmLightSensorInput:
                        return 3;
                    default:
                        return 0;
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Answers the 24-bit frames of the OSM input protocol: address byte, then 0xC0 and the
        /// opcode of a device command, or a channel command (0xC1 input value high, 0xC2 low) and
        /// the channel.
        /// </summary>
        public override bool InterpretForwardFrame(byte[] data, byte bitCount, out byte answer)
        {
            answer = 0;
            if (bitCount != 24) return false;

            byte addressByte = data[2];
            bool isAddressed = (addressByte & 0xFE) == 0xFE || (HasShortAddress && (addressByte & 0x80) == 0 && ((addressByte >> 1) & 0x3F) == ShortAddress);
            if (!isAddressed) return false;

            switch (data[1])
            {
                case 0xC0:
                    switch (data[0])
                    {
                        case 0x90: // QUERY STATUS
                            answer = 0x00;
                            return true;
                        case 0x97: // QUERY VERSION NUMBER
                            answer = PropObjVersionNo.Value;
                            return true;
                        case 0x99: // QUERY PLUG AND PLAY TYPE
                            answer = PlugAndPlayType;
                            return true;
                    }

                    return false;
                case 0xC1: // QUERY CHANNEL INPUT VALUE HIGH
                    answer = 0;
                    return true;
                case 0xC2: // QUERY CHANNEL INPUT VALUE LOW
                    answer = SensorValue.Value;
                    return true;
                default:
                    return false;
            }
        }

        #endregion
    }
}
