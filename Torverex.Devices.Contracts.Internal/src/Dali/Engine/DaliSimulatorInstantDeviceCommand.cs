using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using System.ComponentModel;

namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
    /// <summary>
    /// Control the simulation-instant device's state.
    /// </summary>
    public class DaliSimulatorInstantDeviceCommand
    {
        /// <summary>
        /// The states use only bits 1 and 2 (0x0 to 0x6). This leaves bit 0 free for the movement
        /// flag and bit 3 free for OccupancySensorType, so OR-ing them together never clobbers a
        /// state.
        /// </summary>
        public enum OccupancyState
        {
            Vacant = 0x0,
            Occupied = 0x2,
            StillVacant = 0x4,
            StillOccupied = 0x6,
        }

        /// <summary>
        /// MovementSensor is bit 3 (0x8). It sits outside the OccupancyState bits and the movement
        /// bit, so it can be OR'd onto any state.
        /// </summary>
        public enum OccupancySensorType
        {
            PresenceSensor = 0x0,
            MovementSensor = 0x8,
        }

        /// <summary>
        /// Only StdInputGenericValue is set explicitly, and the members after it count up from
        /// there: ButtonReleased is 2, and so on up to AbsoluteValue at 13. Inserting or reordering
        /// a member shifts every later number.
        /// </summary>
        public enum SimulatorInstantCommandType
        {
            /// <summary>
            /// No or unknown message type.
            /// Used internally.
            /// </summary>
            [Description("None")]
            None = 0,

            /// <summary>
            /// Standard input: Generic value (e.g. shutter positioning device...)
            /// 
            /// The value contains any value in absolute unit.
            /// </summary>
            [Description("GenericValue")]
            StdInputGenericValue = 1,

            /// <summary>
            /// Standard input: Circuit Released.
            /// 
            /// Value contains the Bit Mask of the released circuits.
            /// </summary>
            [Description("ButtonReleased")]
            StdInputButtonReleased,

            /// <summary>
            /// Standard input: Circuit Pressed.
            /// 
            /// Value contains the Bit Mask of the pressed circuits.
            /// </summary>
            [Description("ButtonPressed")]
            StdInputButtonPressed,

            /// <summary>
            /// Standard input: Press quickly applied-released.
            /// 
            /// Value contains the Bit Mask of the circuits that has been pressed.
            /// </summary>
            [Description("ButtonShortPress")]
            StdInputButtonShortPress,

            /// <summary>
            /// Standard input: Double press quickly applied-released.
            /// 
            /// Value contains the Bit Mask of the circuits that has been pressed.
            /// </summary>
            [Description("ButtonDoublePress")]
            StdInputButtonDoublePress,

            /// <summary>
            /// Standard input only.
            /// Send a Long Press Start command.
            /// 
            /// Value contains the Bit Mask of the circuits that has been pressed.
            /// </summary>
            [Description("ButtonLongPressStart")]
            StdInputButtonLongPressStart,

            /// <summary>
            /// Standard input only.
            /// Send a Long Press Repeat command.
            /// 
            /// Value contains the Bit Mask of the circuits that has been pressed.
            /// </summary>
            [Description("ButtonLongPressRepeat")]
            StdInputButtonLongPressRepeat,

            /// <summary>
            /// Standard input only.
            /// Send a Long Press Stop command.
            /// 
            /// Value contains the Bit Mask of the circuits that has been pressed.
            /// </summary>
            [Description("ButtonLongPressStop")]
            StdInputButtonLongPressStop,

            /// <summary>
            /// Standard input only.
            /// Switch a circuit to free state.
            /// 
            /// Value contains the Bit Mask of the circuits to be in free state.
            /// </summary>
            [Description("ButtonFree")]
            StdInputButtonFree,

            /// <summary>
            /// Standard input only.
            /// Switch a circuit to stuck state.
            /// 
            /// Value contains the Bit Mask of the circuits to be in stuck state.
            /// </summary>
            [Description("ButtonStuck")]
            StdInputButtonStuck,

            /// <summary>
            /// Standard input: Light sensor value (e.g. day light/lumen sensor...)
            /// 
            /// Value contains the value in lux.
            /// </summary>
            [Description("LightSensorValue")]
            StdInputLightSensorValue,

            /// <summary>
            /// Standard input: Occupancy/Presence sensor (e.g. occupancy detector...)
            /// 
            /// Value contains the state of the sensor. (OccupancyState)
            /// Movement sensor flag needs to be OR'd if required (OccupancySensorType.MovementSensor)
            /// </summary>
            [Description("OccupancySensorValue")]
            StdInputOccupancySensorValue,

            /// <summary>
            /// Sets an absolute value for the specified generator (e.g. for the specified address or all addresses).
            /// First Value is the value.
            /// </summary>
            [Description("AbsoluteValue")]
            StdInputAbsoluteValue,
        }

        /// <summary>
        /// The value is taken as uint but stored in the ulong Value field. Value therefore never
        /// exceeds uint.MaxValue, and the widening loses nothing.
        /// </summary>
        public DaliSimulatorInstantDeviceCommand(DaliProtocolType protocolType, DaliAddressType addressType, byte address, byte instance,
            SimulatorInstantCommandType commandType,
            uint value)
        {
            this.ProtocolType = protocolType;
            this.AddressType = addressType;
            this.Address = address;
            this.Instance = instance;
            this.CommandType = commandType;
            this.Value = value;
        }

        /// <summary>
        /// Enabled protocol type.
        /// </summary>
        public readonly DaliProtocolType ProtocolType;

        /// <summary>
        /// Address type.
        /// </summary>
        public readonly DaliAddressType AddressType;

        /// <summary>
        /// Address value.
        /// </summary>
        public readonly byte Address;

        /// <summary>
        /// Instance: e.g. 1-Button value.
        /// </summary>
        public readonly byte Instance;

        /// <summary>
        /// Specify which action to perform.
        /// </summary>
        public readonly SimulatorInstantCommandType CommandType;

        /// <summary>
        /// Event value.
        /// 
        /// Refer to SimulatorInstantCommandType description for more details.
        /// </summary>
        public readonly ulong Value;

        /// <summary>
        /// Automatically create the event info to send.
        /// </summary>
        /// <param name="movement">Movement-type event?</param>
        /// <param name="occupancyState">Type of event as described by OccupancyState.</param>
        /// <param name="sensorType">Type of sensor as described by OccupancySensorType.</param>
        /// <returns>Stateinfo value to return.</returns>
        public uint SetOccupancySensorEventInfo(bool movement, OccupancyState occupancyState, OccupancySensorType sensorType)
        {
            // Bit layout: bit 0 is movement, bits 1-2 are the occupancy state, and bit 3 is the
            // sensor type. Example: movement true, StillOccupied (0x6) and MovementSensor (0x8)
            // give 1 | 6 | 8 = 15 (0xF). Vacant with a presence sensor and no movement gives 0.
            // The result depends only on the arguments. It does not touch this instance's Value,
            // so pass it to a new command to use it.
            return (uint) ((movement ? 1 : 0) | (int) occupancyState | (int) sensorType);
        }
    }
}
