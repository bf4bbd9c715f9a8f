/*
 * Maps a signed 32-bit integer onto four bytes taken from Modbus words. It converts between the
 * raw value and a scaled double through ScaleFactor, and formats the raw bits as hex.
 */
namespace Torverex.Modbus.Devices.Values {
    using System;
    using System.Collections.Generic;
    using Commands;
    using Configs;

    internal class MbInt32Value : ModbusValue<int> {
        public MbInt32Value(IModbusDevice modbusDevice, ValueConfig valueConfig, int initialValue = 0)
            : base(modbusDevice, valueConfig, initialValue, 4) {
        }

        /// <summary>
        /// The cast truncates toward zero after dividing. For example, scaled -7.5 with factor 2
        /// gives -3; a zero factor gives 0.
        /// </summary>
        public override int GetValueFromScaledValue(double scaledValue) =>
            (int) (ScaleFactor == 0d ? 0d : scaledValue / ScaleFactor);

        /// <summary>
        /// Multiplies back, so -3 with factor 2 gives -6.
        /// </summary>
        public override double GetScaledValueFromValue(int value) => value * ScaleFactor;

        public override void OnForceWriteValue() {
            // Sends four bytes in the machine's byte order.
            CreateAndEnqueueWriteModbusValueCommand(BitConverter.GetBytes(Value));
        }

        /// <summary>
        /// Returns whether the stored value changed; an equal value leaves it untouched.
        /// </summary>
        public override bool OnSetValue(int newValue, ref int currentValue) {
            if (newValue == currentValue) {
                return false;
            }
            currentValue = newValue;
            return true;
        }

        public override void OnValueChanged(ref int currentValue, bool createModbusCommand) {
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
            int curValue = BitConverter.ToInt32(bytes, 0);

            SetInternalTypedValue(curValue, false);
        }

        public override string ConvertValueToHexString(int value) {
            // Uppercase hex of the two's-complement bits: -1 gives FFFFFFFF.
            return value.ToString("X8");
        }
    }
}
