/*
 * Maps a signed 16-bit integer onto two bytes taken from Modbus words. It converts between the raw
 * value and a scaled double through ScaleFactor, and formats the raw bits as hex.
 */
namespace Torverex.Modbus.Devices.Values {
    using System;
    using System.Collections.Generic;
    using Commands;
    using Configs;

    internal class MbInt16Value : ModbusValue<short> {
        public MbInt16Value(IModbusDevice modbusDevice, ValueConfig valueConfig, short initialValue = 0)
            : base(modbusDevice, valueConfig, initialValue, 2) {
        }

        /// <summary>
        /// The cast truncates toward zero after dividing. For example, scaled 7.5 with factor 2
        /// gives 3; a zero factor gives 0.
        /// </summary>
        public override short GetValueFromScaledValue(double scaledValue) =>
            (short) (ScaleFactor == 0d ? 0d : scaledValue / ScaleFactor);

        /// <summary>
        /// Multiplies back, so 3 with factor 2 gives 6.
        /// </summary>
        public override double GetScaledValueFromValue(short value) => value * ScaleFactor;

        public override void OnForceWriteValue() {
            // Sends two bytes in the machine's byte order.
            CreateAndEnqueueWriteModbusValueCommand(BitConverter.GetBytes(Value));
        }

        /// <summary>
        /// Returns whether the stored value changed; an equal value leaves it untouched.
        /// </summary>
        public override bool OnSetValue(short newValue, ref short currentValue) {
            if (newValue == currentValue) {
                return false;
            }
            currentValue = newValue;
            return true;
        }

        public override void OnValueChanged(ref short currentValue, bool createModbusCommand) {
            if (createModbusCommand) {
                CreateAndEnqueueWriteModbusValueCommand(BitConverter.GetBytes(currentValue));
            }
        }

        public override void UpdateValue(SortedDictionary<ushort, ModbusWordValue> wordValues, bool createModbusCommand) {
            if (wordValues == null) {
                return;
            }

            // Mapping keys index this 2-byte buffer and must be 0 or 1; bytes with no matching
            // word stay zero.
            byte[] bytes = new byte[2];
            foreach (KeyValuePair<int, CellAddressByteMapping> pair in _byteToCellMappings) {
                if (wordValues.TryGetValue(pair.Value.ModbusAddress, out ModbusWordValue word)) {
                    bytes[pair.Key] = word.GetByteValue(pair.Value.ByteMapping);
                }
            }
            short curValue = BitConverter.ToInt16(bytes, 0);

            SetInternalTypedValue(curValue, false);
        }

        public override string ConvertValueToHexString(short value) {
            // Lowercase hex of the two's-complement bits: -1 gives ffff and 255 gives 00ff.
            return value.ToString("x4");
        }
    }
}
