using System;
using System.Collections.Generic;
using System.Linq;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model.DataTypes
{
    /// <summary>
    /// The NullableDouble data type.
    /// </summary>
    internal sealed class NullableDoubleDataType : ValueTypeBlockDataType<double?>
    {
        /// <summary>
        /// Private default constructor to enforce singleton instance usage.
        /// </summary>
        private NullableDoubleDataType()
            : base("NullableDouble", true, Torverex.Base.Data.Serialization.NullableDoubleSerializer.Instance)
        {
            
        }

        /// <summary>
        /// The singleton instance of the data type.
        /// </summary>
        public static NullableDoubleDataType Instance = new NullableDoubleDataType();

        public override IDesignTimePort CreateDesignTimeInstance(IDesignTimeBlock owner, IPortDescriptor description)
        {
            return new SingleTypeDesignTimeDataPort((DataPortDescriptor)description, owner);
        }

        public override IDesignTimeBlockProperty CreateDesignTimeInstance(IDesignTimeBlock owner,
                                                                                    BlockPropertyDescriptor description)
        {
            // The cast requires a descriptor typed with double? on both type arguments and throws
            // InvalidCastException otherwise; the runtime property factory has the same
            // precondition.
            BlockPropertyDescriptor<double?, double?> descriptorT = (BlockPropertyDescriptor<double?, double?>)description;

            return new NullableDoubleDesignTimeBlockProperty(descriptorT, owner, descriptorT.InitialValue);
        }

        /// <summary>
        /// Only long, int, float and double are accepted; decimal, short and
        /// others are refused.
        /// </summary>
        protected override bool CheckCanConvert(Type from)
        {
            return from == typeof(long)
                        || from == typeof(int)
                        || from == typeof(float)
                        || from == typeof(double);
        }

        protected override double? DoConvert<TOtherType>(TOtherType other)
        {
            return System.Convert.ToDouble(other);
        }

        public override RuntimePort CreateRuntimeInstance(RuntimeBlock owner, IPortDescriptor description,
                                                                            IPortAttribute[] attributes)
        {
            // Runtime ports carry double? values and receive this singleton as their data type,
            // along with the port's attributes.
            return new RuntimeDataPort<double?>(owner, (DataPortDescriptor)description, this, attributes);
        }

        public override RuntimeBlockProperty CreateRuntimeInstance(RuntimeBlock owner, BlockPropertyDescriptor description)
        {
            BlockPropertyDescriptor<double?, double?> descriptorT = (BlockPropertyDescriptor<double?, double?>)description;

            return new NullableDoubleRuntimeBlockProperty(owner, descriptorT, descriptorT.InitialValue);
        }

        public override BlockPropertyDescriptor CreateSuitableDescriptor(BlockPropertyDescriptor source)
        {
            // A null list of allowed types becomes an empty set. This type is dropped and the
            // source's type added, so the source's own type stays among those the new descriptor
            // accepts.
            HashSet<IBlockDataType> allowedDataTypes = source.DataTypes != null
                                                        ? new HashSet<IBlockDataType>(source.DataTypes)
                                                        : new HashSet<IBlockDataType>();
            allowedDataTypes.Remove(Instance);
            allowedDataTypes.Add(source.Type);

            // Zero is the starting value, and it passes through Limit with the range's Min and Max
            // only when the source carries a value range attribute.
            double initialValue = 0;
            BlockPropertyValueRangeAttribute valueRange =
                    (BlockPropertyValueRangeAttribute)source.GetAttribute(BlockPropertyValueRangeAttribute.AttributeID);
            if (valueRange != null)
                initialValue = Limit(initialValue, (double)valueRange.Min, (double)valueRange.Max);

            NullableDoubleBlockPropertyDescriptor result = new NullableDoubleBlockPropertyDescriptor(source.Identifier,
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
