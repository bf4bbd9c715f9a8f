/*
 * Presents one Modbus value definition together with a device identifier and a current value for
 * API output. Most properties read straight through to the wrapped ModbusValueInformation. The
 * scaled value is computed once in the constructor, so it does not follow later changes to the
 * definition.
 */
using System;
using System.Text.Json;
using Torverex.Model.Devices.Modbus;

namespace Torverex.Sympholight.PublicApi.Modbus
{
    public class ModbusValueInfo
    {
        private readonly ModbusValueInformation _modbusValue;

        public ModbusValueInfo(ModbusValueInformation modbusValue, string deviceIdentifier, object currentValue)
        {
            if (modbusValue == null)
            {
                // Every pass-through property dereferences the definition, so it is required.
                throw new ArgumentNullException(nameof(modbusValue));
            }

            DeviceIdentifier = deviceIdentifier;
            _modbusValue = modbusValue;
            Value = currentValue;
            // Must run after _modbusValue is set, because ScaleFactor reads it.
            SetScaledValue(currentValue);
        }

        public string ValueIdentifier => _modbusValue.ValueIdentifier;

        public string DeviceIdentifier { get; }

        public string ValueType => GetValueType();

        public string Description => _modbusValue.Description;

        public bool IsReadable => _modbusValue.IsReadable;

        public bool IsWritable => _modbusValue.IsWritable;

        public int RefreshTimeInSeconds => _modbusValue.RefreshTimeInSeconds;

        public double ScaleFactor => _modbusValue.ScaleFactor;

        public double ScaledValue { get; private set; }

        public string ScaledUnit => _modbusValue.ScaledUnit;

        public string Unit => _modbusValue.Unit;

        public object Value { get; }

        private string GetValueType()
        {
            switch (_modbusValue.ValueType)
            {
                case "Bool":
                    return "bool";

                case "UInt16":
                    return "uint16";

                case "Int16":
                    return "int16";

                case "UInt32":
                    return "uint32";

                case "Int32":
                    return "int32";

                case "Float32":
                    return "float32";
            }

            // Unknown or null type names yield an empty string rather than an error.
            return string.Empty;
        }

        private void SetScaledValue(object value)
        {
            try
            {
                // ScaledValue stays 0 for JSON element values.
                if (value is JsonElement)
                {
                    // Cannot convert directly to double...
                    return;
                }

                if (value is bool @bool)
                {
                    // true scales to ScaleFactor and false to 0; for example, with ScaleFactor
                    // 2.5, true gives 2.5.
                    ScaledValue = @bool ? (1 * ScaleFactor) : 0;
                }
                else
                {
                    // For example, a raw 250 with ScaleFactor 0.1 gives 25. A null value converts
                    // to 0, and strings are parsed with the current culture.
                    ScaledValue = Convert.ToDouble(value) * ScaleFactor;
                }
            }
            catch (Exception e)
            {
                // A failed conversion is only written to the console, and ScaledValue stays 0.
                Console.WriteLine(e);
            }
        }
    }
}
