/*
 * Holds an RDM command template, meaning its header attributes plus an ordered list of items, in a
 * form XmlSerializer can write and read back. Items enter through AddCommandTemplateItem, which
 * rejects nulls and foreign implementations and validates names before appending. RdmItems exposes
 * that same list read-only through the interface. Because Items is a public field, deserialization
 * fills it directly without those checks.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Torverex.Contracts.Internal.RdmCommand;

namespace SympholightCore.Workflow.Blocks.Rdm.PersistentCommand
{
    /// <summary>
    /// XmlSerializer must know every concrete item subclass to round-trip the polymorphic Items
    /// list, so a new item type needs its own XmlInclude entry here or serialization of that item
    /// fails.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(RdmCommandTemplateItemBitfield))]
    [XmlInclude(typeof(RdmCommandTemplateItemBoolField))]
    [XmlInclude(typeof(RdmCommandTemplateItemByteField))]
    [XmlInclude(typeof(RdmCommandTemplateItemDateTimeField))]
    [XmlInclude(typeof(RdmCommandTemplateItemInt16Field))]
    [XmlInclude(typeof(RdmCommandTemplateItemInt32Field))]
    [XmlInclude(typeof(RdmCommandTemplateItemSByteField))]
    [XmlInclude(typeof(RdmCommandTemplateItemStringField))]
    [XmlInclude(typeof(RdmCommandTemplateItemUInt16Field))]
    [XmlInclude(typeof(RdmCommandTemplateItemUInt32Field))]
    [XmlInclude(typeof(RdmCommandTemplateItemByteCombobox))]
    [XmlInclude(typeof(RdmCommandTemplateItemStringCombobox))]
    [XmlInclude(typeof(RdmCommandTemplateItemUInt16Combobox))]
    public class RdmCommandTemplate : IRdmCommandTemplate
    {
        /// <summary>
        /// The version of this command template.
        /// </summary>
        [XmlAttribute]
        public int Version { get; set; }

        /// <summary>
        /// The command class of this command template.
        /// </summary>
        [XmlAttribute]
        public RdmCommandClass CommandClass { get; set; }

        /// <summary>
        /// The ID of this command template.
        /// </summary>
        [XmlAttribute]
        public Guid Id { get; set; }

        /// <summary>
        /// The name of this command template.
        /// </summary>
        [XmlAttribute]
        public string DisplayName { get; set; }

        /// <summary>
        /// The description of this command template.
        /// </summary>
        [XmlAttribute]
        public string Description { get; set; }

        /// <summary>
        /// PID of this template.
        /// </summary>
        [XmlAttribute]
        public ushort Pid { get; set; }

        /// <summary>
        /// Contains the items of this command template.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Item")]
        public List<RdmCommandTemplateItem> Items;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor. A new template starts with an empty
        /// list, never a null one.
        /// </summary>
        public RdmCommandTemplate()
        {
            this.Items = new List<RdmCommandTemplateItem>();
        }

        /// <summary>
        /// This returns the same list instance rather than a copy, so later additions show through
        /// it. It is ignored for XML so the items are not written twice.
        /// </summary>
        [XmlIgnore]
        public IReadOnlyList<IRdmCommandTemplateItem> RdmItems => this.Items;

        /// <summary>
        /// Checks run in order: null, concrete type, validation, then append. No duplicate check
        /// exists, so the same item can be added twice.
        /// </summary>
        public void AddCommandTemplateItem(IRdmCommandTemplateItem commandTemplateItem)
        {
            if (commandTemplateItem == null)
                throw new ArgumentNullException("commandTemplateItem");

            RdmCommandTemplateItem item = commandTemplateItem as RdmCommandTemplateItem;
            if (item != null)
            {
                ValidateCommandTemplateItem(item);
                this.Items.Add(item);
            }
            else
            {
                // Items implemented outside the RdmCommandTemplateItem hierarchy cannot be stored
                // in Items or serialized, so they are rejected.
                throw new ArgumentException("The specified command template item is not supported.", "commandTemplateItem");
            }
        }

        private static void ValidateCommandTemplateItem(IRdmCommandTemplateItem commandTemplateItem)
        {
            if (commandTemplateItem == null)
                throw new ArgumentNullException("commandTemplateItem");

            // IsNullOrEmpty lets whitespace-only text pass. Description is checked first, so an
            // item missing both fields reports Description.
            if (string.IsNullOrEmpty(commandTemplateItem.Description))
                throw new ArgumentException("The Description of an RDM command template item must not be empty.", "Description");

            if (string.IsNullOrEmpty(commandTemplateItem.DisplayName))
                throw new ArgumentException("The Display-Name of an RDM command template item must not be empty.", "DisplayName");
        }
    }
}
