/*
 * Maps an unsigned 32-bit integer onto four bytes taken from Modbus words. It converts between the
 * raw value and a scaled double through ScaleFactor, and formats it as hex.
 */
namespace Torverex.Modbus.Devices.Values {
    using System;
    using System.Collections.Generic;
    using Commands;
    using Configs;

    internal class MbUInt32Value : ModbusValue<uint> {
        public MbUInt32Value(IModbusDevice modbusDevice, ValueConfig valueConfig, uint initialValue = 0)
            : base(modbusDevice, valueConfig, initialValue, 4) {
        }

        /// <summary>
        /// The cast truncates after dividing. For example, scaled 10 with factor 4 gives 2 from
        /// 2.5; a zero factor gives 0.
        /// </summary>
        public override uint GetValueFromScaledValue(double scaledValue) => 
            (uint) (ScaleFactor == 0d ? 0d : scaledValue / ScaleFactor);

        /// <summary>
        /// Multiplies back, so 2 with factor 4 gives 8.
        /// </summary>
        public override double GetScaledValueFromValue(uint value) => value * ScaleFactor;

        public override void OnForceWriteValue() {
            // Sends four bytes in the machine's byte order.
            CreateAndEnqueueWriteModbusValueCommand(BitConverter.GetBytes(Value));
        }

        /// <summary>
        /// Returns whether the stored value changed; an equal value leaves it untouched.
        /// </summary>
        public override bool OnSetValue(uint newValue, ref uint currentValue) {
            if (newValue == currentValue) {
                return false;
            }
            currentValue = newValue;
            return true;
        }

        public override void OnValueChanged(ref uint currentValue, bool createModbusCommand) {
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
            uint curValue = BitConverter.ToUInt32(bytes, 0);

            // Caches the scaled form of the decoded value in the base field before the raw value
            // is stored.
            _scaledValue = GetScaledValueFromValue(curValue);

            SetInternalTypedValue(curValue, false);
        }

        public override string ConvertValueToHexString(uint value) {
            // Eight uppercase hex digits: 4294967295 gives FFFFFFFF.
            return value.ToString("X8");
        }
    }
}
