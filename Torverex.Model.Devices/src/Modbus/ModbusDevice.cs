/*
 * A live Modbus device whose value points are described by a JSON array held in its MetaData
 * property. Whenever that property changes or the object reloads, the description is parsed again,
 * the lookup by value identifier is rebuilt and a typed property is registered for each entry.
 * Subclasses can clear their own value state before each rebuild and react to each created
 * property.
 */
using System;
using System.Collections.Concurrent;
using System.Text.Json;
using Torverex.DistributedData;

namespace Torverex.Model.Devices.Modbus
{
    public class ModbusDevice : LiveDevice
    {
        protected readonly IDistributedObjectProperty<string> NameProperty;
        protected readonly IDistributedObjectProperty<string> MetaDataProperty;


        public ModbusDevice(DistributedRepository owner, string type, string identifier) : base(owner, type, identifier)
        {
            ModbusValueInformation = new ConcurrentDictionary<string, ModbusValueInformation>();
            
            NameProperty = RegisterProperty("Name", string.Empty);
            // The default "[]" parses to an empty array, so a new device has no value points.
            MetaDataProperty = RegisterProperty("MetaData", "[]");
        }


        public string Name
        {
            get => NameProperty.Value;
            set => NameProperty.Value = value;
        }
        public ConcurrentDictionary<string, ModbusValueInformation> ModbusValueInformation { get; }


        public override void GetDeviceInformation(out string name, out string manufacturer, out string address)
        {
            name = Name;
            manufacturer = null;
            // The identifier is reported as the address, and no manufacturer is given.
            address = Identifier;
        }


        public override bool CheckIfConnected()
        {
            // This class always reports itself as connected.
            return true;
        }


        protected override void OnPropertyUpdate<TValueType>(IDistributedObjectProperty<TValueType> property, TValueType oldValue, TValueType newValue)
        {
            // The base runs first; only a MetaData change triggers a rebuild.
            base.OnPropertyUpdate(property, oldValue, newValue);
            
            if (property == MetaDataProperty)
                UpdateMetaDataAndProperties();
        }


        protected override void OnReload()
        {
            base.OnReload();
            UpdateMetaDataAndProperties();
        }


        /// <summary>
        /// Called once for each typed property, with the entry that produced it.
        /// </summary>
        protected virtual void OnModbusValuePropertyCreated<TObjectType>(IDistributedObjectProperty<TObjectType> valueProperty, ModbusValueInformation modbusValueInformation)
        {
        }


        /// <summary>
        /// Called at the start of every rebuild, before the dictionary is cleared.
        /// </summary>
        protected virtual void CleanupValueProperties()
        {
        }


        private void UpdateMetaDataAndProperties()
        {
            CleanupValueProperties();

            ModbusValueInformation[] metaData;
            try
            {
                // For example, [{"ValueIdentifier":"Temp","ValueType":"Float32"}] yields one
                // entry; matching of JSON names to properties is case-sensitive by default in
                // System.Text.Json.
                metaData = System.Text.Json.JsonSerializer.Deserialize<ModbusValueInformation[]>(MetaDataProperty.Value) ?? Array.Empty<ModbusValueInformation>();
            }
            catch (Exception)
            {
                // Any parse failure, like a JSON null, leaves the device with no value points and
                // raises no error.
                metaData = Array.Empty<ModbusValueInformation>();
            }
            
            ModbusValueInformation.Clear();
            foreach (var modbusValue in metaData)
            {
                // A later entry with the same identifier overwrites an earlier one, and a null
                // identifier makes the indexer throw ArgumentNullException.
                ModbusValueInformation[modbusValue.ValueIdentifier] = modbusValue;
                
                CreatePropertyFromModbusValue(modbusValue);
            }
        }
        
        
        private void CreatePropertyFromModbusValue(ModbusValueInformation modbusValueInformation)
        {
            // The string match is exact and case-sensitive; an unknown or null type registers no
            // property, but the entry stays in ModbusValueInformation.
            switch (modbusValueInformation.ValueType)
            {
                case Modbus.ModbusValueInformation.ValueTypeBool:
                {
                    var valueProperty = RegisterProperty(modbusValueInformation.ValueIdentifier, false);
                    OnModbusValuePropertyCreated(valueProperty, modbusValueInformation);
                
                    break;
                }
                case Modbus.ModbusValueInformation.ValueTypeFloat32:
                {
                    var valueProperty = RegisterProperty(modbusValueInformation.ValueIdentifier, 0.0f);
                    OnModbusValuePropertyCreated(valueProperty, modbusValueInformation);
                
                    break;
                }
                case Modbus.ModbusValueInformation.ValueTypeUInt16:
                {
                    var valueProperty = RegisterProperty(modbusValueInformation.ValueIdentifier, (ushort) 0);
                    OnModbusValuePropertyCreated(valueProperty, modbusValueInformation);
                
                    break;
                }
                case Modbus.ModbusValueInformation.ValueTypeInt16:
                {
                    var valueProperty = RegisterProperty(modbusValueInformation.ValueIdentifier, (short) 0);
                    OnModbusValuePropertyCreated(valueProperty, modbusValueInformation);
                
                    break;
                }
                case Modbus.ModbusValueInformation.ValueTypeUInt32:
                {
                    var valueProperty = RegisterProperty(modbusValueInformation.ValueIdentifier, 0u);
                    OnModbusValuePropertyCreated(valueProperty, modbusValueInformation);
                
                    break;
                }
                case Modbus.ModbusValueInformation.ValueTypeInt32:
                {
                    var valueProperty = RegisterProperty(modbusValueInformation.ValueIdentifier, 0);
                    OnModbusValuePropertyCreated(valueProperty, modbusValueInformation);
                
                    break;
                }
            }
        }
    }
}
