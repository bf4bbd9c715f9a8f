/*
 * Holds a bitmask default value for an RDM command template item in two forms: a BitArray kept in
 * _defaultValueInternal, and the string Default inherited from
 * RdmCommandTemplateItemField<string>. The Default setter and the DefaultValueInternal setter both
 * rebuild the inherited string with BitArraySerializer.GetTextValue from the array, so the two
 * forms stay in step. Text that BitArraySerializer.ParseTextValue rejects raises
 * ArgumentException.
 */
namespace SympholightCore.Workflow.Blocks.Rdm.PersistentCommand
{
    using System;
    using System.Collections;
    using System.Xml.Serialization;
    using Torverex.Base.Data.Serialization;

    [Serializable]
    public sealed class RdmCommandTemplateItemBitfield : RdmCommandTemplateItemField<string>
    {
        /// <summary>
        /// The BitArray form of the default, from which the inherited string Default is derived.
        /// </summary>
        private BitArray _defaultValueInternal;

        public RdmCommandTemplateItemBitfield()
        {
            // Starts with an empty array so the text form of the default is set even when the
            // object is built with no arguments.
            DefaultValueInternal = new BitArray(0);
        }

        public RdmCommandTemplateItemBitfield(BitArray defaultValue)
        {
            DefaultValueInternal = defaultValue;
        }

        public RdmCommandTemplateItemBitfield(string displayName, string description, string defaultValue, byte occurrence = 1)
            : base(displayName, null, null, description, defaultValue, occurrence)
        {
            // The field is still null here, so null is passed as the current value and the parsed
            // array comes back through the out argument.
            if (!BitArraySerializer.Instance.ParseTextValue(defaultValue, true, _defaultValueInternal, out _defaultValueInternal))
            {
                throw new ArgumentException("Invalid string format passed in as bitmask.");
            }
        }

        [XmlAttribute]
        public new string Default
        {
            get
            {
                return BitArraySerializer.Instance.GetTextValue(_defaultValueInternal);
            }
            set
            {
                // Parses into the field first, so a failed parse throws before the inherited text
                // is touched.
                if (!BitArraySerializer.Instance.ParseTextValue(value, true, _defaultValueInternal, out _defaultValueInternal))
                {
                    throw new ArgumentException("Invalid string format passed in as bitmask.");
                }

                // Stores the text rebuilt from the parsed array rather than the raw input string.
                base.Default = BitArraySerializer.Instance.GetTextValue(_defaultValueInternal);
            }
        }

        [XmlIgnore]
        internal BitArray DefaultValueInternal
        {
            get
            {
                return _defaultValueInternal;
            }
            set
            {
                _defaultValueInternal = value;
                // Assigning the array also refreshes the inherited text, so callers that set only
                // this property still get a matching Default.
                base.Default = BitArraySerializer.Instance.GetTextValue(_defaultValueInternal);
            }
        }
    }
}
