/*
 * Describes the string type for workflow blocks, usable as data ports and block properties. Text
 * conversion comes from the StringSerializer singleton passed to the base constructor. Any type is
 * accepted for conversion: values implementing IConvertible are formatted with the invariant
 * culture, and everything else falls back to ToString. Descriptors derived from other types start
 * from an empty string, passed through Limit when a value range attribute is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Base.Data.Serialization;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model.DataTypes
{
    /// <summary>
    /// The String data type.
    /// </summary>
    internal sealed class StringDataType : ValueTypeBlockDataType<string>
    {
        /// <summary>
        /// Private default constructor.
        /// </summary>
        private StringDataType()
            : base("String", false, StringSerializer.Instance)
        {
            
        }

        /// <summary>
        /// The singleton instance of this data type.
        /// </summary>
        public static StringDataType Instance = new StringDataType();

        public override IDesignTimePort CreateDesignTimeInstance(IDesignTimeBlock owner, IPortDescriptor description)
        {
            return new SingleTypeDesignTimeDataPort((DataPortDescriptor)description, owner);
        }

        public override IDesignTimeBlockProperty CreateDesignTimeInstance(IDesignTimeBlock owner,
                                                                                    BlockPropertyDescriptor description)
        {
            // Throws InvalidCastException unless the descriptor is typed with string for both type
            // arguments; the runtime property factory below needs the same.
            BlockPropertyDescriptor<string, string> descriptorT = (BlockPropertyDescriptor<string, string>)description;

            return new StringDesignTimeBlockProperty(descriptorT, owner, descriptorT.InitialValue);
        }

        protected override bool CheckCanConvert(Type from)
        {
            return true;//always
        }

        protected override string DoConvert<TOtherType>(TOtherType other)
        {
            // Formatting through IConvertible with the invariant culture keeps results independent
            // of the current culture. The double 1.5 becomes "1.5" even where the current culture
            // writes "1,5", and the int 42 becomes "42". A null reference argument makes the
            // as-cast yield null and then throws NullReferenceException in the ToString fallback.
            IConvertible convertible = other as IConvertible;
            return (convertible != null)
                       ? convertible.ToString(System.Globalization.CultureInfo.InvariantCulture)
                       : other.ToString();
        }

        public override RuntimePort CreateRuntimeInstance(RuntimeBlock owner, IPortDescriptor description,
                                                                    IPortAttribute[] attributes)
        {
            // Runtime ports carry string values and receive this singleton as their data type.
            return new RuntimeDataPort<string>(owner, (DataPortDescriptor)description, this, attributes);
        }

        public override RuntimeBlockProperty CreateRuntimeInstance(RuntimeBlock owner, BlockPropertyDescriptor description)
        {
            BlockPropertyDescriptor<string, string> descriptorT = (BlockPropertyDescriptor<string, string>)description;

            return new StringRuntimeBlockProperty(owner, descriptorT, descriptorT.InitialValue);
        }

        public override BlockPropertyDescriptor CreateSuitableDescriptor(BlockPropertyDescriptor source)
        {
            // Allowed types are the source's list without duplicates or this type, plus the
            // source's own type. A Double property recast to String with list {String, Int} ends
            // with {Int, Double}.
            HashSet<IBlockDataType> allowedDataTypes = source.DataTypes != null
                                                        ? new HashSet<IBlockDataType>(source.DataTypes)
                                                        : new HashSet<IBlockDataType>();
            allowedDataTypes.Remove(Instance);
            allowedDataTypes.Add(source.Type);

            // The empty string is the starting value. It passes through Limit only when the source
            // carries a value range attribute, with that range's Min and Max cast to string.
            string initialValue = string.Empty;
            BlockPropertyValueRangeAttribute valueRange =
                    (BlockPropertyValueRangeAttribute)source.GetAttribute(BlockPropertyValueRangeAttribute.AttributeID);
            if (valueRange != null)
                initialValue = Limit(initialValue, (string)valueRange.Min, (string)valueRange.Max);

            StringBlockPropertyDescriptor result = new StringBlockPropertyDescriptor(source.Identifier,
                                                                                    source.DisplayName,
                                                                                    initialValue,
                                                                                    source.Access,
                                                                                    source.Description,
                                                                                    source.Category,
                                                                                    allowedDataTypes.ToArray());
            // Attributes, including any value range, are copied onto the result after
            // construction.
            result.SetAttributes(source.GetAttributes());

            return result;
        }
    }
}
