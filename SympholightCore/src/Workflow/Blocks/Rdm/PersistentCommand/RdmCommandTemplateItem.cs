/*
 * Describes command template items that are written to and read from XML. A base class holds a
 * display name and a description. A generic combobox item adds a typed default value and a list of
 * entries, and a byte specialization closes the generic type. The add method rejects null entries
 * and entries that are not RdmCommandTemplateItemComboboxEntry, then validates before appending.
 * As a result, entries added through it keep non-empty display names and unique values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Torverex.Contracts.Internal.RdmCommand;

namespace SympholightCore.Workflow.Blocks.Rdm.PersistentCommand
{
    /// <summary>
    /// XmlInclude registers the three derived entry types so XmlSerializer can write and read them
    /// wherever the base entry type is declared.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(RdmCommandTemplateByteItemComboboxEntry))]
    [XmlInclude(typeof(RdmCommandTemplateUInt16ItemComboboxEntry))]
    [XmlInclude(typeof(RdmCommandTemplateStringItemComboboxEntry))]
    public abstract class RdmCommandTemplateItem : IRdmCommandTemplateItem
    {
        [XmlAttribute]
        public string DisplayName { get; set; }

        [XmlAttribute]
        public string Description { get; set; }

        protected RdmCommandTemplateItem()
        {
        }
    }

    public abstract class RdmCommandTemplateItemCombobox<T> : RdmCommandTemplateItem, IRdmCommandTemplateItemCombobox<T>
    {
        /// <summary>
        /// Serialized as an array whose items are named "Entry". RdmEntries exposes this same list,
        /// and the add method appends to it.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Entry")]
        public List<RdmCommandTemplateItemComboboxEntry> Entries;

        /// <summary>
        /// XmlSerializer uses the parameterless constructor, so the list is created here to give
        /// deserialization and later adds a list to fill.
        /// </summary>
        protected RdmCommandTemplateItemCombobox()
        {
            Entries = new List<RdmCommandTemplateItemComboboxEntry>();
        }

        protected RdmCommandTemplateItemCombobox(string displayName, string description)
        {
            DisplayName = displayName;
            Description = description;
            Entries = new List<RdmCommandTemplateItemComboboxEntry>();
        }

        /// <summary>
        /// Written as an XML attribute and never compared against Entries, so a default need not
        /// match any entry value.
        /// </summary>
        [XmlAttribute]
        public T Default { get; set; }

        /// <summary>
        /// Kept out of XML because it is the same Entries list seen through the read-only
        /// interface.
        /// </summary>
        [XmlIgnore]
        public IReadOnlyList<IRdmCommandTemplateItemComboboxEntry> RdmEntries => Entries;

        public void AddCommandTemplateItemComboboxEntry(IRdmCommandTemplateItemComboboxEntry<T> entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException(nameof(entry));
            }

            // Entries holds the concrete entry type, so any other implementation of the interface
            // is rejected with ArgumentException.
            if (entry is RdmCommandTemplateItemComboboxEntry e)
            {
                // Validation runs before Add, so a rejected entry leaves the list unchanged.
                ValidateComboboxEntry(entry);

                Entries.Add(e);
            }
            else
            {
                throw new ArgumentException("The specified RDM command combobox entry is not supported.", nameof(entry));
            }
        }

        private void ValidateComboboxEntry(IRdmCommandTemplateItemComboboxEntry<T> comboboxEntry)
        {
            if (string.IsNullOrEmpty(comboboxEntry.DisplayName))
            {
                throw new ArgumentException("The DisplayName of an RDM combobox entry must not be empty.", nameof(RdmCommandTemplateItemComboboxEntry.DisplayName));
            }
            // Values are compared with object Equals, so for byte values 3 and 3 the boxed values
            // are equal and the second add throws.
            if (Entries.Count(x => Equals(((IRdmCommandTemplateItemComboboxEntry<T>)x).Value, comboboxEntry.Value)) > 0)
            {
                throw new ArgumentException("The Value of an RDM command templates combobox entry must be unique.", nameof(IRdmCommandTemplateItemComboboxEntry<T>.Value));
            }
        }
    }

    [Serializable]
    public sealed class RdmCommandTemplateItemByteCombobox : RdmCommandTemplateItemCombobox<byte>
    {
        /// <summary>
        /// Public parameterless constructor that XmlSerializer needs on the concrete type.
        /// </summary>
        public RdmCommandTemplateItemByteCombobox()
        {
        }

        public RdmCommandTemplateItemByteCombobox(string displayName, string description) : base(displayName, description)
        {
        }
    }
}
