/*
 * Holds per-value Modbus polling settings (identifier, unit, refresh interval) and a list of them
 * that converts to and from Base64-encoded UTF-8 XML. A list is built either from a device
 * configuration or from a serialized string, and it is sorted by Identifier in both cases.
 * Serialize sorts the list in place before writing. Unit is excluded from XML, so deserialized
 * entries get the empty Unit set by the parameterless constructor.
 */
using Torverex.Base;
using Torverex.Modbus.Configs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Torverex.Base.Utils;

namespace SympholightCore.Modbus
{
    /// <summary>
    /// Class to keep Modbus device values setup
    /// </summary>
    [Serializable]
    public class ModbusDeviceValueSetup
    {

        /// <summary>
        /// Used to serialize device input request values
        /// </summary>
        public ModbusDeviceValueSetup()
        {
            // Empty strings keep the Identifier comparisons used for sorting away from null.
            Identifier = string.Empty;
            Unit = string.Empty;
            // Assigned through the setter, like the other constructors, so the clamping rules
            // apply here too.
            ReadRefreshInterval = 5;
        }

        public ModbusDeviceValueSetup(string identifier, string unit, int readRefreshInterval)
        {
            Identifier = identifier;
            Unit = unit;
            ReadRefreshInterval = readRefreshInterval;
        }

        public ModbusDeviceValueSetup(ModbusDeviceValueSetup modbusValueSetup)
        {
            Identifier = modbusValueSetup.Identifier;
            Unit = modbusValueSetup.Unit;
            ReadRefreshInterval = modbusValueSetup.ReadRefreshInterval;
        }


        int _readRefreshInterval;
        /// <summary>
        /// Gets or sets modbus value refresh interval from the device
        /// </summary>
        [XmlAttribute("ReadRefreshInterval")]
        public int ReadRefreshInterval
        {
            get
            {
                return _readRefreshInterval;
            }
            set
            {
                // Negative values become 0 and values from 1 to 4 become 5, while 0 and anything
                // from 5 up are kept. For example, -3 gives 0, 2 gives 5 and 10 gives 10.
                if(value < 0)
                {
                    value = 0; // default
                }
                else if(value > 0 && value < 5)
                {
                    value = 5; // we cannot have less than 5 seconds polling interval.
                }
                _readRefreshInterval = value;
            }
        }

        /// <summary>
        /// Gets or sets identifier if this value
        /// </summary>
        [XmlAttribute("Identifier")]
        public string Identifier { get; set; }

        /// <summary>
        /// Gets or sets the unit of this value
        /// </summary>
        [XmlIgnore]
        public string Unit { get; set; }
    }

    /// <summary>
    /// Class to keep Modbus device values setup list
    /// </summary>
    [Serializable]
    public class ModbusDeviceValueSetupList: List<ModbusDeviceValueSetup>, ISerializableData
    {

        public static readonly ModbusDeviceValueSetupList Empty = new ModbusDeviceValueSetupList();

        public ModbusDeviceValueSetupList()
        {
        }

        /// <summary>
        /// Fills the new list from Base64 XML. Invalid Base64 or XML throws, and null or empty
        /// input decodes to an empty document, which deserialization rejects.
        /// </summary>
        public ModbusDeviceValueSetupList(String serializedData) 
        {
            CreateModbusValueSetupList(serializedData);
        }

        public override string ToString()
        {
            return "ModbusDeviceValueSetupList";
        }


        public string Serialize()
        {
            return SerializeList();
        }

        /// <summary>
        /// Create initial modbus values setup list
        /// </summary>
        /// <returns>an instance of <see cref="ModbusDeviceValueSetupList"/> as an initial device values setup</returns>
        public static ModbusDeviceValueSetupList CreateInitialModbusValueSetupList(IDeviceConfig deviceConfig)
        {
            ModbusDeviceValueSetupList createdModbusValueSetupList = new ModbusDeviceValueSetupList();
            // A missing configuration or missing ValueConfigs yields an empty list rather than an
            // error.
            if(deviceConfig?.ValueConfigs == null)
            {
                return createdModbusValueSetupList;
            }
            var deviceValueConfigs = deviceConfig?.ValueConfigs?.Configs;

            foreach (var deviceValueConfig in deviceValueConfigs)
            {
                createdModbusValueSetupList.Add(new ModbusDeviceValueSetup(
                    deviceValueConfig.Identifier,
                    deviceValueConfig.Unit,
                    deviceValueConfig.RefreshTimeInSeconds
                ));
            }

            // string.CompareTo compares culture-sensitively, so the order follows the current
            // culture.
            createdModbusValueSetupList.Sort((x, y) => x.Identifier.CompareTo(y.Identifier));
            return createdModbusValueSetupList;
        }


        private string SerializeList()
        {
            // Sorting mutates this list, so calling Serialize also reorders its items.
            Sort((x, y) => x.Identifier.CompareTo(y.Identifier));
            StringWriter xmlStringWriter = new StringWriter();
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ModbusDeviceValueSetupList));
            xmlSerializer.Serialize(xmlStringWriter, this);
            // The XML text is UTF-8 encoded and then Base64 encoded, which is the exact reverse of
            // CreateModbusValueSetupList.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(xmlStringWriter.ToString()));
        }

        private void CreateModbusValueSetupList(String xmlBase64)
        {
            String xml = Encoding.UTF8.GetString(Convert.FromBase64String(xmlBase64 ?? string.Empty));

            StringReader xmlStringReader = new StringReader(xml);

            ModbusDeviceValueSetupList csurs;

            
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ModbusDeviceValueSetupList));

            // Existing items are cleared first, so the list holds only the deserialized entries.
            base.Clear();

            // CheckCharacters set to false lets the reader accept characters that are invalid in
            // XML instead of throwing.
            using (XmlReader reader = XmlReader.Create(xmlStringReader, new XmlReaderSettings() { CheckCharacters = false }))
            {
                csurs = (ModbusDeviceValueSetupList)xmlSerializer.Deserialize(reader);
            }

            // Deserialized entries are sorted by Identifier before being copied into this list.
            csurs.Sort((x, y) => x.Identifier.CompareTo(y.Identifier));

            foreach (ModbusDeviceValueSetup csur in csurs)
            {
                base.Add(csur);
            }
        }
    }
}
