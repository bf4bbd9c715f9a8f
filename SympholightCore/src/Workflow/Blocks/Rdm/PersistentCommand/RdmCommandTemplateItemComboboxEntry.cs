/*
 * Defines the entries a combobox-style template item can offer. Each entry has an XML-attribute
 * display name and description, and a typed Value of byte, string or ushort. Each concrete entry
 * class pairs that Value with the matching generic IRdmCommandTemplateItemComboboxEntry interface.
 */
namespace SympholightCore.Workflow.Blocks.Rdm.PersistentCommand
{
    using System;
    using System.Xml.Serialization;
    using Torverex.Contracts.Internal.RdmCommand;

    /// <summary>
    /// The shared base that holds the text shown for an entry; it is abstract, so only the typed
    /// subclasses are ever created.
    /// </summary>
    [Serializable]
    public abstract class RdmCommandTemplateItemComboboxEntry : IRdmCommandTemplateItemComboboxEntry
    {
        [XmlAttribute]
        public string DisplayName { get; set; }

        [XmlAttribute]
        public string Description { get; set; }
    }

    /// <summary>
    /// Each typed entry adds only a Value property written as an XML attribute.
    /// </summary>
    [Serializable]
    public class RdmCommandTemplateByteItemComboboxEntry
        : RdmCommandTemplateItemComboboxEntry, IRdmCommandTemplateItemComboboxEntry<byte>
    {
        [XmlAttribute]
        public byte Value { get; set; }
    }

    [Serializable]
    public class RdmCommandTemplateStringItemComboboxEntry
        : RdmCommandTemplateItemComboboxEntry, IRdmCommandTemplateItemComboboxEntry<string>
    {
        [XmlAttribute]
        public string Value { get; set; }
    }

    [Serializable]
    public class RdmCommandTemplateUInt16ItemComboboxEntry
        : RdmCommandTemplateItemComboboxEntry, IRdmCommandTemplateItemComboboxEntry<ushort>
    {
        [XmlAttribute]
        public ushort Value { get; set; }
    }
}
