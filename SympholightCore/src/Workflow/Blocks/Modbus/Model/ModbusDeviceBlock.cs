/*
 * Defines the Modbus device block type and the list of per-value setups that the block stores as
 * one of its properties. The static class builds the block type once, in its static constructor,
 * from the enable ports, a force-update event port and two properties hidden from the property
 * grid. The setup list is a serializable list that can be seeded from a device configuration,
 * searched by identifier, and written to or read from XML wrapped in Base64. Seeding, serializing
 * and loading each sort the entries by identifier with ordinal comparison, so their order stays
 * stable across a save and a load.
 */
using Torverex.Modbus.Configs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Torverex.Base.Utils;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Modbus.Model
{
    public static class ModbusDeviceBlock
    {
        public static readonly IBlockType Type;

        public static readonly string InputPortIdentifierPrefix = "In#";
        public static readonly string OutputPortIdentifierPrefix = "Out#";
        public static readonly string InputPortDisplayNamePrefix = "In ";
        public static readonly string OutputPortDisplayNamePrefix = "Out ";

        /// <summary>
        /// Set in the static constructor, which runs after the field initializers, so the prefixes
        /// are already assigned; "In#" gives 3 and "Out#" gives 4.
        /// </summary>
        public static readonly int InputPortIdentifierPrefixLength;
        public static readonly int OutputPortIdentifierPrefixLength;

        /// <summary>
        /// The default value is the shared Empty list instance.
        /// </summary>
        public static readonly SerializableBlockPropertyDescriptor<ModbusDeviceBlockValueSetupList> ModbusValueSetups =
                new SerializableBlockPropertyDescriptor<ModbusDeviceBlockValueSetupList>("ModbusValueSetups", "Modbus Value Setup Setups", ModbusDeviceBlockValueSetupList.Empty, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "Set the name of the reference ballast");

        public static BoolBlockPropertyDescriptor HasDefinedPorts =
            new BoolBlockPropertyDescriptor("HasDefinedPorts", "HasDefinedPorts", false, WorkflowPropertyAccess.DesignTimeOnly,
                "Mark this after initial port setting");

        /// <summary>
        /// Event input labelled "Update All" in the block's port list.
        /// </summary>
        internal static readonly EventInPortDescriptor ForceUpdate = new EventInPortDescriptor("ForceUpdate", "Update All");

        static ModbusDeviceBlock()
        {
            InputPortIdentifierPrefixLength = InputPortIdentifierPrefix.Length;
            OutputPortIdentifierPrefixLength = OutputPortIdentifierPrefix.Length;

            IPortDescriptor[] portDescriptors = {
                DeactivatableBlock.Enable,
                DeactivatableBlock.IsEnabled,
                ForceUpdate,
            };

            BlockPropertyDescriptor[] blockPropertyDescriptors = {
                ModbusValueSetups,
                HasDefinedPorts
            };

            InterchangeableInputDescriptor[] interchangeableInputDescriptors = { };

            // Both properties are hidden from the property grid, so neither is edited there
            // directly.
            ModbusValueSetups.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
            HasDefinedPorts.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));

            // Builds the block type from the three ports, the two properties and an empty set of
            // interchangeable inputs.
            Type = new BlockType(
                "ModbusDevice",
                "Modbus Device",
                false,
                portDescriptors,
                blockPropertyDescriptors,
                interchangeableInputDescriptors);
        }
    }

    [Serializable]
    public class ModbusDeviceBlockValueSetupList : List<ModbusDeviceBlockValueSetup>, ISerializableData
    {
        /// <summary>
        /// One shared instance, used as the default value of the ModbusValueSetups property.
        /// </summary>
        public static readonly ModbusDeviceBlockValueSetupList Empty = new ModbusDeviceBlockValueSetupList();

        public ModbusDeviceBlockValueSetupList()
        {
        }

        /// <summary>
        /// Fills this new instance from the Base64 text that Serialize produces.
        /// </summary>
        public ModbusDeviceBlockValueSetupList(string serializedData)
        {
            CreateModbusValueSetupList(serializedData);
        }

        public override string ToString()
        {
            return "ModbusDeviceBlockValueSetupList";
        }

        /// <summary>
        /// Returns Base64-encoded XML and, as a side effect, sorts this list in place.
        /// </summary>
        public string Serialize()
        {
            return SerializeList();
        }

        /// <summary>
        /// Returns a new, empty list when the config or its ValueConfigs is null; otherwise it
        /// returns one setup per value config, sorted by identifier.
        /// </summary>
        internal static ModbusDeviceBlockValueSetupList CreateInitialModbusValueSetupList(IDeviceConfig deviceConfig)
        {
            ModbusDeviceBlockValueSetupList serializableList = new ModbusDeviceBlockValueSetupList();
            if (deviceConfig?.ValueConfigs == null)
            {
                return serializableList;
            }

            IReadOnlyList<IValueConfig> configs = deviceConfig.ValueConfigs.Configs;
            foreach (var item in configs)
            {
                serializableList.Add(new ModbusDeviceBlockValueSetup(item.Identifier, item.Unit, item.ScaledUnit, item.IsWritable, item.IsReadable, 
                    item.IsWritable, item.IsReadable, item.RefreshTimeInSeconds, item.HasScaledValue));
            }
            // Ordinal comparison orders by code point, so "Zone" sorts before "amp" because 'Z' is
            // 90 and 'a' is 97.
            serializableList.Sort((x, y) => string.Compare(x.Identifier, y.Identifier, StringComparison.Ordinal));

            return serializableList;
        }

        /// <summary>
        /// Linear scan that returns the first entry whose identifier matches exactly, with case
        /// counted, or null when no entry matches.
        /// </summary>
        public ModbusDeviceBlockValueSetup GetByIdentifier(string identifier)
        {
            foreach (var item in this)
            {
                if (item.Identifier == identifier)
                {
                    return item;
                }
            }

            return null;
        }

        private string SerializeList()
        {
            Sort((x, y) => string.Compare(x.Identifier, y.Identifier, StringComparison.Ordinal));

            var sw = new StringWriter();
            var serializer = new XmlSerializer(typeof(ModbusDeviceBlockValueSetupList));
            serializer.Serialize(sw, this);

            // The XML text is encoded as UTF-8 and then as Base64, so it can be stored as a single
            // plain string value.
            string result = Convert.ToBase64String(Encoding.UTF8.GetBytes(sw.ToString()));

            return result;
        }

        private void CreateModbusValueSetupList(string xmlBase64)
        {
            // A null argument is replaced with an empty string before decoding.
            string xmlString = Encoding.UTF8.GetString(Convert.FromBase64String(xmlBase64 ?? string.Empty));

            var stringReader = new StringReader(xmlString);
            var serializer = new XmlSerializer(typeof(ModbusDeviceBlockValueSetupList));
            ModbusDeviceBlockValueSetupList setupList;

            // Clears the list so that only the deserialized entries remain.
            Clear();

            // Character checking is switched off, so the reader does not reject characters that
            // fall outside the range XML allows.
            using (var reader = XmlReader.Create(stringReader, new XmlReaderSettings() { CheckCharacters = false }))
            {
                setupList = (ModbusDeviceBlockValueSetupList)serializer.Deserialize(reader);
            }

            // Sorting again on load gives the same order even when the stored XML was not sorted.
            setupList.Sort((x, y) => string.Compare(x.Identifier, y.Identifier, StringComparison.Ordinal));

            foreach (var item in setupList)
            {
                Add(item);
            }
        }
    }
}
