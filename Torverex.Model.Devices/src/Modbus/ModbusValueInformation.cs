/*
 * One Modbus value point as read from a device's MetaData JSON; System.Text.Json fills it through
 * the public setters.
 */
namespace Torverex.Model.Devices.Modbus
{
    public class ModbusValueInformation
    {
        /// <summary>
        /// ModbusDevice compares ValueType against these strings to pick the property type.
        /// </summary>
        public const string ValueTypeBool = "Bool";
        public const string ValueTypeFloat32 = "Float32";
        public const string ValueTypeUInt16 = "UInt16";
        public const string ValueTypeInt16 = "Int16";
        public const string ValueTypeUInt32 = "UInt32";
        public const string ValueTypeInt32 = "Int32";
        
        
        /// <summary>
        /// Key in the device's lookup and name of the registered property.
        /// </summary>
        public string ValueIdentifier { get; set; }
        public string Description { get; set; }
        public bool IsReadable { get; set; }
        public bool IsWritable { get; set; }
        public double ScaleFactor { get; set; }
        public string ScaledUnit { get; set; }
        public string Unit { get; set; }
        public int RefreshTimeInSeconds { get; set; }
        public string ValueType { get; set; }
    }
}
