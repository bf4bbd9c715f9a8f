/*
 * Describes a typed input field of an RDM command template, with a display name, description,
 * default, minimum, maximum and occurrence count, all written as XML attributes. The generic base
 * stores these values, and each sealed subclass fixes the value type to int, uint, short, ushort,
 * byte, sbyte, string, bool or DateTime. Each subclass has a parameterless constructor for XML
 * deserialization and a full constructor that forwards to the base. Some subclasses fill in values
 * themselves: bool fixes the range, string drops the range and default, and DateTime picks its own
 * default.
 */
namespace SympholightCore.Workflow.Blocks.Rdm.PersistentCommand
{
    using System;
    using System.Xml.Serialization;
    using Torverex.Contracts.Internal.RdmCommand;

    /// <summary>
    /// T is both the range type and the default type, so Min, Max and Default always share one
    /// type.
    /// </summary>
    public abstract class RdmCommandTemplateItemField<T> : RdmCommandTemplateItem, IRdmCommandTemplateItemField<T>
    {
        /// <summary>
        /// Sets every property from its arguments; occurrence defaults to 1 when the caller leaves
        /// it out.
        /// </summary>
        protected RdmCommandTemplateItemField(string displayName, T min, T max, string description, T defaultValue, byte occurrence = 1)
        {
            Min = min;

            Max = max;

            Description = description;

            Occurrence = occurrence;

            // Default is assigned through the property, so a subclass that hides it with its own
            // Default still leaves this base value set.
            Default = defaultValue;

            DisplayName = displayName;
        }

        /// <summary>
        /// Leaves every property at its type's default value, for example 0 for numbers and null
        /// for strings.
        /// </summary>
        protected RdmCommandTemplateItemField() { }

        [XmlAttribute]
        public T Default { get; set; }

        [XmlAttribute]
        public T Min { get; set; }

        [XmlAttribute]
        public T Max { get; set; }

        /// <summary>
        /// A byte, so the count can range from 0 to 255.
        /// </summary>
        [XmlAttribute]
        public byte Occurrence { get; set; }
    }

    [Serializable]
    public sealed class RdmCommandTemplateItemInt32Field : RdmCommandTemplateItemField<int>
    {
        public RdmCommandTemplateItemInt32Field() { }

        public RdmCommandTemplateItemInt32Field(string displayName, int min, int max, string description, int defaultValue, byte occurrence = 1) 
            : base(displayName, min, max, description, defaultValue, occurrence) { }
    }

    [Serializable]
    public sealed class RdmCommandTemplateItemUInt32Field : RdmCommandTemplateItemField<uint>
    {
        public RdmCommandTemplateItemUInt32Field() { }

        public RdmCommandTemplateItemUInt32Field(string displayName, uint min, uint max, string description, uint defaultValue, byte occurrence = 1)
            : base(displayName, min, max, description, defaultValue, occurrence) { }
    }

    [Serializable]
    public sealed class RdmCommandTemplateItemInt16Field : RdmCommandTemplateItemField<short>
    {
        public RdmCommandTemplateItemInt16Field() { }

        public RdmCommandTemplateItemInt16Field(string displayName, short min, short max, string description, short defaultValue, byte occurrence = 1)
            : base(displayName, min, max, description, defaultValue, occurrence) { }
    }

    [Serializable]
    public sealed class RdmCommandTemplateItemUInt16Field : RdmCommandTemplateItemField<ushort>
    {
        public RdmCommandTemplateItemUInt16Field() { }

        public RdmCommandTemplateItemUInt16Field(string displayName, ushort min, ushort max, string description, ushort defaultValue, byte occurrence = 1)
            : base(displayName, min, max, description, defaultValue, occurrence) { }
    }

    [Serializable]
    public sealed class RdmCommandTemplateItemByteField : RdmCommandTemplateItemField<byte>
    {
        public RdmCommandTemplateItemByteField() { }

        public RdmCommandTemplateItemByteField(string displayName, byte min, byte max, string description, byte defaultValue, byte occurrence = 1)
            : base(displayName, min, max, description, defaultValue, occurrence) { }
    }

    [Serializable]
    public sealed class RdmCommandTemplateItemSByteField : RdmCommandTemplateItemField<sbyte>
    {
        public RdmCommandTemplateItemSByteField() { }

        public RdmCommandTemplateItemSByteField(string displayName, sbyte min, sbyte max, string description, sbyte defaultValue, byte occurrence = 1)
            : base(displayName, min, max, description, defaultValue, occurrence) { }
    }

    [Serializable]
    public sealed class RdmCommandTemplateItemStringField : RdmCommandTemplateItemField<string>
    {
        public RdmCommandTemplateItemStringField() { }

        /// <summary>
        /// A string field has no range, so Min and Max are null, and its default is the empty
        /// string.
        /// </summary>
        public RdmCommandTemplateItemStringField(string displayName, string description, byte occurrence = 1) : base(displayName, null, null, description, string.Empty, occurrence) { }
    }

    [Serializable]
    public sealed class RdmCommandTemplateItemBoolField : RdmCommandTemplateItemField<bool>
    {
        public RdmCommandTemplateItemBoolField() { }

        /// <summary>
        /// The range is always false to true, so only the display name, description, default and
        /// occurrence come from the caller.
        /// </summary>
        public RdmCommandTemplateItemBoolField(string displayName, string description, bool defaultValue, byte occurrence = 1)
                : base(displayName, false, true, description, defaultValue, occurrence) { }
    }

    [Serializable]
    public sealed class RdmCommandTemplateItemDateTimeField : RdmCommandTemplateItemField<DateTime>
    {
        public RdmCommandTemplateItemDateTimeField() { }

        /// <summary>
        /// The default is the local time taken when the object is constructed, so two fields built
        /// at different moments get different defaults.
        /// </summary>
        public RdmCommandTemplateItemDateTimeField(string displayName, DateTime min, DateTime max, string description, byte occurrence = 1)
            : base(displayName, min, max, description, DateTime.Now, occurrence) { }
    }
}
