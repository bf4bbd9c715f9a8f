/*
 * Maps a 32-bit float onto four bytes taken from Modbus words. It converts between the raw value
 * and a scaled double through ScaleFactor, and shows the float's IEEE bit pattern as hex.
 */
namespace Torverex.Modbus.Devices.Values {
    using System;
    using System.Collections.Generic;
    using Commands;
    using Configs;

    internal class MbFloat32Value : ModbusValue<float> {
        public MbFloat32Value(IModbusDevice modbusDevice, ValueConfig valueConfig, float initialValue = 0)
            : base(modbusDevice, valueConfig, initialValue, 4) {
        }

        /// <summary>
        /// Divides by ScaleFactor, with a zero factor yielding 0 instead of infinity or NaN. For
        /// example, scaled 12.5 with factor 0.5 gives 25.
        /// </summary>
        public override float GetValueFromScaledValue(double scaledValue) =>
            (float)(ScaleFactor == 0d ? 0d : scaledValue / ScaleFactor);

        /// <summary>
        /// Multiplies back, so 25 with factor 0.5 gives 12.5.
        /// </summary>
        public override double GetScaledValueFromValue(float value) => value * ScaleFactor;

        public override void OnForceWriteValue() {
            // Sends the four bytes in the machine's byte order.
            CreateAndEnqueueWriteModbusValueCommand(BitConverter.GetBytes(Value));
        }

        /// <summary>
        /// The check uses ==, so a NaN never equals the current value and always counts as a
        /// change.
        /// </summary>
        public override bool OnSetValue(float newValue, ref float currentValue) {
            if (newValue == currentValue) {
                return false;
            }
            currentValue = newValue;
            return true;
        }

        public override void OnValueChanged(ref float currentValue, bool createModbusCommand) {
            if (createModbusCommand) {
                CreateAndEnqueueWriteModbusValueCommand(BitConverter.GetBytes(currentValue));
            }
        }

        public override void UpdateValue(SortedDictionary<ushort, ModbusWordValue> wordValues, bool createModbusCommand) {
            if (wordValues == null) {
                return;
            }

            // Mapping keys index this 4-byte buffer and must stay within 0 to 3; bytes with no
            // matching word stay zero.
            byte[] bytes = new byte[4];
            foreach (KeyValuePair<int, CellAddressByteMapping> pair in _byteToCellMappings) {
                if (wordValues.TryGetValue(pair.Value.ModbusAddress, out ModbusWordValue word)) {
                    bytes[pair.Key] = word.GetByteValue(pair.Value.ByteMapping);
                }
            }
            float curValue = BitConverter.ToSingle(bytes, 0);

            SetInternalTypedValue(curValue, false);
        }

        public override string ConvertValueToHexString(float value) {
            // Reinterprets the float's bits, not its numeric value: 1.0f gives 3F800000.
            return BitConverter.ToUInt32(BitConverter.GetBytes(value), 0).ToString("X8");
        }
    }
}
