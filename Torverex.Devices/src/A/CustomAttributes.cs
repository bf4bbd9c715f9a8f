/*
 * Typed RDM attribute classes for bit-array, boolean and byte values, plus an attribute accessor
 * specialised for RdmIdentifier values. Each attribute subclass forwards its constructor arguments
 * to RdmAttribute<T>. Each also overrides three members: a plain text form, a second text form
 * made by passing a string through QYA.H, and Clone, which rebuilds the same kind of attribute
 * under a new parent element. The bit-array class also has a byte-array constructor and a static
 * FromTextValue that parses comma-separated text back into an attribute, returning null when
 * parsing fails.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Configuration;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using System.Collections;
using System.Globalization;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Configuration.Attributes;


namespace A
{
    /// <summary>
    /// Adds no members; it only fixes the accessor's value type to RdmIdentifier for
    /// RdmFixtureIdentifierAttributeDescriptor attributes.
    /// </summary>
    internal sealed class RdmFixtureIdentifierAttributeAccessor : AttributeAccessor<RdmIdentifier>
    {
        public RdmFixtureIdentifierAttributeAccessor(AttributedElement element, RdmFixtureIdentifierAttributeDescriptor attribute) : base(element, attribute)
        {
        }
    }
    internal sealed class RdmBitArrayAttribute : RdmAttribute<BitArray>
    {
        #region Constructors
        public RdmBitArrayAttribute(string attributeName, IRdmRunTimeModel rdmRunTimeModel, RdmElement parent,
            BitArray defaultValue, DateTime lastChange, bool isHiddenElement = false,
            IEnumerable<RdmAttribute<BitArray>> linkedAttributes = null) : base(attributeName,
            rdmRunTimeModel, parent, defaultValue, lastChange, isHiddenElement, linkedAttributes)
        {
        }

        /// <summary>
        /// Builds the attribute from raw bytes: the base receives a BitArray with one bit per input
        /// byte as its default, and Value is then replaced with the result of MYA.bwf. A null value
        /// throws NullReferenceException while the base arguments are evaluated, before any
        /// attribute state is set.
        /// </summary>
        internal RdmBitArrayAttribute(string attributeName, IRdmRunTimeModel rdmRunTimeModel, RdmElement parent, byte[] value,
            DateTime lastChange, bool isHiddenElement = false) : base(attributeName,
            rdmRunTimeModel, parent, new BitArray(value.Length), lastChange, isHiddenElement, null)
        {
            Value = MYA.bwf(value);
        }
        #endregion

        #region Overrides of RdmAttribute<BitArray>
        public override string GetBase64TextValue()
        {
            return QYA.H(GetTextValue());
        }

        /// <summary>
        /// Appends each bit using the KAE.H(12010) format pattern, then trims trailing commas from
        /// the joined result; an empty BitArray yields an empty string.
        /// </summary>
        public override string GetTextValue()
        {
            string text = "";
            foreach (bool flag in Value)
            {
                text += string.Format(KAE.H(12010), flag);
            }
            return text.TrimEnd(',');
        }

        /// <summary>
        /// The copy keeps the identifier, runtime model, value, timestamp, hidden flag and linked
        /// attributes; only the parent element changes.
        /// </summary>
        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            return new RdmBitArrayAttribute(Identifier, RdmRunTimeModel, newParent, Value, LastChange,
                IsHiddenElement, LinkedAttributes);
        }
        #endregion

        #region Non-public Members
        /// <summary>
        /// Splits on commas and drops empty entries, then converts each piece with
        /// Convert.ToBoolean, which ignores case and surrounding whitespace. Example: "True,,false"
        /// gives two entries and a BitArray of [true, false]. A piece that is not a boolean, or a
        /// null stringValue, raises an exception that is caught and turned into a null return. An
        /// empty string yields a zero-length attribute.
        /// </summary>
        internal static RdmBitArrayAttribute FromTextValue(string attributeName, IYA rdmRunTimeModel, RdmElement parent, string stringValue, DateTime lastChange)
        {
            try
            {
                string[] array = stringValue.Split(new[]
                {
                    ','
                }, StringSplitOptions.RemoveEmptyEntries);
                BitArray bitArray = new BitArray(array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    bitArray[i] = Convert.ToBoolean(array[i]);
                }
                return new RdmBitArrayAttribute(attributeName, rdmRunTimeModel, parent, bitArray, lastChange);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion
    }
    internal sealed class RdmBooleanAttribute : RdmAttribute<bool>
    {
        #region Constructors

        public RdmBooleanAttribute(string attributeName, IRdmRunTimeModel rdmRunTimeModel, RdmElement parent,
            bool defaultValue, DateTime lastChange, bool isHiddenElement = false,
            IEnumerable<RdmAttribute<bool>> linkedAttributes = null) : base(attributeName,
            rdmRunTimeModel, parent, defaultValue, lastChange, isHiddenElement,
            linkedAttributes)
        {
        }
        #endregion

        #region Overrides of RdmAttribute<bool>

        /// <summary>
        /// Formats with the invariant culture before passing the string to QYA.H; for a bool this
        /// is the same "True"/"False" text that GetTextValue returns.
        /// </summary>
        public override string GetBase64TextValue()
        {
            return QYA.H(Value.ToString(CultureInfo.InvariantCulture));
        }

        public override string GetTextValue()
        {
            return Value.ToString();
        }

        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            return new RdmBooleanAttribute(Identifier, RdmRunTimeModel, newParent, Value, LastChange,
                IsHiddenElement, LinkedAttributes);
        }
        #endregion
    }
    internal sealed class RdmByteAttribute : RdmAttribute<byte>
    {
        #region Constructors
        public RdmByteAttribute(string attributeName, IRdmRunTimeModel rdmRunTimeModel, RdmElement parent,
            byte defaultValue, DateTime lastChange, bool isHiddenElement = false,
            IEnumerable<RdmAttribute<byte>> linkedAttributes = null) : base(attributeName,
            rdmRunTimeModel, parent, defaultValue, lastChange, isHiddenElement,
            linkedAttributes)
        {
        }
        #endregion

        #region Overrides of RdmAttribute<byte>
        /// <summary>
        /// Uses the invariant culture here, whereas GetTextValue relies on the parameterless
        /// ToString and so on the current culture.
        /// </summary>
        public override string GetBase64TextValue()
        {
            return QYA.H(Value.ToString(CultureInfo.InvariantCulture));
        }

        public override string GetTextValue()
        {
            return Value.ToString();
        }

        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            return new RdmByteAttribute(Identifier, RdmRunTimeModel, newParent, Value, LastChange,
                IsHiddenElement, LinkedAttributes);
        }
        #endregion
    }
}
