/*
 * Maps a boolean onto a 2-byte Modbus value using the coil convention of 0xFF00 for true and
 * 0x0000 for false, both when encoding writes and when decoding words read from the device. The
 * value converts to a scaled double through ScaleFactor.
 */
namespace Torverex.Modbus.Devices.Values {
    using System;
    using System.Collections.Generic;
    using Commands;
    using Configs;

    internal class MbBoolValue : ModbusValue<bool> {
        public MbBoolValue(IModbusDevice modbusDevice, ValueConfig valueConfig, bool initialValue = false)
            : base(modbusDevice, valueConfig, initialValue, 2) {
        }

        /// <summary>
        /// Any non-zero scaled value reads as true; true scales to ScaleFactor and false to zero.
        /// </summary>
        public override bool GetValueFromScaledValue(double scaledValue) {
            return scaledValue != 0d;
        }

        public override double GetScaledValueFromValue(bool value) {
            return value ? ScaleFactor : 0d;
        }

        public override void OnForceWriteValue() {
            // BitConverter uses the machine's byte order, so on a little-endian host true is sent
            // as the bytes 0x00, 0xFF.
            CreateAndEnqueueWriteModbusValueCommand(BitConverter.GetBytes(Value ? (ushort)0xFF00 : (ushort)0x0000));
        }

        /// <summary>
        /// Returns whether the stored value changed; an equal value leaves it untouched.
        /// </summary>
        public override bool OnSetValue(bool newValue, ref bool currentValue) {
            if (newValue == currentValue) {
                return false;
            }
            currentValue = newValue;
            return true;
        }

        public override void OnValueChanged(ref bool currentValue, bool createModbusCommand) {
            if (createModbusCommand) {
                CreateAndEnqueueWriteModbusValueCommand(BitConverter.GetBytes(currentValue ? (ushort)0xFF00 : (ushort)0x0000));
            }
        }

        /// <summary>
        /// Each mapping key is an index into the 2-byte buffer and must be 0 or 1. Words missing
        /// from wordValues leave their byte zero. Only exactly 0xFF00 decodes as true: on a
        /// little-endian host the bytes 0x00, 0xFF give true, while 0x01, 0x00 give 1 and thus
        /// false.
        /// </summary>
        public override void UpdateValue(SortedDictionary<ushort, ModbusWordValue> wordValues, bool createModbusCommand) {
            if (wordValues == null) {
                return;
            }

            byte[] bytes = new byte[2];
            foreach (KeyValuePair<int, CellAddressByteMapping> pair in _byteToCellMappings) {
                if (wordValues.TryGetValue(pair.Value.ModbusAddress, out ModbusWordValue word)) {
                    bytes[pair.Key] = word.GetByteValue(pair.Value.ByteMapping);
                }
            }
            ushort rawData = BitConverter.ToUInt16(bytes, 0);
            SetInternalTypedValue(rawData == 0xFF00, false);
        }

        public override string ConvertValueToHexString(bool value) {
            return value ? "FF00" : "0000";
        }
    }
}
