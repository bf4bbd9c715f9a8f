using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// interpretes a last recognized bus command
    /// </summary>
    internal class DaliCommandInterpretation
    {
        private int _bitCount;

        /// <summary>
        /// specifies the bus reflection state at the time of the recognized command
        /// </summary>
        internal BusReflectionState ReflectionState;

        /// <summary>
        /// initializes the interpretation
        /// </summary>
        /// <param name="timestampInMicros">specifies the current timestamp in micro seconds (concerning the performance counter of the high resolution library)</param>
        /// <param name="reflectionState">specifies the current bus reflection state</param>
        internal DaliCommandInterpretation(long timestampInMicros, BusReflectionState reflectionState)
        {
            // Response and event data hold up to 24 bits, which is three bytes; this matches the
            // BitCount limit.
            Data = new byte[3];
            TimestampInMicros = timestampInMicros;
            ControllerTimestampInMs = 0;
            IsValid = false;
            IsSentTwice = false;
            ReflectionState = reflectionState;
        }

        /// <summary>
        /// gets or sets the protocol type of the last recognized command
        /// </summary>
        internal DaliProtocolType ProtocolType { get; set; }

        /// <summary>
        /// gets or sets the address type of the last recognized command
        /// </summary>
        internal DaliAddressType AddressType { get; set; }

        /// <summary>
        /// gets or sets the address of the last recognized command
        /// </summary>
        internal byte Address { get; set; }

        /// <summary>
        /// gets or sets the sub address type of the last recognized command
        /// </summary>
        internal DaliSubAddressType SubAddressType { get; set; }

        /// <summary>
        /// gets or sets the sub address of the last recognized command
        /// </summary>
        internal byte SubAddress { get; set; }

        /// <summary>
        /// gets or sets the command set type
        /// </summary>
        internal DaliCommandSetType CommandSetType { get; set; }

        /// <summary>
        /// returns a flag, which indicates whether the last recognized command is an event command
        /// </summary>
        internal bool IsEventCommand
        {
            // Only these command set types count as events; all other types are commands or
            // responses.
            get { return CommandSetType == DaliCommandSetType.InpGenericEvent || CommandSetType == DaliCommandSetType.InpPowerCycleEvent || CommandSetType == DaliCommandSetType.OsmInputValue; }
        }

        /// <summary>
        /// gets or sets the last recognized command
        /// </summary>
        internal uint Command { get; set; }

        /// <summary>
        /// gets or sets a timestamp in microseconds
        /// </summary>
        internal long TimestampInMicros { get; set; }

        /// <summary>
        /// gets or sets a timestamp given by the DALI controller (in milliseconds)
        /// </summary>
        internal uint ControllerTimestampInMs { get; set; }

        /// <summary>
        /// gets or sets a flag, which indicates whether the last recognized command is a valid command or not
        /// </summary>
        internal bool IsValid { get; set; }

        /// <summary>
        /// gets or sets the data of a response or event command
        /// </summary>
        internal byte[] Data { get; set; }

        /// <summary>
        /// gets or sets the bit count of a response or event command
        /// </summary>
        internal int BitCount
        {
            get { return _bitCount; }
            set
            {
                // Bit counts are clamped to 0..24, so a value of 30 is stored as 24 and a negative
                // value as 0.
                _bitCount = (value > 24) ? 24 : (value < 0) ? 0 : value;
            }
        }

        /// <summary>
        /// gets or sets a flag, which indicates whether the command is sent twice
        /// </summary>
        internal bool IsSentTwice { get; set; }

        /// <summary>
        /// specifies a flag, which indicates whether the command has to be sent twice or not (DALI spec)
        /// </summary>
        internal bool MustSendTwice { get; set; }

        /// <summary>
        /// sets a given address
        /// </summary>
        /// <param name="addressType">specifies the address type</param>
        /// <param name="address">specifies the address</param>
        internal void SetAddress(DaliAddressType addressType, byte address)
        {
            AddressType = addressType;
            Address = address;
        }

        /// <summary>
        /// sets a give sub address
        /// </summary>
        /// <param name="subAddressType">specifies the sub address type</param>
        /// <param name="subAddress">specifies the sub address</param>
        internal void SetSubAddress(DaliSubAddressType subAddressType, byte subAddress)
        {
            SubAddressType = subAddressType;
            SubAddress = subAddress;
        }

        /// <summary>
        /// sets a given command with command type
        /// </summary>
        /// <param name="protocolType">specifies the protocol type (DALI base or DALI+)</param>
        /// <param name="commandSetType">specifies the type of the command set</param>
        /// <param name="command">specifies the command</param>
        internal void SetCommand(DaliProtocolType protocolType, DaliCommandSetType commandSetType, uint command)
        {
            ProtocolType = protocolType;
            CommandSetType = commandSetType;
            Command = command;
            // A command counts as valid only once SetCommand has been called; setting the address
            // alone does not make it valid.
            IsValid = true;
        }

        /// <summary>
        /// enumerates the bus command interpretation types
        /// </summary>
        internal enum DaliCommandSetType
        {
            None,
            Query8BitResponse,
            StdDapc,
            StdGenericCommand,
            StdSpecialCommand,
            OsmGenericCommand,
            OsmSpecialCommand,
            OsmChannelCommand,
            OsmInputValue,
            OsmInputDeviceCheck,
            InpGenericCommand,
            InpSpecialCommand,
            InpGenericEvent,
            InpPowerCycleEvent
        }
    }
}
