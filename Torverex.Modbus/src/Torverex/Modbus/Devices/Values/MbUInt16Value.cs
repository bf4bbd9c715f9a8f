/*
 * Maps an unsigned 16-bit integer onto two bytes taken from Modbus words. It converts between the
 * raw value and a scaled double through ScaleFactor, and formats it as hex.
 */
namespace Torverex.Modbus.Devices.Values {
    using System;
    using System.Collections.Generic;
    using Commands;
    using Configs;

    internal class MbUInt16Value : ModbusValue<ushort> {
        public MbUInt16Value(IModbusDevice modbusDevice, ValueConfig valueConfig, ushort initialValue = 0)
            : base(modbusDevice, valueConfig, initialValue, 2) {
        }

        /// <summary>
        /// The cast truncates after dividing. For example, scaled 100 with factor 0.5 gives 200; a
        /// zero factor gives 0.
        /// </summary>
        public override ushort GetValueFromScaledValue(double scaledValue) =>
            (ushort) (ScaleFactor == 0d ? 0d : scaledValue / ScaleFactor);

        /// <summary>
        /// Multiplies back, so 200 with factor 0.5 gives 100.
        /// </summary>
        public override double GetScaledValueFromValue(ushort value) => value * ScaleFactor;

        public override void OnForceWriteValue() {
            // Sends two bytes in the machine's byte order.
            CreateAndEnqueueWriteModbusValueCommand(BitConverter.GetBytes(Value));
        }

        /// <summary>
        /// Returns whether the stored value changed; an equal value leaves it untouched.
        /// </summary>
        public override bool OnSetValue(ushort newValue, ref ushort currentValue) {
            if (newValue == currentValue) {
                return false;
            }
            currentValue = newValue;
            return true;
        }

        public override void OnValueChanged(ref ushort currentValue, bool createModbusCommand) {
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
            ushort curValue = BitConverter.ToUInt16(bytes, 0);

            SetInternalTypedValue(curValue, false);
        }

        public override string ConvertValueToHexString(ushort value) {
            // Four uppercase hex digits: 255 gives 00FF.
            return value.ToString("X4");
        }
    }
}
